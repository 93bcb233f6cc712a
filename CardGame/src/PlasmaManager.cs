/*
 * Plays short plasma-and-flare bursts at card positions from a fixed pool of twenty slots, each
 * pairing a plasma particle system, a flare particle system and a 3000 ms timer. ReleasePlasma
 * claims the first slot whose plasma system is hidden, bursts both systems at the card and starts
 * that slot's timer; the timer's action hides the slot again and frees it. visibleSystems counts
 * busy slots so Update and Draw can return early when none are active. When all twenty slots are
 * busy, a new request is dropped.
 */
using System;
using Microsoft.Xna.Framework;
using PixelBurst_Core;

namespace CardGame
{
    public class PlasmaManager : PBComponent
    {
        DynamicParticleSystem[] plasmaSystems;
        DynamicParticleSystem[] flareSystems;

        Timer[] returnTimers;

        /// <summary>
        /// Busy-slot count: ReleasePlasma adds one and each slot's timer action subtracts one;
        /// Update and Draw do nothing at zero.
        /// </summary>
        int visibleSystems = 0;

        /// <summary>
        /// Pool size, and so the most bursts that can be on screen at once.
        /// </summary>
        const int MAX_SYSTEMS = 20;
        
        public PlasmaManager()
            : base()
        {
            Visible = true;
            Enabled = true;

            DrawOrder = 1000;
            UpdateOrder = 1000;

            var particleSheet = Game.Content.Load<SpriteSheetRuntime.SpriteSheet>("ExplosionParticleSpriteSheet");

            ParticleParameters plasmaParameters = new ParticleParameters();
            plasmaParameters.startScale = new Vector2(0.75f);
            plasmaParameters.scaleVariance = new Vector2(0.5f);
            plasmaParameters.endScale = new Vector2(0f);
            plasmaParameters.lifeTime = 300f;
            plasmaParameters.lifetimeVariance = 600f;
            plasmaParameters.rotationAmt = 3f;
            plasmaParameters.rotationVariance = 5f;
            plasmaParameters.Blending = ParticleParameters.BlendType.Additive;
            plasmaParameters.Texture = particleSheet.Texture;
            plasmaParameters.useAsSpriteSheet = true;
            plasmaParameters.SourceRectangle = particleSheet["PlasmaParticle"];
            plasmaParameters.speed = 1f;
            plasmaParameters.speedVariance = 2f;
            // Starts white at alpha 35 of 255; with additive blending, overlapping particles add
            // their brightness together.
            plasmaParameters.startColor = new Microsoft.Xna.Framework.Graphics.Color(Microsoft.Xna.Framework.Graphics.Color.White, (byte)35);
            plasmaParameters.endColor = Microsoft.Xna.Framework.Graphics.Color.TransparentWhite;

            ParticleParameters flareParameters = new ParticleParameters();
            flareParameters.startScale = new Vector2(1);
            flareParameters.scaleVariance = new Vector2(0.5f);
            flareParameters.endScale = new Vector2(0f);
            flareParameters.lifeTime = 500f;
            flareParameters.lifetimeVariance = 2500f;
            flareParameters.rotationAmt = 3f;
            flareParameters.rotationVariance = 5f;
            flareParameters.Blending = ParticleParameters.BlendType.Additive;
            flareParameters.Texture = particleSheet.Texture;
            flareParameters.useAsSpriteSheet = true;
            flareParameters.SourceRectangle = particleSheet["TinyExplosionParticle"];
            flareParameters.speed = 0.5f;
            flareParameters.speedVariance = 2.55f;
            // 0.045 * 1000 = 45 along +Y, pulling flares toward larger Y over their life.
            flareParameters.acceleration = new Vector2(0, 0.045f * 1000);
            flareParameters.startColor = new Microsoft.Xna.Framework.Graphics.Color(Microsoft.Xna.Framework.Graphics.Color.Yellow, (byte)255);
            flareParameters.endColor = Microsoft.Xna.Framework.Graphics.Color.TransparentWhite;

            plasmaSystems = new DynamicParticleSystem[MAX_SYSTEMS];
            flareSystems = new DynamicParticleSystem[MAX_SYSTEMS];
            returnTimers = new Timer[MAX_SYSTEMS];

            // Each timer action hides its own slot when that slot's burst expires.
            for (int i = 0; i < plasmaSystems.Length; i++)
            {
                // All systems start hidden, and a hidden plasma system is what marks a slot as
                // free for ReleasePlasma.
                plasmaSystems[i] = new DynamicParticleSystem(400, Vector2.Zero, 0, 360, 0, ref plasmaParameters, DynamicParticleSystem.Priority.LOW);
                plasmaSystems[i].SaveState = false;
                plasmaSystems[i].DrawOrder = 1000;
                plasmaSystems[i].UpdateOrder = 1000;
                plasmaSystems[i].Visible = false;

                flareSystems[i] = new DynamicParticleSystem(2000, Vector2.Zero, -20f, 200, 0f, ref flareParameters, DynamicParticleSystem.Priority.LOW);
                flareSystems[i].SaveState = false;
                flareSystems[i].DrawOrder = 1000;
                flareSystems[i].UpdateOrder = 1000;
                flareSystems[i].Visible = false;

                // Copy of i for the lambda: a C# for loop shares one i variable across iterations,
                // so capturing i itself would leave every action reading 20 and indexing past the
                // arrays.
                int slot = i;
                // Fires 3000 ms after ReleasePlasma restarts it; it hides the slot, then resets,
                // pauses and removes the timer so it stays idle until the slot is claimed again.
                returnTimers[i] = new Timer(3000f, new Timer.Action(() =>
                {
                    plasmaSystems[slot].Visible = false;
                    flareSystems[slot].Visible = false;

                    returnTimers[slot].Reset();
                    returnTimers[slot].Pause();
                    returnTimers[slot].RemoveFromWorld();

                    visibleSystems--;

                }));

                // Starts paused; only ReleasePlasma resumes it.
                returnTimers[i].Pause();
            }
            
        }

