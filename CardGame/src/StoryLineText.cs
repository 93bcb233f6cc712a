/*
 * Shows a block of story text inside a scrollable area, revealing it one character at a time as
 * each character fades and scales in. Show restarts the effect and arms a one-shot timer that
 * enables left-thumbstick scrolling after a delay. Update then applies drag and stick force to a
 * vertical velocity, and springs the text back when it is scrolled past either end. CharMethod
 * fades out characters near the top of the view. Draw accumulates the elapsed time that
 * IsEffectFinished compares with the expected reveal duration.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    internal class StoryLineText : PBComponent
    {
        private static readonly float SCROLL_RATE = 125;
        private static readonly float DEFAULT_REVEAL_RATE = 25;
        private static ColorCurve fadeIn, fadeOut, colorIdle;
        private static MotionScript msIn, msOut;
        private float totalTextHeight;
        private float textDuration;
        private float currentTime;
        private float yVelocity;
        private TextEffect text;
        private bool inputEnabled;
        private Timer inputEnabledTimer;
        private InputManager input = InputManager.GetInputManager();

        public StoryLineText(Rectangle textBounds, string str, SpriteFont font)
        {
            Visible = false;
            Enabled = false;
            // Expected reveal time in ms: each character adds DEFAULT_REVEAL_RATE, and the last
            // character's 850 ms fade-in ends the effect; 100 characters give 100 * 25 + 850 =
            // 3350.
            textDuration = (str.Length * (DEFAULT_REVEAL_RATE)) + 850;

            textBounds.X += (int)(font.MeasureString("A").X/2);
            textBounds.Y += (int)(font.MeasureString(str).Y / 2);
            // The curves and motion scripts are static, so every instance shares them and each
            // constructor replaces them.
            fadeIn = new ColorCurve();
            fadeIn.AddColorKey(Color.TransparentBlack, 0);
            fadeIn.AddColorKey(Color.Black, 850);

            fadeOut = new ColorCurve();
            fadeOut.AddColorKey(Color.Black, 0);
            fadeOut.AddColorKey(Color.TransparentBlack, 850);

            colorIdle = new ColorCurve();
            colorIdle.AddColorKey(Color.Black, 0);

            msIn = new MotionScript();
            msIn.AddKey(0, Vector2.Zero, 0, new Vector2(0.85f));
            msIn.AddKey(850, Vector2.Zero, 0, Vector2.One);

            msOut = new MotionScript();
            msOut.AddKey(0, Vector2.Zero, 0, Vector2.One);

            Text t = new Text(str, font, Vector2.Zero, Vector2.One, 0, Color.Black);
            t.AlignTo(textBounds, Text.AlignmentType.TopLeft);
            t.WrapWithin(textBounds);

            Vector2 idleScale = new Vector2(1);
            MotionScript idleMS = new MotionScript();
            idleMS.AddKey(0, Vector2.Zero, 0, idleScale);

            text = new TextEffect(t, fadeIn, fadeOut, colorIdle, msIn, msOut, 
                idleMS, TextEffect.SplitType.ByCharacter, 0, DEFAULT_REVEAL_RATE, 0);
            text.CharMethod = CharMethod;
            // Deepest scroll position: the wrapped line count times the line height, less half the
            // bounds height. For example, 20 lines of 30 in bounds 400 high give 600 - 200 = 400,
            // so Y can reach -400.
            totalTextHeight = t.WrappedStrings.Count * (font.MeasureChar(' ').Y) - (textBounds.Height / 2f);
            // When the timer fires it enables input and takes itself out of the world again, so
            // each Show gets one delay.
            inputEnabledTimer = new Timer(1500, () => { 
                inputEnabled = true; 
                inputEnabledTimer.RemoveFromWorld(); 
            }, 1);
            //begin paused
            inputEnabledTimer.RemoveFromWorld();
        }

        //only show characters within view of the scrollable area
        private void CharMethod(ref Color color, ref Vector2 pos)
        {
            if(pos.Y < 200)
            {
                // Characters above Y 200 fade with height: progress = (Y - 100) / 75. A character
                // with Y below 100 is hidden, one above 175 is unchanged, and one at Y 137.5 keeps
                // half its alpha.
                float progress = pos.Y - 100;
                progress /= 75;
                if(progress < 0)
                {
                    color = Color.TransparentBlack;
                    return;
                }
                else if(progress > 1)
                {
                    return;
                }
                float alpha = MathHelper.Lerp(0, color.A, progress);
                color = new Color(color, (byte)alpha);
            }
        }

        public bool IsEffectFinished()
        {
            return currentTime >= textDuration;
        }

        public void Show()
        {
            // Input stays off until the timer fires, and the text returns to its starting offset
            // with no velocity.
            inputEnabled = false;
            inputEnabledTimer.Reset();
            inputEnabledTimer.Resume();
            inputEnabledTimer.AddToLevel();
            Visible = true;
            Enabled = true;
            text.Coords = Vector2.Zero;
            yVelocity = 0;
            text.Show();
        }

        public void Hide()
        {
            inputEnabled = false;
            // Visible and Enabled stay true, so Update and Draw keep driving the text effect after
            // Hide.
            text.Hide();
        }

        public override void Update(GameTime gameTime)
        {
            if (!Enabled)
            {
                return;
            }

            if (inputEnabled)
            {
                float delta = gameTime.ms() / 1000f;

                float drag = 0.9f;
                // Drag scales the velocity by 1 - 0.9 * delta each frame, about 0.985 at 60 frames
                // per second.
                yVelocity *= (1f - (drag * delta));

                float duration = 2500;
                float force = 0;
                // Force grows linearly with hold duration up to a magnitude of 1 at 2500. Down is
                // negative, and the stronger direction wins, with ties going to up.
                float forceDown = -MathHelper.Clamp(input.ButtonHeldDuration(Buttons.LeftThumbstickDown) / duration, 0, 1);
                float forceUp = MathHelper.Clamp(input.ButtonHeldDuration(Buttons.LeftThumbstickUp) / duration, 0, 1);
                if (Math.Abs(forceDown) > forceUp)
                {
                    force = forceDown;
                }
                else
                {
                    force = forceUp;
                }

                yVelocity += SCROLL_RATE * force;
                if(yVelocity > SCROLL_RATE)
                {
                    yVelocity = SCROLL_RATE;
                }
                if(yVelocity < -SCROLL_RATE)
                {
                    yVelocity = -SCROLL_RATE;
                }

                text.Coords += new Vector2(0, yVelocity) * delta;

                // Past either end, the text is pulled back by three times the overshoot per
                // second; an overshoot of 20 with delta 0.016 moves it back 0.96.
                if (text.Coords.Y < (-totalTextHeight))
                {
                    float dist = totalTextHeight + text.Coords.Y;
                    float amount = (dist * delta) * 3;
                    text.Coords += new Vector2(0, -amount);
                }

                if(text.Coords.Y > 0)
                {
                    float dist = text.Coords.Y;
                    float amount = (dist * delta) * 3;
                    text.Coords += new Vector2(0, -amount);
                }
            }

            text.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
            {
                return;
            }
            // Time accrues only while the text is visible, and it is counted in Draw rather than
            // Update.
            currentTime += gameTime.ms();
            text.Draw(gameTime);
        }
    }
}
