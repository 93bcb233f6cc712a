/*
 * Wraps a letter-by-letter text effect for tutorial messages. The text is laid out within the
 * given bounds, fades and scales in per letter, then wobbles. IsEffectFinished reports when the
 * estimated reveal time has passed. Instances stay hidden and disabled until Show.
 */
using System;
using Microsoft.Xna.Framework;
using PixelBurst_Core;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class TutorialText2 : PBComponent
    {

        /// <summary>
        /// Serves as the effect's reveal rate and as the per-character milliseconds in
        /// textDuration.
        /// </summary>
        public const float DEFAULT_REVEAL_RATE = 20;

        /// <summary>
        /// These are static, so each constructor replaces them for the whole class. Each TextEffect
        /// is given whatever they hold when its instance is built.
        /// </summary>
        private static ColorCurve fadeIn;
        private static ColorCurve fadeOut;
        private static ColorCurve colorIdle;

        private static MotionScript msIn;
        private static MotionScript msOut;

        private float textDuration, currentTime;
        private TextEffect text;

        public TutorialText2(Rectangle textBounds, String str, SpriteFont font)
        {
            this.Visible = false;
            this.Enabled = false;

            // 20 ms per character plus the 850 ms fade-in. A 40-character string gives 40 × 20 +
            // 850 = 1650 ms.
            textDuration = str.Length * DEFAULT_REVEAL_RATE + 850;

            //offset it by the character size
            textBounds.X += (int)(font.MeasureString("A").X / 2);
            textBounds.Y += (int)(font.MeasureString(str).Y / 2);



            fadeIn = new ColorCurve();
            fadeIn.AddColorKey(Color.TransparentBlack, 0);
            fadeIn.AddColorKey(Color.Black, 850);
            fadeOut = new ColorCurve();
            fadeOut.AddColorKey(Color.Black, 0);
            fadeOut.AddColorKey(Color.TransparentBlack, 850);

            colorIdle = new ColorCurve();
            colorIdle.AddColorKey(Color.Black, 0);

            msIn = new MotionScript();
            msIn.AddKey(0, Vector2.Zero, 0.0f, new Vector2(0.85f));
            msIn.AddKey(850, Vector2.Zero, 0.0f, Vector2.One);
            msOut = new MotionScript();
            msOut.AddKey(0, Vector2.Zero, 0.0f, Vector2.One);




            Text t = new Text(str, font, Vector2.Zero, Vector2.One, 0.0f, Color.Black);
            t.AlignTo(textBounds, Text.AlignmentType.BeginningAndEnd);
            t.WrapWithin(textBounds);

            Vector2 effectScale = Vector2.One;
            float wobbleAmount = 1.0f;

            MotionScript msIdle = new MotionScript();
            msIdle.AddKey(0, Vector2.Zero, 0.0f, effectScale);
            // A ±1 pixel diagonal wobble keyed every 500 ms, returning to zero at 2500.
            msIdle.AddKey(500, new Vector2(wobbleAmount, -wobbleAmount), 0.0f, effectScale);
            msIdle.AddKey(1000, new Vector2(-wobbleAmount, wobbleAmount), 0.0f, effectScale);
            msIdle.AddKey(1500, new Vector2(wobbleAmount, wobbleAmount), 0.0f, effectScale);
            msIdle.AddKey(2000, new Vector2(-wobbleAmount, -wobbleAmount), 0.0f, effectScale);
            msIdle.AddKey(2500, Vector2.Zero, 0.0f, effectScale); //reset just in case

            text = new TextEffect(t, fadeIn, fadeOut, colorIdle, msIn, msOut, msIdle, TextEffect.SplitType.Letters, 0.0f, DEFAULT_REVEAL_RATE, 0.0f);

        }


        public bool IsEffectFinished()
        {
            return currentTime >= textDuration;
        }

        public void Show()
        {
            this.Visible = true;
            this.Enabled = true;

            text.Show();
        }

        /// <summary>
        /// Visible and Enabled stay set, so the fade-out keeps updating and drawing.
        /// </summary>
        public void Hide()
        {

            text.Hide();
        }

        public override void Update(GameTime gameTime)
        {
            if (!Enabled)
                return;

            text.Update(gameTime);

        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
                return;

            // Time advances here in Draw, and only while Visible, so IsEffectFinished counts drawn
            // frames rather than updates.
            currentTime += gameTime.ms();
            text.Draw(gameTime);

        }
    }
}
