/*
 * Shows wrapped text whose letters appear one after another, each fading in, growing from zero
 * scale and springing down into place, and fades them all out on request. The constructor splits
 * WrappedStrings into per-character arrays that share one index, so chars, positions,
 * desiredPositions, scales, colors and times line up. Show restarts the staggered entrance, Hide
 * switches to the fade-out state, Update advances whichever phase is active, and Draw renders each
 * character on its own.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    public class DescriptionText : Text
    {
        #region Members
        /// <summary>
        /// Parallel arrays indexed by character across all wrapped rows, in reading order.
        /// </summary>
        private string[] chars;
        private Vector2[] positions;
        private Vector2[] desiredPositions;
        private Vector2[] scales;
        private Color[] colors;
        /// <summary>
        /// Per-letter clock in milliseconds; a negative value is the wait before that letter
        /// starts.
        /// </summary>
        private float[] times;
        private Vector2[] springForces;

        private PixelBurst_Core.Spring spring;

        private ColorCurve fadeInCurve;
        private MotionScript inScript;

        /// <summary>
        /// Milliseconds since Hide, clamped to 2000.
        /// </summary>
        private float fadeOutTime;
        private PixelBurst_Core.StateManager.State fadeOutState;
        #endregion

        public DescriptionText(string text, Rectangle wrapWithinRect)
        {
            Font = GameFonts.GetFont("PericlesLight_Small");
            TextString = text;
            WrapWithin(wrapWithinRect);

            // The arrays are sized from the characters that appear in WrappedStrings, which is
            // exactly what the loop below fills.
            int charCount = 0;
            foreach (string s in WrappedStrings)
                charCount += s.Length;
            chars = new string[charCount];
            positions = new Vector2[chars.Length];
            desiredPositions = new Vector2[positions.Length];
            scales = new Vector2[positions.Length];
            colors = new Color[scales.Length];
            times = new float[colors.Length];

            int curChar = 0;
            int curRow = 0;
            Vector2 startPos = Coords;

            foreach (string s in WrappedStrings)
            {
                foreach (char c in s)
                {
                    chars[curChar] = Convert.ToString(c);
                    // Each letter starts 35 pixels above its target, and the spring pulls it down.
                    positions[curChar] = startPos - new Vector2(0, 35);
                    desiredPositions[curChar] = startPos;
                    scales[curChar] = Vector2.Zero;
                    colors[curChar] = Color.TransparentBlack;
                    // Staggers letters 45 ms apart: letter 10 starts at -450 and begins animating
                    // 450 ms later.
                    times[curChar] = curChar * -45;

                    // Advances the pen by this letter's own measured width, so spacing follows the
                    // font rather than a fixed step.
                    startPos.X += this.Font.MeasureString(chars[curChar]).X;

                    curChar++;
                }
                curRow++;
                startPos = Coords;
                // Each new row starts back at Coords, one line height (the height of a measured
                // space) lower per row.
                startPos.Y += curRow * this.Font.MeasureString(" ").Y;
            }

            SetUpCurves();

            springForces = new Vector2[2];
            spring = new PixelBurst_Core.Spring(0f, 1.75f);

            fadeOutState = new StateManager.State("FadeOut");
        }

        private void SetUpCurves()
        {
            fadeInCurve = new ColorCurve();
            fadeInCurve.AddColorKey(Color.TransparentBlack, 0f);
            fadeInCurve.AddColorKey(Color.Black, 350f);
            // A constant post-loop holds black and full scale once a letter's clock passes 350 ms.
            fadeInCurve.PostLoopType = CurveLoopType.Constant;

            inScript = new MotionScript();
            inScript.AddKey(0f, Vector2.Zero, 0f, Vector2.Zero);
            inScript.AddKey(350f, Vector2.Zero, 0f, Vector2.One);
            inScript.SetCurveType(CurveLoopType.Constant);
        }

        /// <summary>
        /// Restarts the entrance by resetting each letter's scale, colour and clock; positions are
        /// not reset.
        /// </summary>
        public void Show()
        {
            fadeOutState.ToggleOff();

            for (int i = 0; i < chars.Length; ++i)
            {
                scales[i] = Vector2.Zero;
                colors[i] = Color.TransparentBlack;
                times[i] = i * -45;
            }
        }

        public void Hide()
        {
            fadeOutTime = 0f;
            fadeOutState.ToggleOn();
        }

        public override void Update(GameTime gameTime)
        {
            // fadeOutState is read as a flag: off runs the entrance, on runs the fade-out.
            if (!fadeOutState)
            {
                for (int i = 0; i < chars.Length; ++i)
                {
                    float dt = (float)gameTime.ElapsedGameTime.Milliseconds;
                    times[i] += dt;

                    if (times[i] >= 0f)
                    {
                        colors[i] = fadeInCurve.GetColor(times[i]);
                        scales[i] = inScript.GetScale(times[i]);
                        spring.CalculateForce(positions[i], desiredPositions[i], ref springForces);
                        // The spring force from the current and target positions is divided by the
                        // frame's milliseconds and added to the position.
                        positions[i] += springForces[0] / dt;
                    }
                }
            }
            else
            {
                fadeOutTime += gameTime.ElapsedGameTime.Milliseconds;
                if (fadeOutTime > 2000f)
                {
                    fadeOutTime = 2000f;
                }

                for (int i = 0; i < chars.Length; ++i)
                {
                    // Lerps from the colour already reached, so the fade compounds frame to frame;
                    // when the fraction reaches 1 at 2000 ms, every letter ends fully transparent.
                    colors[i] = Color.Lerp(colors[i], Color.TransparentBlack, fadeOutTime / 2000f);
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            for (int i = 0; i < chars.Length; ++i)
            {
                // Each letter is drawn separately with its own position, colour and scale; base
                // Draw is not called.
                PBComponent.spriteBatch.DrawString(Font, chars[i], positions[i], colors[i], 0f, Vector2.One, scales[i], SpriteEffects.None, 1f);
            }
        }
    }
}
