/*
 * Renders a burst effect off screen. Three flame particle systems and three smoke systems each
 * draw into their own quarter-resolution render target, and GetTexture hands the resulting
 * textures to other code. The constructor builds all of this and registers PreDraw with
 * PreResolver, so the targets are filled outside this component's own Draw. Show turns the
 * component on, resets every system and fires all its particles at once; Hide turns it off. While
 * it is on, Update moves the particles and PreDraw refreshes the textures; while it is off, both
 * return at once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using PixelBurst_Core;
using SpriteSheetRuntime;

namespace CardGame
{
    class HolyExplosionManager : PBComponent
    {
        /// <summary>
        /// Entry i of flareSystems, smokeSystems, targets and explosionTextures together form one
        /// layer, and every array holds 3 entries.
        /// </summary>
        private DynamicParticleSystem[] flareSystems = null;
        private DynamicParticleSystem[] smokeSystems = null;
        private RenderTarget2D[] targets = null;
        private Texture2D[] explosionTextures = null;

        /// <summary>
        /// Returns the texture PreDraw stored last for that layer, so index must be 0 to 2. Entries
        /// stay null until PreDraw has run at least once while the component is visible.
        /// </summary>
        public Texture2D GetTexture(int index)
        {
            return this.explosionTextures[index];
        }

        public HolyExplosionManager()
            : base()
        {
            // Starts hidden and disabled, so nothing updates or renders until Show is called.
            Visible = false;
            Enabled = false;

            // A 100x100 box whose top-left corner is 50 pixels up and left of ScreenCenter, e.g. a
            // center of (640,360) gives (590,310,100,100). All six systems get it as their
            // particle bounds.
            Rectangle invisibleBarrier = new Rectangle((int)WorldProperties.ScreenCenter.X - 50, (int)WorldProperties.ScreenCenter.Y - 50, 100, 100);
            
            SpriteSheet explosionSheet = Game.Content.Load<SpriteSheet>("ExplosionParticleSpriteSheet");
            ParticleParameters particleParameter = new ParticleParameters();
            particleParameter.startScale = new Vector2(1.0f);
            particleParameter.scaleVariance = new Vector2(3.0f);
            particleParameter.endScale = Vector2.Zero;
            particleParameter.lifeTime = 1500.0f;
            particleParameter.lifetimeVariance = 800.0f;
            particleParameter.rotationAmt = 2.0f;
            particleParameter.rotationVariance = 1.0f;
            particleParameter.Blending = ParticleParameters.BlendType.Additive;
            particleParameter.Texture = explosionSheet.Texture;
            particleParameter.useAsSpriteSheet = true;
            particleParameter.SourceRectangle = explosionSheet["Flame"];
            particleParameter.startColor = new Color(Color.White, (byte)45);
            particleParameter.endColor = Color.TransparentWhite;
            particleParameter.speed = 2.0f;
            particleParameter.speedVariance = 1.0f;

            // Each flare system holds 45 particles, and IsInfinite is false, so they do not keep
            // emitting on their own.
            flareSystems = new DynamicParticleSystem[3];
            for (int i = 0; i < flareSystems.Length; i++)
            {
                flareSystems[i] = new DynamicParticleSystem(45, Vector2.Zero, 0.0f, 360.0f, 0.0f, ref particleParameter);
                flareSystems[i].IsInfinite = false;
                flareSystems[i].DrawOrder = 1;
                flareSystems[i].RenderMethod = DynamicParticleSystem.RenderTechnique.OuterEffect;
                flareSystems[i].UseCameraAsWorldMatrix = false;
                flareSystems[i].SetParticleBounds(invisibleBarrier);
            }

            particleParameter = new ParticleParameters();
            particleParameter.startScale = new Vector2(1.0f);
            particleParameter.scaleVariance = new Vector2(3.5f);
            particleParameter.endScale = Vector2.Zero;
            // Smoke lives longer than flame (lifeTime 2000 against 1500) and starts more opaque
            // (alpha 75 against 45).
            particleParameter.lifeTime = 2000.0f;
            particleParameter.lifetimeVariance = 500.0f;
            particleParameter.rotationAmt = 2.0f;
            particleParameter.rotationVariance = 3.0f;
            particleParameter.Blending = ParticleParameters.BlendType.Additive;
            particleParameter.Texture = explosionSheet.Texture;
            particleParameter.useAsSpriteSheet = true;
            particleParameter.SourceRectangle = explosionSheet["Smoke"];
            particleParameter.startColor = new Color(Color.White, (byte)75);
            particleParameter.endColor = Color.TransparentWhite;
            particleParameter.speed = 1.5f;
            particleParameter.speedVariance = 2.0f;

            smokeSystems = new DynamicParticleSystem[3];
            for (int i = 0; i < smokeSystems.Length; i++)
            {
                // Each smoke system holds 105 particles, more than twice the flare count.
                smokeSystems[i] = new DynamicParticleSystem(105, Vector2.Zero, 0.0f, 360.0f, 0.0f, ref particleParameter);
                smokeSystems[i].IsInfinite = false;
                smokeSystems[i].DrawOrder = 1;
                smokeSystems[i].RenderMethod = DynamicParticleSystem.RenderTechnique.OuterEffect;
                smokeSystems[i].UseCameraAsWorldMatrix = false;
                smokeSystems[i].SetParticleBounds(invisibleBarrier);
            }

            this.targets = new RenderTarget2D[3];
            for (int i = 0; i < 3; i++)
                this.targets[i] = new RenderTarget2D(Game.GraphicsDevice, WorldProperties.ScreenWidth / 4, WorldProperties.ScreenHeight / 4, 0, SurfaceFormat.Color);

            this.explosionTextures = new Texture2D[3];

            // Registers PreDraw so that filling the render targets happens through PreResolver
            // rather than in this component's Draw.
            PreResolver.AddMethod(PreDraw);
        }

        public void Show()
        {
            Visible = true;
            Enabled = true;

            for (int i = 0; i < 3; i++)
            {
                // Show resets every system before it bursts, and Burst emits the system's whole
                // ParticleCount at ScreenCenter in one go.
                flareSystems[i].Reset();
                smokeSystems[i].Reset();

                flareSystems[i].Burst(WorldProperties.ScreenCenter, flareSystems[i].ParticleCount);
                smokeSystems[i].Burst(WorldProperties.ScreenCenter, smokeSystems[i].ParticleCount);
            }
        }

        public void Hide()
        {
            Visible = false;
            Enabled = false;
        }

        private void PreDraw(GameTime gameTime)
        {
            // While hidden nothing is drawn, so explosionTextures keeps whatever textures it last
            // received.
            if (!Visible)
                return;

            GraphicsDevice device = Game.GraphicsDevice;

            for (int i = 0; i < 3; i++)
            {
                device.SetRenderTarget(0, this.targets[i]);
                // Clearing to transparent black keeps everything outside the particles see-through
                // when the texture is drawn later.
                device.Clear(ClearOptions.Target, Microsoft.Xna.Framework.Graphics.Color.TransparentBlack, 0.0f, 0);
                
                // Layer 0 draws smoke over flame, while layers 1 and 2 draw flame over smoke.
                if (i == 0)
                {
                    flareSystems[i].Draw(gameTime);
                    smokeSystems[i].Draw(gameTime);
                }
                else
                {
                    smokeSystems[i].Draw(gameTime);
                    flareSystems[i].Draw(gameTime);
                }

                // The target is unset before GetTexture is called, because XNA resolves a render
                // target's contents when it is switched away.
                device.SetRenderTarget(0, null);

                this.explosionTextures[i] = this.targets[i].GetTexture();
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Particles freeze while disabled, for example after Hide.
            if (!Enabled)
                return;

            for (int i = 0; i < 3; i++)
            {
                flareSystems[i].Update(gameTime);
                smokeSystems[i].Update(gameTime);
            }
        }
    }
}
