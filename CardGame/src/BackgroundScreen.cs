/*
 * Paints the game's backdrop and owns the Hand and the Clouds layer. The backdrop is a solid
 * tinted quad with a wheat gradient on the top and bottom edges. Each Update eases a brightness
 * multiplier toward its target with a spring, and stretches both gradients vertically on a shared
 * 12-second motion script. It also tints the quad from a colour curve scaled by that multiplier.
 * The unbalance methods move the clouds between a calm look (level 0: white, unscaled, still) and
 * a heavy one (level 4: dark, 2.75 times larger, speed -8 on Y); LerpUnbalance blends the same
 * range continuously and also lowers the brightness target. Draw paints the 2D layers, then the
 * hand and clouds inside a 3D pass, then the hand's 2D part on top.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    public class BackgroundScreen : PBComponent
    {
        #region Fields
        /// <summary>
        /// The top and bottom gradients use one texture; the bottom one is a vertically flipped
        /// clone of the top.
        /// </summary>
        Sprite topGradient;
        Sprite bottomGradient;
        Sprite background;

        Clouds clouds;
        MotionScriptPlayer gradientScript;
        ColorCurvePlayer backgroundColorCurveDisharmony0;

        Hand hand;

        Random random;

        /// <summary>
        /// Step counter for the cloud look. Increment and Decrement clamp it to 0..4, while
        /// SetUnbalance stores whatever level it is given.
        /// </summary>
        int unbalanceLevel;

        /// <summary>
        /// Current multiplier applied to the background colour's RGB. Update pulls it toward
        /// desiredBackgroundColorScale through the spring rather than jumping to it.
        /// </summary>
        float backgroundColorScale;
        float desiredBackgroundColorScale;
        Spring spring;
        #endregion Fields

        #region Properties
        public Hand GetHand
        {
            get { return hand; }
        }

        public Clouds GetClouds
        {
            get { return clouds; }
        }
        #endregion Properties

        #region Constructor
        public BackgroundScreen()
            : base()
        {
            Game game = Game;
            random = new Random();
            // The gradient is twice the back-buffer width and 400 px tall. With its origin at the
            // centre and its position at half the screen width, it reaches half a screen width
            // past each side edge.
            Point rect = new Point(game.GraphicsDevice.PresentationParameters.BackBufferWidth * 2, 400);
            Texture2D linearGradient = CustomTexture.CreateLinearGradient(rect, CustomTexture.LinearType.Vertical,
                Color.Wheat, new Color(Color.Wheat, (byte)0));

            // A 1×1 white texture, stretched below into a solid fill whose colour comes entirely
            // from background.Color.
            Texture2D whitePixel = new Texture2D(game.GraphicsDevice, 1, 1);
            whitePixel.SetData<Color>(new Color[] { Color.White });

            hand = new Hand();

            #region Top Gradient
            topGradient = new Sprite();
            topGradient.Texture = linearGradient;
            // The origin is at the texture's centre and the sprite sits on y = 0, so only half the
            // texture height (200 px at scale 1) lies on screen at the top edge.
            topGradient.Origin = new Vector2(linearGradient.Width / 2, linearGradient.Height / 2);
            topGradient.Coords = new Vector2(game.GraphicsDevice.PresentationParameters.BackBufferWidth / 2, 0);

            #endregion Top Gradient

            #region Bottom Gradient
            // The clone shares texture and origin. Flipping it and placing it on the bottom edge
            // mirrors the top band.
            bottomGradient = (Sprite)topGradient.Clone();
            bottomGradient.SpriteMirror = SpriteEffects.FlipVertically;
            bottomGradient.Coords = new Vector2(game.GraphicsDevice.PresentationParameters.BackBufferWidth / 2,
                game.GraphicsDevice.PresentationParameters.BackBufferHeight);

            #endregion Bottom Gradient

            #region Background
            background = new Sprite();
            background.Texture = whitePixel;
            // The quad is four screen sizes and is offset by -1.5 screens, which centres it on the
            // screen. For a 1280×720 back buffer it is 5120×2880 at (-1920, -1080), reaching
            // (3200, 1800) with its centre at (640, 360).
            background.RectangleCoords = new Rectangle(0, 0, game.GraphicsDevice.PresentationParameters.BackBufferWidth * 4,
                game.GraphicsDevice.PresentationParameters.BackBufferHeight * 4);
            background.UseRectScale = true;
            background.Coords = new Vector2(-game.GraphicsDevice.PresentationParameters.BackBufferWidth * 1.5f,
                -game.GraphicsDevice.PresentationParameters.BackBufferHeight * 1.5f);
            #endregion Background

            clouds = new Clouds(this);
            clouds.DrawOrder = 100;

            SetUpMotionScripts();

            // Both start at 1, so the background begins at full brightness with no spring motion.
            desiredBackgroundColorScale = 1;
            backgroundColorScale = 1;

            spring = new Spring(0, 1.75f);

            AddToLevel(0, 0);
        }
        private void SetUpMotionScripts()
        {
            // The keys hold X scale at 1 and take Y scale from 1 to 1.35 at 6000 ms and back to 1
            // at 12000 ms. Because the last key equals the first, each repeat joins without a
            // jump.
            MotionScript gradientMotionScript = new MotionScript();
            gradientMotionScript.AddKey(0, Vector2.One, 0f, Vector2.One);
            gradientMotionScript.AddKey(6000, Vector2.One, 0f, new Vector2(1, 1.35f));
            gradientMotionScript.AddKey(12000, Vector2.One, 0f, Vector2.One);

            gradientScript = new MotionScriptPlayer(gradientMotionScript);
            gradientScript.PlayCount = -1;

            ColorCurve colorCurve = new ColorCurve();
            // The tint goes from AliceBlue to a near-white at 5500 ms and back to AliceBlue at
            // 11000 ms, so the background shimmers slightly.
            colorCurve.AddColorKey(Color.AliceBlue, 0);
            colorCurve.AddColorKey(new Color((byte)250, (byte)255, (byte)255, (byte)255), 5500);
            colorCurve.AddColorKey(Color.AliceBlue, 11000);
            backgroundColorCurveDisharmony0 = new ColorCurvePlayer(colorCurve);
            backgroundColorCurveDisharmony0.PlayCount = -1;

            colorCurve = new ColorCurve();
            colorCurve.AddColorKey(new Color((byte)81, (byte)83, (byte)104), 0);
            colorCurve.AddColorKey(new Color((byte)103, (byte)110, (byte)129), 5500);
            colorCurve.AddColorKey(new Color((byte)81, (byte)83, (byte)104), 11000);
        }
        #endregion Constructor

        #region Methods
        public void AddCloudsToWorld()
        {
            clouds.Visible = true;
            clouds.Enabled = true;
        }

        public void IncrementUnbalance()
        {
            // Moves one step toward the level-4 look. At 4 it stays at 4 and simply reapplies that
            // level.
            unbalanceLevel++;
            if (unbalanceLevel > 4)
                unbalanceLevel = 4;

            SetUnbalance(unbalanceLevel);
        }

        public void DecrementUnbalance()
        {
            // Moves one step toward the calm look. At 0 it stays at 0 and reapplies level 0.
            unbalanceLevel--;
            if (unbalanceLevel < 0)
                unbalanceLevel = 0;

            SetUnbalance(unbalanceLevel);
        }
        public void LerpUnbalance(float harmonyWeight)
        {
            // A weight of 0.4 or more gives 0, which is the calm end. Lower weights rise linearly
            // to 1 at weight 0. The value is clamped only from below, so a negative weight gives
            // more than 1 and MathHelper.Lerp extrapolates past the level-4 numbers.
            float lerpAmount = 1 - harmonyWeight / .4f;
            if (lerpAmount < 0)
                lerpAmount = 0;

            // Example: weight 0.2 gives an amount of 0.5. That makes brightness target 0.675,
            // cloud speed -4, cloud scale 1.875 and sparkle size 2.3. It does not touch
            // unbalanceLevel or CanDrawSparkles.
            desiredBackgroundColorScale = MathHelper.Lerp(1, .35f, lerpAmount);

            Color cloudColor = Color.Lerp(Color.White, Color.DarkGray, lerpAmount);
            float cloudSpeed = MathHelper.Lerp(0, -8, lerpAmount);
            float cloudScale = MathHelper.Lerp(1, 2.75f, lerpAmount);

            Color cloudSparkleColor = Color.Lerp(Color.White, Color.Black, lerpAmount);
            float sparkleSize = MathHelper.Lerp(1, 3.6f, lerpAmount);

            clouds.SetScale(new Vector2(cloudScale));
            clouds.SetSpeed(new Vector2(0, cloudSpeed));
            clouds.SetCloudColor(cloudColor);
            clouds.SetSparkleColor(cloudSparkleColor);
            clouds.SetSparkleScale(new Vector2(sparkleSize));
        }
        public void SetUnbalance(int level)
        {
            unbalanceLevel = level;

            // Each case sets all five cloud parameters, so a level does not depend on the previous
            // one. A level outside 0..4 matches no case: it is stored, but the clouds keep their
            // current look. None of these cases change the background brightness target.
            switch (level)
            {
                case 0 :
                    clouds.CanDrawSparkles = true;
                    clouds.SetSparkleColor(Color.White);
                    clouds.SetCloudColor(Color.White);
                    
                    clouds.SetSparkleScale(Vector2.One);
                    clouds.SetScale(Vector2.One);
                    clouds.SetSpeed(Vector2.Zero);
                    break;
                case 1:
                    clouds.CanDrawSparkles = true;
                    clouds.SetSparkleColor(Color.Gray);
                    clouds.SetSparkleScale(new Vector2(1.5f));
                    clouds.SetCloudColor(Color.LightGray);
                    clouds.SetScale(Vector2.One);
                    clouds.SetSpeed(new Vector2(0,-2));
                    break;
                case 2:
                    clouds.CanDrawSparkles = true;
                    clouds.SetSparkleColor(Color.DarkGray);
                    clouds.SetSparkleScale(new Vector2(2.2f));
                    clouds.SetScale(new Vector2(1.25f));
                    clouds.SetCloudColor(Color.Gray);
                    clouds.SetSpeed(new Vector2(0, -4));
                    break;
                case 3:
                    clouds.CanDrawSparkles = true;
                    clouds.SetSparkleColor(Color.Black);
                    clouds.SetSparkleScale(new Vector2(2.8f));
                    clouds.SetCloudColor(Color.DarkGray);
                    clouds.SetScale(new Vector2(1.55f));
                    clouds.SetSpeed(new Vector2(0, -6));
                    break;
                case 4:
                    clouds.CanDrawSparkles = true;
                    clouds.SetSparkleColor(Color.Black);
                    clouds.SetSparkleScale(new Vector2(3.6f));
                    clouds.SetCloudColor(Color.DarkGray);
                    clouds.SetScale(new Vector2(2.75f));
                    clouds.SetSpeed(new Vector2(0, -8));
                    break;
            }
        }
        #endregion Methods


        public override void Update(GameTime gameTime)
        {
            Vector2 force = spring.CalculateForce(backgroundColorScale, desiredBackgroundColorScale);

            // The spring force is divided by the frame's ms() value. When that gives NaN or
            // infinity, such as when dividing by zero, the step is skipped for that frame instead
            // of corrupting the scale.
            float toAdd = force.X / gameTime.ms();
            if(!float.IsNaN(toAdd) && !float.IsInfinity(toAdd))
                backgroundColorScale += toAdd;

            // Both gradients read the same script scale, so the top and bottom bands stretch in
            // step.
            gradientScript.Update(gameTime.ElapsedGameTime.Milliseconds);
            topGradient.Scale = gradientScript.GetScale();
            bottomGradient.Scale = gradientScript.GetScale();

            Vector3 backgroundColor = backgroundColorCurveDisharmony0.GetColor().ToVector3();
            // Each colour channel is multiplied by the scale, so at 0.35 every channel drops to
            // 35% of the curve colour. A Vector3 colour carries no alpha, so the quad stays
            // opaque.
            background.Color = new Color(backgroundColor * backgroundColorScale);

            hand.Update(gameTime);
            clouds.Update(gameTime);

            base.Update(gameTime);
        }

        private void Draw3D(GameTime gameTime)
        {
            if (!Visible)
                return;

            // Set3D and Unset3D bracket the hand's 3D pass and the clouds, and they must stay
            // paired.
            Set3D();

            hand.Draw3D(gameTime);
            clouds.Draw(gameTime);
            
            Unset3D();
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
                return;

            // The background goes first so the gradients blend over it. The hand's 2D draw comes
            // last, after the 3D pass, so it sits on top.
            background.Draw(gameTime);
            topGradient.Draw(gameTime);
            bottomGradient.Draw(gameTime);

            Draw3D(gameTime);

            hand.Draw(gameTime);

            base.Draw(gameTime);
        }
    }
}
