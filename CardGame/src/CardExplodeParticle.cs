/*
 * Plays a one-off burst of flare particles around a card, then reports through an event when the
 * burst's timer runs out. A static constructor fills one particle parameter set shared by every
 * instance. Each instance builds its own 65-particle, non-infinite system from those parameters
 * and a paused timer kept out of the world. Show positions the system, fires every particle at
 * once and starts the timer. When the timer elapses it calls Hide, which raises
 * ParticleHiddenEvent and takes the timer back out. Update and Draw forward to the particle
 * system.
 */
using Microsoft.Xna.Framework;
using PixelBurst_Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace CardGame
{
    public class CardExplodeParticle : PBComponent
    {
        #region Delegates

        public delegate void ParticleHidden(CardExplodeParticle particle);
        /// <summary>
        /// Raised from Hide with this instance, so a listener can tell which explosion finished;
        /// nothing is raised when no handler is attached.
        /// </summary>
        public event ParticleHidden ParticleHiddenEvent;

        #endregion

        private DynamicParticleSystem explosionSystem;
        /// <summary>
        /// Static, so all instances read the same parameters; the static constructor has filled it
        /// before any instance constructor passes it to a particle system.
        /// </summary>
        private static ParticleParameters particle;
        private Timer removeExplosionSystemTimer;


        #region Properties

        public static ParticleParameters ExplosionParticleParamters
        {
            get { return particle; }
        }

        #endregion

        public CardExplodeParticle()
        {
            explosionSystem = new DynamicParticleSystem(65,
                Vector2.Zero,
                0f,
                360f,
                0f,
                ref particle,
                DynamicParticleSystem.Priority.High);
            explosionSystem.IsInfinite = false;
            explosionSystem.SaveState = false;
            explosionSystem.AutoSetRenderStates = false;

            // Built with Hide as its callback, so Hide runs once this timer elapses after a Show.
            removeExplosionSystemTimer = new Timer(3000f, Hide, 1);
            // Paused and removed so it cannot tick before the first Show adds it to the level.
            removeExplosionSystemTimer.Pause();
            removeExplosionSystemTimer.RemoveFromWorld();
        }

        static CardExplodeParticle()
        {
            particle = new ParticleParameters();
            particle.startScale = new Vector2(.15f);
            particle.scaleVariance = new Vector2(.30f);
            particle.endScale = Vector2.Zero;
            particle.lifeTime = 400;
            // The variance is larger than the base lifetime of 400, so particle lifetimes spread
            // widely around it.
            particle.lifetimeVariance = 675f;
            particle.rotationAmt = 3f;
            particle.rotationVariance = 5f;
            particle.speed = 1f;
            particle.speedVariance = 2.5f;
            // Positive Y points down the screen in XNA sprite space, so this pulls the flares
            // downward as they fly.
            particle.acceleration = new Vector2(0f, 28f);
            particle.Blending = ParticleParameters.BlendType.Additive;
            particle.Texture = Game.Content.Load<Texture2D>("Menu/Hand/FlareParticle");
            particle.startColor = Color.White;
            particle.endColor = Color.TransparentWhite;
        }

        public void Show(Card card)
        {
            Rectangle bounds = card.RectangleCoords;
            // Example: a card whose rectangle starts at (200, 300) gives bounds (150, 250, 100,
            // 100), and the centre set below is (200, 300). The burst is therefore centred on the
            // card rectangle's X and Y, not on its middle.
            bounds.X -= 50;
            bounds.Y -= 50;
            bounds.Width = 100;
            bounds.Height = 100;

            explosionSystem.SetParticleBounds(bounds);
            explosionSystem.Coords = new Vector2(bounds.X + 50, bounds.Y + 50);
            explosionSystem.Burst(explosionSystem.Coords, explosionSystem.ParticleCount);

            // Reset before Resume, so each Show counts the full interval from zero even if an
            // earlier burst's timer was still running.
            removeExplosionSystemTimer.Reset();
            removeExplosionSystemTimer.Resume();
            removeExplosionSystemTimer.AddToLevel();
        }

        private void Hide()
        {
            if (ParticleHiddenEvent != null)
                ParticleHiddenEvent(this);
            // Taking the timer out of the world stops it from calling Hide again until the next
            // Show adds it back.
            removeExplosionSystemTimer.RemoveFromWorld();
        }

        public override void Update(GameTime gameTime)
        {
            explosionSystem.Update(gameTime);
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            explosionSystem.Draw(gameTime);
            base.Draw(gameTime);
        }
    }
}
