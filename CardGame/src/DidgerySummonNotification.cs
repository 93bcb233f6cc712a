/*
 * Shows a centered pop-up sprite that grows in from zero scale with a spring-driven bounce while
 * fading in, then shrinks toward 0.75 scale and fades out. Show resets the animation state and
 * starts the dismiss timer. When that timer elapses it calls Hide, which sets the fade-out targets
 * and starts the removal timer; the removal callback takes both the timer and the sprite out of
 * the world. Update chases the alpha and scale targets every frame, so calling Show during a
 * fade-out just retargets the same springs.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

using PixelBurst_Core;

namespace CardGame
{
    public class DidgerySummonNotification : Sprite
    {
        /// <summary>
        /// Drives alpha toward desiredAlpha; only the X component of its force is used.
        /// </summary>
        private Spring spring;
        /// <summary>
        /// Drives Scale toward desiredScale; its force is written into springForces[0].
        /// </summary>
        private HarmonicSpring harmonicSpring;

        private Vector2[] springForces;
        private Vector2 desiredScale;
        private Vector2 velocity;

        private float intermediateAlpha;
        private float desiredAlpha;

        private Timer dismissTimer;
        private Timer removeFromWorldTimer;

        public DidgerySummonNotification(GameScreen gameScreen)
        {
            DrawOrder = 1500;
            UpdateOrder = 1500;

            springForces = new Vector2[2];
            harmonicSpring = new HarmonicSpring();
            harmonicSpring.SpringLength = 0;
            harmonicSpring.SpringStiffness = 0.25f;
            harmonicSpring.mass = 0.55f;

            spring = new Spring(0, 4.25f);

            SpriteSheetRuntime.SpriteSheet sheet = Game.Content.Load<SpriteSheetRuntime.SpriteSheet>("MenuSymbolSpriteSheet");

            Texture = sheet.Texture;
            SourceRectangle = sheet["DidgerySummonNotification"];
            CenterSourceRectOrigin();

            Coords = WorldProperties.DesiredResolution / 2f;

            new DidgerySummonMessage(gameScreen);

            dismissTimer = new Timer(5000, 
                delegate()
                {
                    this.Hide();
                }, 1);

            // Held paused so the countdown only starts once Show runs.
            dismissTimer.Pause();

            removeFromWorldTimer = new Timer(3000,
                delegate()
                {
                    this.removeFromWorldTimer.Pause();
                    this.removeFromWorldTimer.Reset();
                    removeFromWorldTimer.RemoveFromWorld();
                    RemoveFromWorld();
                }, 1);

            // Kept out of the world and paused until Hide re-adds and resumes it.
            removeFromWorldTimer.RemoveFromWorld();
            removeFromWorldTimer.Pause();
        }

        public void Show()
        {
            dismissTimer.Reset();
            dismissTimer.Resume();

            // Cancels a pending removal, so Show during a fade-out keeps the sprite alive.
            removeFromWorldTimer.Reset();
            removeFromWorldTimer.Pause();

            intermediateAlpha = 0;
            desiredAlpha = 1;
            desiredScale = Vector2.One;
            // Starting from zero scale and zero velocity makes every Show replay the full grow-in
            // bounce.
            Scale = Vector2.Zero;
            velocity = Vector2.Zero;

            Color = Color.TransparentWhite;
            AddToLevel(0,0);
        }

        public void Hide()
        {
            desiredAlpha = 0;
            desiredScale = new Vector2(0.75f);
            dismissTimer.Reset();
            dismissTimer.Pause();

            removeFromWorldTimer.Resume();
            removeFromWorldTimer.Reset();
            removeFromWorldTimer.AddToLevel(0, 0);
        }

        public override void Update(GameTime gameTime)
        {
            // Converts the frame time to seconds, e.g. 16 ms gives 0.016.
            float deltaT = gameTime.ms() / 1000f;

            intermediateAlpha += spring.CalculateForce(intermediateAlpha, desiredAlpha).X * deltaT;
            // The spring can push past its target, so alpha is clamped to 0..1 before it is
            // applied.
            intermediateAlpha = MathHelper.Clamp(intermediateAlpha, 0, 1);
            // Keeps the current RGB and replaces only the alpha.
            Color = new Color(Color, intermediateAlpha);

            harmonicSpring.CalculateForce(Scale, desiredScale, 1.75f, ref springForces);
            velocity += springForces[0] * deltaT;
            // velocity accumulates across frames, giving the bounce; Show
            // zeroes it.
            Scale += velocity;

            base.Update(gameTime);
        }

        /// <summary>
        /// Centered text that starts fully transparent and is tied to the game screen. On each
        /// update it asks the message queue to hide "DidgeryMessage" whenever the element manager
        /// reports that Didgery cannot be summoned.
        /// </summary>
        private class DidgerySummonMessage : Text
        {
            public GameScreen GameScreen { get; set; }
            public DidgerySummonMessage(GameScreen gameScreen) :
                base("Summon Didgery", GameFonts.GetFont("PericlesLight_Small"), Vector2.Zero, Vector2.One, 0, Color.Black)
            {
                GameScreen = gameScreen;
                CenterOrigin();
                Color = Color.TransparentBlack;
            }

            public override void Update(GameTime gameTime)
            {
                if (!GameScreen.GetElementManager.CanSummonDidgery())
                {
                    GameScreen.GetMessageQueue.HideMessage("DidgeryMessage");
                }

                base.Update(gameTime);
            }
        }
    }
}
