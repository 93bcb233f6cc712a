using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    /// <summary>
    /// displays the tutorial text
    /// </summary>
    public class Tut_TextBox2 : PBComponent
    {
        // particles to display the box
        private DynamicParticleSystem textBoxParticles;

        private Timer cleanUpTimer;

        // values needed to rebuild the particles after the cleanup timer has disposed them
        private int particleCount;
        private ParticleParameters particleParams;
        private Rectangle particleBounds;
        private bool particlesDisposed = false;

        private TutorialText2 text;

		/***************************************************
		 * Constructor
		 **************************************************/
		public Tut_TextBox2(Vector2 startPos, Point boxSize, String text, SpriteFont font) : base()
        {
			// grab a handle to the game engine
			Microsoft.Xna.Framework.Game game = Game;

            // The box starts hidden and idle; Show turns both flags on.
            Visible = false;
            Enabled = false;

            // get center of box
			Point startPixelPos = WorldProperties.GetPixelCoord(startPos.X, startPos.Y).ToPoint();
            // Converts the centre position to a top-left corner. Example: centre (400,300) with a
            // 200x100 box gives (300,250).
            Point pos = new Point(startPixelPos.X - boxSize.X / 2, startPixelPos.Y - boxSize.Y / 2);
            
            Rectangle box = new Rectangle(pos.X, pos.Y, boxSize.X, boxSize.Y);
            
            // set up particle systems
            int numOfParticles = (box.Width / 7) * (box.Height / 7);

						// Particle count is one per 7x7 pixel cell, using integer division.
						// Example: a 210x70 box gives 30 x 10 = 300 particles.
						ParticleParameters puffParam = new ParticleParameters()
						{
								startScale = Vector2.One,
								scaleVariance = new Vector2(.35f),
								endScale = Vector2.One,
								lifeTime = 1400,
								lifetimeVariance = 200,

								Blending = ParticleParameters.BlendType.Additive,

								Texture = game.Content.Load<Texture2D>(@"Menu/Tutorial/TutorialBackgroundParticle"),

								speed = 0.25f,
								speedVariance = 0.75f,

								startColor = new Color(Color.White, 185),
								endColor = Color.TransparentWhite
						};

            textBoxParticles = new DynamicParticleSystem(numOfParticles,
                Vector2.Zero, 0, 360, 0.0f, ref puffParam,
                DynamicParticleSystem.Priority.AboveDepth);
            
            textBoxParticles.SetParticleBounds(box);

            particleCount = numOfParticles;
            particleParams = puffParam;
            particleBounds = box;

            // set up clean up timer
            cleanUpTimer = new Timer(2500, HideTextBox, 1);
            // The timer is created paused so cleanup only starts after Hide resumes it.
            cleanUpTimer.Pause();

            // register text
            this.text = new TutorialText2(box, text, font);
        }

        public bool IsEffectFinished()
        {
            return text.IsEffectFinished();
        }

        public void Show()
        {
            // enable drawing
            Visible = true;
            Enabled = true;

            // stop any pending cleanup from a previous Hide
            cleanUpTimer.Reset();
            cleanUpTimer.Pause();

            if (particlesDisposed)
            {
                textBoxParticles = new DynamicParticleSystem(particleCount,
                    Vector2.Zero, 0, 360, 0.0f, ref particleParams,
                    DynamicParticleSystem.Priority.AboveDepth);
                textBoxParticles.SetParticleBounds(particleBounds);
                particlesDisposed = false;
            }

            textBoxParticles.UnFreeze();
            text.Show();
        }

        /// <summary>
        /// Freezes the particles and starts the 2.5 second timer; the particles are disposed only
        /// when the timer fires, which lets the frozen ones fade out.
        /// </summary>
        public void Hide()
        {
            cleanUpTimer.Reset();
            cleanUpTimer.Resume();
            textBoxParticles.FreezeSystem();

            text.Hide();
        }

        /***************************************************
         * Helper Methods
         **************************************************/
        #region Helper Methods

        /// <summary>
        /// hide the box / delete the Tut_TextBox2.
        /// </summary>
        private void HideTextBox()
        {
            // The particle system is disposed here; Show rebuilds it if called again afterwards.
            cleanUpTimer.Reset();
            cleanUpTimer.Pause();

            textBoxParticles.Dispose();
            particlesDisposed = true;

            // no longer important
            Visible = false;
            Enabled = false;
        }
        #endregion

        /***************************************************
         * Public Methods
         **************************************************/
        #region Public Methods
        public override void Update(GameTime gameTime)
        {
            // Update does nothing while disabled, which covers both before Show and after cleanup.
            if (Enabled == false)
                return;
            
            textBoxParticles.Update(gameTime);
            text.Update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// don't draw the box if transitioning between pages
        /// </summary>
        public void DrawTextBox( GameTime gameTime )
        {
            textBoxParticles.Draw(gameTime);
        }
        /// <summary>
        /// don't draw the text if transitioning between pages
        /// </summary>
        public void DrawText( GameTime gameTime )
        {
            text.Draw(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // only draw if visible
            if( Visible == false )
                return;

            textBoxParticles.Draw(gameTime);
            text.Draw(gameTime);
            
        }
        #endregion
    }
}
