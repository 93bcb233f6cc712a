/*
 * Draws one card-suit symbol that appears with a particle burst, a growing shockwave and fading
 * in, then bobs with two counter-rotating god-ray sprites and two idle particle systems. Until
 * Show() is called the component stays invisible and disabled. Show() enables it and bursts the
 * two appear systems. Each Update advances time, fades the symbol in and expands the shockwave,
 * moves the symbol on a sine wave, and makes the god rays and idle systems follow its colour and
 * position. Hide() sets a flag that switches Update to the fade-out curve, then disables the
 * component once that curve's timeline has passed. The caller draws the particles, god rays and
 * symbol through three separate methods.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;
using SpriteSheetRuntime;
using System;

namespace CardGame
{
    public class TutorialSymbol : PixelBurst_Core.PBComponent
    {
        public enum SymbolType
        {
            Heart,
            Spade,
            Diamond,
            Club
        }

        PixelBurst_Core.SoundManager sound;

        PixelBurst_Core.Sprite symbol, shockWave, godRays1, godRays2;

        PixelBurst_Core.DynamicParticleSystem appearSystem1, appearSystem2, idleSystem1, idleSystem2;
        
        /// <summary>
        /// These curves are static, so all instances share them, and each new TutorialSymbol
        /// rebuilds them in SetUpCurves with the same keys.
        /// </summary>
        static PixelBurst_Core.ColorCurve fadeInCurve, fadeOutCurve;

        /// <summary>
        /// time measures milliseconds since the component was enabled; fadeOutTime starts counting
        /// only after Hide().
        /// </summary>
        float time, fadeOutTime;
        /// <summary>
        /// Only shifts the phase of the sine bob, so symbols built with different offsets do not
        /// move in step.
        /// </summary>
        float timeOffset;

        bool isFadingOut;

        Vector2 defaultCoords;

        PixelBurst_Core.Timer disposeTimer;

        /// <summary>
        /// Initializes a new instance of the <see cref="TutorialSymbol"/> class.
        /// </summary>
        /// <param name="type">The symbol type.</param>
        public TutorialSymbol(SymbolType type, Vector2 coords, float timeOffset)
        {
            Microsoft.Xna.Framework.Game game = PixelBurst_Core.PBComponent.Game;

            sound = PixelBurst_Core.SoundManager.GetSoundManager();

            Visible = false;
            Enabled = false;

            this.timeOffset = timeOffset;

            defaultCoords = coords;

            time = 0f;
            fadeOutTime = 0f;

            // The enum name forms the asset name, e.g. SymbolType.Heart loads "Symbols/Heart_Ace".
            string textureName = type + "_Ace";

            symbol = new Sprite();
            symbol.Texture = game.Content.Load<Texture2D>("Symbols/" + textureName);
            // Integer division puts the origin at the texture centre, rounded down for odd sizes,
            // so position, scale and rotation are all centred on the symbol.
            symbol.Origin = new Vector2(symbol.Texture.Width / 2, symbol.Texture.Height / 2);
            symbol.Scale = Vector2.One;
            symbol.Coords = coords;
            symbol.Color = Color.TransparentWhite;

            godRays1 = new Sprite();
            godRays1.Texture = game.Content.Load<Texture2D>("Game/GodRaysBlurred");
            godRays1.Origin = new Vector2(godRays1.Texture.Width / 2, godRays1.Texture.Height / 2);
            godRays1.Coords = symbol.Coords;
            godRays1.Color = Color.TransparentWhite;

            // The second god-ray sprite is a clone of the first, and the two are later turned in
            // opposite directions.
            godRays2 = (Sprite)godRays1.Clone();

            shockWave = new Sprite();
            shockWave.Texture = game.Content.Load<Texture2D>("Game/BrightRing");
            shockWave.Origin = new Vector2(shockWave.Texture.Width / 2, shockWave.Texture.Height / 2);
            shockWave.Coords = symbol.Coords;
            // This starting scale only lasts until the first Update with positive time, which sets
            // the scale from elapsed time.
            shockWave.Scale = new Vector2(0.15f);
            shockWave.Color = Color.TransparentWhite;

            SpriteSheet sheet = PixelBurst_Core.PBComponent.Game.Content.Load<SpriteSheet>("ExplosionParticleSpriteSheet");

            ParticleParameters pParams = new PixelBurst_Core.ParticleParameters();
            pParams.startScale = new Vector2(0.75f);
            pParams.scaleVariance = new Vector2(0.25f);
            pParams.endScale = Vector2.Zero;
            pParams.lifeTime = 1500f;
            pParams.lifetimeVariance = 500f;
            pParams.rotationAmt = 3f;
            pParams.rotationVariance = 5f;
            pParams.Blending = PixelBurst_Core.ParticleParameters.BlendType.AlphaBlend;
            pParams.Texture = sheet.Texture;
            pParams.useAsSpriteSheet = true;
            pParams.SourceRectangle = sheet["LightningParticle"];
            pParams.speed = 2f;
            pParams.speedVariance = 1.55f;
            // A positive Y acceleration pulls these lightning particles down the screen as they
            // spread.
            pParams.acceleration = new Vector2(0f, 15f);
            pParams.startColor = new Color(Color.White, (byte)150);
            pParams.endColor = Color.TransparentWhite;

            appearSystem1 = new DynamicParticleSystem(425, Vector2.Zero, 0f, 360f, 0f, ref pParams);
            appearSystem1.IsInfinite = false;
            appearSystem1.IsLayerIndependent = true;
            appearSystem1.DrawOrder = 11500;
            appearSystem1.UpdateOrder = 11500;
            // The rectangle covers the symbol's texture area, using its top-left corner (coords
            // minus origin) and its on-screen size; it is passed to both appear systems and to
            // idleSystem2.
            Rectangle particleBounds = new Rectangle();
            particleBounds.X = (int)(symbol.Coords.X - symbol.Origin.X);
            particleBounds.Y = (int)(symbol.Coords.Y - symbol.Origin.Y);
            particleBounds.Width = symbol.RectangleCoords.Width;
            particleBounds.Height = symbol.RectangleCoords.Height;
            appearSystem1.SetParticleBounds(particleBounds);

            // Each system gets its own newly built ParticleParameters, with a different
            // sprite-sheet region and colour.
            pParams = new PixelBurst_Core.ParticleParameters();
            pParams.startScale = new Vector2(1f);
            pParams.scaleVariance = new Vector2(0.45f);
            pParams.endScale = Vector2.Zero;
            pParams.lifeTime = 1500f;
            pParams.lifetimeVariance = 1500f;
            pParams.rotationAmt = 3f;
            pParams.rotationVariance = 5f;
            pParams.Blending = PixelBurst_Core.ParticleParameters.BlendType.AlphaBlend;
            pParams.useAsSpriteSheet = true;
            pParams.Texture = sheet.Texture;
            pParams.SourceRectangle = sheet["FlareParticle"];
            pParams.speed = 0.75f;
            pParams.speedVariance = 0.85f;
            pParams.startColor = new Color(Color.LightCyan, (byte)150);
            pParams.endColor = Color.TransparentWhite;

            appearSystem2 = new DynamicParticleSystem(625, Vector2.Zero, 0f, 360f, 0f, ref pParams);
            appearSystem2.IsInfinite = false;
            appearSystem2.IsLayerIndependent = true;
            appearSystem2.DrawOrder = 11500;
            appearSystem2.UpdateOrder = 11500;
            appearSystem2.SetParticleBounds(particleBounds);

            pParams = new PixelBurst_Core.ParticleParameters();
            pParams.startScale = new Vector2(0.25f);
            pParams.scaleVariance = new Vector2(0.35f);
            // Unlike the other systems, these background particles grow from about 0.25 up to full
            // scale while their alpha fades from 75 to zero.
            pParams.endScale = Vector2.One;
            pParams.lifeTime = 1500f;
            pParams.lifetimeVariance = 500f;
            pParams.Blending = ParticleParameters.BlendType.AlphaBlend;
            pParams.useAsSpriteSheet = true;
            pParams.Texture = sheet.Texture;
            pParams.SourceRectangle = sheet["TutorialBackgroundParticle"];
            pParams.speed = 0.25f;
            pParams.speedVariance = 0.75f;
            pParams.startColor = new Color(Color.White, (byte)75);
            pParams.endColor = Color.TransparentWhite;

            // The idle systems are not added to the level here; this component's Update and
            // DrawParticles update and draw them.
            idleSystem1 = new DynamicParticleSystem(200, Vector2.Zero, 0f, 360f, 0f, ref pParams);
            idleSystem1.IsLayerIndependent = true;
            idleSystem1.DrawOrder = 11500;
            idleSystem1.UpdateOrder = 11500;

            pParams = new ParticleParameters();
            pParams.startScale = new Vector2(1f);
            pParams.scaleVariance = new Vector2(0.45f);
            pParams.endScale = Vector2.Zero;
            pParams.lifeTime = 3000f;
            pParams.lifetimeVariance = 500f;
            pParams.rotationAmt = 3f;
            pParams.rotationVariance = 5f;
            pParams.Blending = ParticleParameters.BlendType.AlphaBlend;
            pParams.useAsSpriteSheet = true;
            pParams.Texture = sheet.Texture;
            pParams.SourceRectangle = sheet["BrightDotParticle"];
            pParams.speed = 0.65f;
            pParams.speedVariance = 0.75f;
            pParams.startColor = new Color(Color.Cyan, (byte)150);
            pParams.endColor = Color.TransparentWhite;

            idleSystem2 = new DynamicParticleSystem(425, Vector2.Zero, 0f, 360f, 0f, ref pParams);
            idleSystem2.IsLayerIndependent = true;
            idleSystem2.DrawOrder = 11500;
            idleSystem2.UpdateOrder = 11500;
            idleSystem2.SetParticleBounds(particleBounds);

            // The callback disposes all four particle systems after 10000; the timer is taken out
            // of the world right after it is created.
            disposeTimer = new Timer(10000f, () =>
            {
                appearSystem1.Dispose();
                appearSystem2.Dispose();
                idleSystem1.Dispose();
                idleSystem2.Dispose();
            });
            disposeTimer.RemoveFromWorld();

            disposeTimer.DieWhenDone = true;

            SetUpCurves();
        }

        private void SetUpCurves()
        {
            // Both curves run over 0 to 550 and hold their end colour after that, so reading past
            // 550 stays fully white or fully transparent.
            fadeInCurve = new ColorCurve();
            fadeInCurve.AddColorKey(Color.TransparentWhite, 0f);
            fadeInCurve.AddColorKey(Color.White, 550f);
            fadeInCurve.PostLoopType = CurveLoopType.Constant;

            fadeOutCurve = new ColorCurve();
            fadeOutCurve.AddColorKey(Color.White, 0f);
            fadeOutCurve.AddColorKey(Color.TransparentWhite, 550f);
            fadeOutCurve.PostLoopType = CurveLoopType.Constant;
        }

        public void Show()
        {
            Visible = true;
            Enabled = true;

            appearSystem1.AddToLevel();
            // Each appear system releases its full ParticleCount at once at the symbol's position,
            // and neither one is infinite.
            appearSystem1.Burst(symbol.Coords, appearSystem1.ParticleCount);

            appearSystem2.AddToLevel();
            appearSystem2.Burst(symbol.Coords, appearSystem2.ParticleCount);
        }

        public void Hide()
        {
            // Hide() does not hide anything by itself; Update sees the flag and plays the
            // fade-out, and the idle systems are frozen.
            isFadingOut = true;

            appearSystem1.RemoveFromWorld();
            appearSystem2.RemoveFromWorld();
            idleSystem1.FreezeSystem();
            idleSystem2.FreezeSystem();
        }

        public override void Update(GameTime gameTime)
        {
            if (!Enabled)
                return;

            // ElapsedGameTime.Milliseconds is the whole-millisecond part of the frame time, e.g. a
            // 16.7 ms frame adds 16.
            time += gameTime.ElapsedGameTime.Milliseconds;

            // A frame that adds 0 ms skips the colour, scale and bob updates.
            if (time > 0f)
            {
                if(!isFadingOut)
                {
                    symbol.Color = fadeInCurve.GetColor(time);
                    shockWave.Color = fadeOutCurve.GetColor(time);
                    // The ring grows in step with time, e.g. at 550 ms its scale is 0.55 × 4.5 =
                    // 2.475, the same moment the fade-out curve makes it fully transparent.
                    shockWave.Scale = new Vector2(time / 1000f * 4.5f);
                }
                else
                {
                    fadeOutTime += gameTime.ElapsedGameTime.Milliseconds;
                    symbol.Color = fadeOutCurve.GetColor(fadeOutTime);

                    // Once the fade-out has passed the curve's timeline, the component hides and
                    // disables itself, and from then on Update returns at once.
                    if (fadeOutTime > fadeOutCurve.Timeline)
                    {
                        Visible = false;
                        Enabled = false;
                    }
                }

                // The symbol moves up and down by up to 10 around defaultCoords, e.g. time +
                // timeOffset = 1571 gives sin(1.571) ≈ 1, an offset of +10; one full cycle takes
                // about 6283 ms.
                symbol.Coords =
                    new Vector2(0f, (float)Math.Sin((time + timeOffset)/ 1000f) * 10f) + defaultCoords;
            }

            symbol.Update(gameTime);

            // Rotate the god rays after the symbol
            // has updated but before it is drawn.
            godRays1.Color = symbol.Color;
            // Each ray sprite turns 0.75 per second, e.g. a 16 ms frame adds 0.012 to one and
            // subtracts it from the other.
            godRays1.Rotation += gameTime.ElapsedGameTime.Milliseconds / 1000f * 0.75f;
            godRays1.Coords = symbol.Coords;

            godRays2.Color = symbol.Color;
            godRays2.Rotation -= gameTime.ElapsedGameTime.Milliseconds / 1000f * 0.75f;
            godRays2.Coords = symbol.Coords;

            // The idle systems are moved to the symbol's current position before they update, so
            // their particles stay with it as it moves.
            idleSystem1.Coords = symbol.Coords;
            idleSystem1.Update(gameTime);

            idleSystem2.Coords = symbol.Coords;
            idleSystem2.Update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// Drawing is split into three calls so the caller can order the layers itself, for example
        /// particles, then rays, then symbols.
        /// </summary>
        public void DrawParticles(GameTime gameTime)
        {
            idleSystem1.Draw(gameTime);
            idleSystem2.Draw(gameTime);
        }

        public void DrawGodRays(GameTime gameTime)
        {
            godRays1.Draw(gameTime);
            godRays2.Draw(gameTime);
        }

        public void DrawSymbol(GameTime gameTime)
        {
            symbol.Draw(gameTime);
        }
    }
}
