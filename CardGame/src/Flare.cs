/*
 * Plays a one-shot effect over a card. A flare sprite springs from zero toward scale 3 while
 * fading out, a refraction wave sprite springs toward scale 2 and is registered with the shared
 * Refract service, and a particle system bursts at the card. Show starts all three; when the
 * flare's fade curve completes it calls HideFlare, which disables the component and unregisters
 * the wave. The particles keep updating until a 1500 timer clears their flag, and they are drawn
 * only through DrawParticleSystem, which callers can gate with IsAllowedToDraw.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

using PixelBurst_Core;

namespace CardGame
{
    public class Flare : PBComponent, IEquatable<Flare>
    {
        private Sprite flare;
        private Sprite refractWave;
        /// <summary>
        /// Shared by all instances; it is fetched from the game services only by a constructor that
        /// finds it null.
        /// </summary>
        private static Refract refract;

        private ColorCurvePlayer fadeOutCurve;
        private ColorCurvePlayer waveCurve;

        /// <summary>
        /// Static and reassigned by each constructor, so every Flare shares one spring and one
        /// force buffer. Each force is read right after it is computed, before the next call
        /// overwrites it.
        /// </summary>
        private static Spring spring;
        private static Vector2[] springForces;
        private Vector2 waveDesiredScale;
        private Vector2 flareDesiredScale;

        private DynamicParticleSystem flareSystem;
        private static ParticleParameters flareParticle;
        private Timer removeParticleSystem;
        private bool isParticleSystemVisible;

        public bool IsAllowedToDraw
        {
            get
            {
                // Stays true after the flare hides, for as long as its particles are still alive.
                return isParticleSystemVisible || Visible == true;
            }
        }

        public Flare()
        {
            Game game = Game;

            // Starts dormant: Update skips the flare and Draw draws nothing until Show sets these
            // flags.
            Visible = false;
            Enabled = false;
            isParticleSystemVisible = false;

            if (refract == null)
            {
                refract = ((Refract)game.Services.GetService(typeof(Refract)));
            }

            // Initialize sprites and SpriteSheet
            SpriteSheetRuntime.SpriteSheet sheet = Game.Content.Load<SpriteSheetRuntime.SpriteSheet>("ExplosionParticleSpriteSheet");

            flare = new Sprite();
            flare.Texture = sheet.Texture;
            flare.SourceRectangle = sheet["Flare"];
            flare.CenterSourceRectOrigin();
            flare.Color = Color.TransparentWhite;
            flare.Scale = Vector2.Zero;
            flareDesiredScale = new Vector2(3);

            refractWave = new Sprite();
            refractWave.Texture = sheet.Texture;
            refractWave.SourceRectangle = sheet["FlareWave"];
            refractWave.CenterSourceRectOrigin();
            refractWave.Scale = Vector2.Zero;
            waveDesiredScale = new Vector2(2);

            // Initialize physical attributes
            spring = new Spring(0, 3.5f);
            springForces = new Vector2[2];

            ParticleParameters particle = new ParticleParameters();
            particle.startScale = new Vector2(0.5f);
            particle.scaleVariance = new Vector2(.45f);
            particle.endScale = Vector2.Zero;
            particle.lifeTime = 500;
            particle.lifetimeVariance = 1000;
            particle.rotationAmt = 1.5f;
            particle.rotationVariance = 3.5f;
            particle.Blending = ParticleParameters.BlendType.Additive;
            particle.Texture = sheet.Texture;
            particle.useAsSpriteSheet = true;
            particle.SourceRectangle = sheet["ExplosionParticle"];
            particle.speed = 1f;
            particle.speedVariance = 3.5f;
            // A positive Y acceleration pulls particles down the screen, because screen Y grows
            // downward.
            particle.acceleration = new Vector2(0, 25);
            // Particles start at alpha 155 of 255 and fade to transparent.
            particle.startColor = new Color(Color.White, 155);
            particle.endColor = Color.TransparentWhite;

            // Then initialize the explosion burst on effects
            flareParticle = particle;
            flareSystem = new DynamicParticleSystem(175, Vector2.Zero, 0, 180, 0, ref flareParticle, DynamicParticleSystem.Priority.High);
            flareSystem.SaveState = false;

            // The 1500 delay equals lifeTime 500 plus lifetimeVariance 1000.
            removeParticleSystem = new Timer(1500, () =>
            {
                RemoveParticleSystem();
            }
            );

            removeParticleSystem.Pause();
            removeParticleSystem.RemoveFromWorld();

            SetUpCurves();
        }

        /// <summary>
        /// Removes the particle system from the game loop.
        /// </summary>
        private void RemoveParticleSystem()
        {
            // Rewound and paused so the next Show gets a full countdown. Clearing the flag stops
            // Update from advancing the particles.
            removeParticleSystem.Reset();
            removeParticleSystem.Pause();
            removeParticleSystem.RemoveFromWorld();
            isParticleSystemVisible = false;
        }

        private void SetUpCurves()
        {
            ColorCurve fadeOutColorCurve = new ColorCurve();
            // The flare fades from white to transparent between keys 0 and 150. Reaching the end
            // raises ScriptCompletedEvent, which runs HideFlare.
            fadeOutColorCurve.AddColorKey(Color.White, 0);
            fadeOutColorCurve.AddColorKey(Color.TransparentWhite, 150);
            fadeOutCurve = new ColorCurvePlayer(fadeOutColorCurve);
            fadeOutCurve.Pause();
            fadeOutCurve.ScriptCompletedEvent += new ScriptCompleted(this.HideFlare);

            ColorCurve waveColorCurve = new ColorCurve();
            // The wave starts at alpha 75 and fades out by 350. It has no completion handler and
            // stops advancing once HideFlare disables the component.
            waveColorCurve.AddColorKey(new Color(Color.White, 75), 0);
            waveColorCurve.AddColorKey(Color.TransparentWhite, 350);
            waveCurve = new ColorCurvePlayer(waveColorCurve);
            waveCurve.Pause();
        }

        public void Show(Card parentCard)
        {
            Visible = true;
            Enabled = true;
            isParticleSystemVisible = true;
            // Scales are zeroed so a reused Flare regrows from nothing toward its targets.
            flare.Scale = Vector2.Zero;
            refractWave.Scale = Vector2.Zero;
            flare.Coords = parentCard.Coords;
            refractWave.Coords = parentCard.Coords;

            fadeOutCurve.Reset();
            fadeOutCurve.Play();

            waveCurve.Reset();
            waveCurve.Play();

            // Shifts the card rectangle by the card's origin and fixes the size at 100 by 100;
            // e.g. X 400 with origin X 50 gives a box starting at X 350.
            Rectangle bounds = parentCard.RectangleCoords;
            bounds.X = bounds.X - (int)parentCard.Origin.X;
            bounds.Y = bounds.Y - (int)parentCard.Origin.Y;
            bounds.Width = 100;
            bounds.Height = 100;
            flareSystem.SetParticleBounds(bounds);
            // Emits ParticleCount particles at once at the card's position.
            flareSystem.Burst(parentCard.Coords, flareSystem.ParticleCount);
            flareSystem.DrawOrder = 2500;

            // Remove from the game world once it's done drawing.
            removeParticleSystem.Reset();
            removeParticleSystem.Resume();
            removeParticleSystem.AddToLevel(0, 0);

            refract.AddRefractSprite(refractWave);
        }

        private void HideFlare()
        {
            Visible = false;
            Enabled = false;

            fadeOutCurve.Reset();
            fadeOutCurve.Pause();

            refract.RemoveRefractSprite(refractWave);
        }

        public override void Update(GameTime gameTime)
        {
            // Particles advance regardless of Enabled, so they outlive the flare until the timer
            // clears the flag.
            if (isParticleSystemVisible)
            {
                flareSystem.Update(gameTime);
            }

            if (!Enabled)
            {
                return;
            }

            fadeOutCurve.Update(gameTime);
            waveCurve.Update(gameTime);

            flare.Color = fadeOutCurve.GetColor();
            refractWave.Color = waveCurve.GetColor();

            // Update sprites.
            spring.CalculateForce(flare.Scale, flareDesiredScale, ref springForces);
            // Each step is the force divided by the elapsed milliseconds; a force of 1.6 on each
            // axis over a 16 ms frame adds 0.1 to each scale axis.
            flare.Scale += springForces[0] / gameTime.ElapsedGameTime.Milliseconds;

            spring.CalculateForce(refractWave.Scale, waveDesiredScale, ref springForces);
            refractWave.Scale += springForces[0] / gameTime.ElapsedGameTime.Milliseconds;
        }

        /// <summary>
        /// Draws all particles effected by this component.
        /// </summary>
        /// <param name="gameTime"></param>
        public void DrawParticleSystem(GameTime gameTime)
        {
            // Kept apart from Draw, so particles are drawn whenever the caller invokes this, even
            // after Visible turns false.
            flareSystem.Draw(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
            {
                return;
            }
            
            flare.Draw(gameTime);
        }

        public bool Equals(Flare other)
        {
            // Equality is by ObjectID alone; other must not be null.
            if (other.ObjectID == ObjectID)
            {
                return true;
            }

            return false;
        }
    }
}
