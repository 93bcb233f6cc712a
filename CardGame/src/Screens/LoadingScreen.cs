/*
 * Animated "Loading" banner made of seven letter cards that tip in one after another, bob on a
 * sine wave, and fade out again in turn. Each letter has its own slot in parallel arrays for
 * position, color, rotation, scale and timers. Update moves rotation, scale and height toward
 * targets through a spring. Show enables and displays the banner. Hide only changes the targets
 * and starts the staggered fade-out, and leaves the component enabled and visible. It can sit at
 * the screen center, or at half size near the bottom right.
 */
using System;
using PixelBurst_Core;
using SpriteSheetRuntime;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame.Screens
{
    public class LoadingScreen : PBComponent
    {
        SpriteSheet spriteSheet;
        Vector2[] coords;
        Color[] colors;
        float[] rotations;
        /// <summary>
        /// Per-letter clock in ms. It starts negative so each letter waits its turn before it
        /// animates.
        /// </summary>
        float[] times;
        Vector2[] scales;
        PixelBurst_Core.Cell[] cells;
        string[] chars;
        /// <summary>
        /// Per-letter fade-out clock. It starts at the same negative offsets as times, so the
        /// letters also fade out in turn.
        /// </summary>
        float[] fadeOutTime;
        SpriteFont font;
        Vector2 origin;
        MotionScript motionScript;
        ColorCurve fadeIn;
        ColorCurve fadeOut;
        Vector2 screenCenter;
        bool isFadingOut;
        Vector2[] desiredLocation;
        float[] desiredRotation;
        Vector2[] springForces;
        Spring spring;
        Vector2[] desiredScales;
        /// <summary>
        /// Scale factor for everything: 1 at the center and 0.5 in the bottom-right layout.
        /// </summary>
        float size = 1;

        public enum DisplayLocation { Center, BottomRight }

        public LoadingScreen() : this(DisplayLocation.Center)
        {
        }

        public LoadingScreen(DisplayLocation location) : base()
        {
            Game game = Game;

            Enabled = false;
            Visible = false;

            font = game.Content.Load<SpriteFont>("Fonts/Echelon_XLarge");
            spriteSheet = new SpriteSheet(game.Content.Load<Texture2D>("Cards/CharCard_Sheet"), new Vector2(150, 217));
            cells = spriteSheet.Cells;
            screenCenter = WorldProperties.ScreenCenter;
            if (location == DisplayLocation.BottomRight)
            {
                size = 0.5f;
                screenCenter = WorldProperties.GetPixelCoord(0.78f, 0.85f);
            }

            Vector2 startCoord = screenCenter;
            // Shifts the start left by about half the word. Integer division gives 7 / 2 = 3, so X
            // moves 3 * 128 * size, which is 384 pixels at full size.
            startCoord.X = screenCenter.X - "Loading".Length / 2 * 128 * size;

            origin = new Vector2();
            // The origin (75, 108) sits near the middle of a 150 x 217 card cell, so cards rotate
            // and scale about their center.
            origin.X = 75;
            origin.Y = 108;

            string loadingString = "L o a d i n g";
            // Splitting on spaces gives seven one-letter strings.
            chars = loadingString.Split(' ');

            float letterTime = 95;

            coords = new Vector2[chars.Length];
            colors = new Color[chars.Length];
            rotations = new float[chars.Length];
            scales = new Vector2[chars.Length];
            desiredScales = new Vector2[chars.Length];
            times = new float[chars.Length];
            desiredLocation = new Vector2[chars.Length];
            desiredRotation = new float[chars.Length];
            fadeOutTime = new float[chars.Length];

            for(int i = 0; i < chars.Length; i++)
            {
                coords[i] = startCoord;
                colors[i] = Color.TransparentWhite;
                scales[i] = new Vector2(0.45f * size);
                desiredScales[i] = new Vector2(0.85f * size);
                // Letter i starts at -95 * i ms, so the last of the seven begins 570 ms after the
                // first.
                times[i] = i * -letterTime;
                fadeOutTime[i] = times[i];
                desiredLocation[i] = Vector2.Zero;
                rotations[i] = MathHelper.ToRadians(22.5f);
                desiredRotation[i] = 0;

                // The next letter is placed one cell width to the right, scaled by the target
                // scale 0.85 * size. The cell index wraps modulo one less than the cell count.
                startCoord.X += cells[i % (cells.Length - 1)].cellBounds.Width * desiredScales[i].X;
            }

            springForces = new Vector2[2];

            spring = new Spring(0, 1.25f);
            
            SetUpCurves();
        }
        
        void SetUpCurves()
        {
            fadeIn = new ColorCurve();
            fadeIn.AddColorKey(Color.TransparentWhite, 0);
            fadeIn.AddColorKey(Color.White, 450);

            fadeOut = new ColorCurve();
            fadeOut.AddColorKey(Color.White, 0);
            fadeOut.AddColorKey(Color.TransparentWhite, 250);

            motionScript = new MotionScript();
            motionScript.AddKey(0, screenCenter, MathHelper.ToRadians(-5.0f), Vector2.One);
            motionScript.AddKey(500, screenCenter - new Vector2(0, 25), MathHelper.ToRadians(5), Vector2.One);
            motionScript.AddKey(1000, screenCenter - new Vector2(0, 50), MathHelper.ToRadians(5), Vector2.One);
            motionScript.AddKey(1500, screenCenter - new Vector2(0, 25), MathHelper.ToRadians(-5), Vector2.One);
            motionScript.AddKey(2000, screenCenter, MathHelper.ToRadians(-5), Vector2.One);
            motionScript.RotationCurve.PostLoop = CurveLoopType.Cycle;
        }

        public void Show()
        {
            Enabled = true;
            Visible = true;
        }

        public void Hide()
        {
            // Does not disable the component; letters keep updating and drawing while they fade to
            // transparent.
            isFadingOut = true;

            for (int i = 0; i < rotations.Length; i++)
            {
                desiredRotation[i] = MathHelper.ToRadians(-22.5f);
            }

            for (int i = 0; i < scales.Length; i++)
            {
                desiredScales[i] = new Vector2(0.45f * size);
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (Enabled == false)
                return;

            // Skips zero-length frames, because the spring steps below divide by the elapsed
            // milliseconds.
            if (gameTime.ElapsedGameTime.Milliseconds == 0)
                return;

            for (int i = 0; i < chars.Length; i++)
            {
                times[i] += gameTime.ElapsedGameTime.Milliseconds;

                if (times[i] >= 0)
                {
                    if (!isFadingOut)
                    {
                        colors[i].A = fadeIn.GetAlpha(times[i]);

                        // While showing, the spring pulls rotation from 22.5 degrees toward 0 and
                        // scale from 0.45 toward 0.85 times size.
                        rotations[i] += spring.CalculateForce(rotations[i], desiredRotation[i]).X / gameTime.ElapsedGameTime.Milliseconds;
                        spring.CalculateForce(scales[i], desiredScales[i], ref springForces);
                        scales[i] += springForces[0] / gameTime.ElapsedGameTime.Milliseconds;
                    }

                    else
                    {
                        // fadeOutTime advances only after Hide, so letter i starts its fade 95 * i
                        // ms after letter 0.
                        fadeOutTime[i] += gameTime.ElapsedGameTime.Milliseconds;
                        colors[i].A = fadeOut.GetAlpha(fadeOutTime[i]);

                        // The rotation and scale springs run only once this letter's fade-out
                        // delay has passed.
                        if (fadeOutTime[i] > 0)
                        {
                            rotations[i] += spring.CalculateForce(rotations[i], desiredRotation[i]).X / gameTime.ElapsedGameTime.Milliseconds;
                            spring.CalculateForce(scales[i], desiredScales[i], ref springForces);
                            scales[i] += springForces[0] / gameTime.ElapsedGameTime.Milliseconds;
                        }
                    }

                    // Target height is a sine of the letter's clock, with a 400 ms phase offset
                    // per letter counted from the end: 2400 ms for the first of seven and 0 for
                    // the last. This makes the word ripple, with an amplitude of 50 * size pixels
                    // around the center.
                    desiredLocation[i].Y = (float)(Math.Sin(((times[i] + (times.Length - 1 - i) * 400) / 1000)) * 50 * size) + screenCenter.Y;
                    coords[i].Y += spring.CalculateForce(coords[i].Y, desiredLocation[i].Y).X / gameTime.ElapsedGameTime.Milliseconds;
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
                return;

            for (int i = 0; i < chars.Length; i++)
            {
                // Card and letter share coords, rotation and scale. The letter is centered on its
                // measured size and drawn black with the card's alpha.
                spriteBatch.Draw(spriteSheet.Texture, coords[i], cells[i % (cells.Length - 1)].cellBounds, colors[i], rotations[i], origin, scales[i], SpriteEffects.None, 1);
                spriteBatch.DrawString(font, chars[i], coords[i], new Color(Color.Black, colors[i].A), rotations[i], font.MeasureString(chars[i]) / 2, scales[i], SpriteEffects.None, 1);
            }

            base.Draw(gameTime);
        }
    }
}