        public void ReleasePlasma(Card card)
        {
            // Scans from slot 0, so low slots are reused first; plasma visibility alone decides
            // whether a slot is free.
            for (int i = 0; i < plasmaSystems.Length; i++)
            {
                if (!plasmaSystems[i].Visible)
                {
                    visibleSystems++;
                    
                    Rectangle bounds = new Microsoft.Xna.Framework.Rectangle();
                    // 100 × 100 box offset from the card: a card at (400, 300) gets bounds from
                    // (355, 230) to (455, 330).
                    bounds.X = (int)(card.Coords.X - 45);
                    bounds.Y = (int)(card.Coords.Y - 70);
                    bounds.Width = 100; bounds.Height = 100;

                    plasmaSystems[i].SetParticleBounds(bounds);
                    // Each burst emits the system's full ParticleCount at once.
                    plasmaSystems[i].Burst(card.Coords, plasmaSystems[i].ParticleCount);
                    plasmaSystems[i].Visible = true;

                    flareSystems[i].SetParticleBounds(bounds);
                    flareSystems[i].Burst(card.Coords, flareSystems[i].ParticleCount);
                    flareSystems[i].Visible = true;

                    // Reset before Resume, so a reused slot always gets the full 3000 ms.
                    returnTimers[i].Reset();
                    returnTimers[i].Resume();
                    returnTimers[i].AddToLevel();

                    break;
                }
            }
        }
        
        /// <summary>
        /// Only visible systems are advanced, so hidden slots cost nothing beyond the loop.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (visibleSystems == 0)
                return;

            for (int i = 0; i < plasmaSystems.Length; i++)
            {
                if (plasmaSystems[i].Visible)
                    plasmaSystems[i].Update(gameTime);
                
                if (flareSystems[i].Visible)
                    flareSystems[i].Update(gameTime);

            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (visibleSystems == 0)
                return;

            // Set3D and Unset3D bracket every particle draw in this pass; any new draw call here
            // belongs between them.
            Set3D();

            for (int i = 0; i < plasmaSystems.Length; i++)
            {
                if (plasmaSystems[i].Visible)
                    plasmaSystems[i].Draw(gameTime);

                if (flareSystems[i].Visible)
                    flareSystems[i].Draw(gameTime);

            }

            Unset3D();

        }
    }
}
