/*
 * A tutorial message whose text is revealed through a TextEffect. The constructor shifts the
 * bounds, builds the fade and motion curves, aligns and wraps the text, and hands it to the effect
 * at a reveal rate of 45. SpeedUp replaces that rate with 15. Show, Hide, Update and Draw forward
 * to the effect.
 */
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class TutorialText : PBComponent
    {
        public const float DEFAULT_REVEAL_RATE = 45.0f;
        public const float SPED_UP_REVEAL_RATE = 15.0f;
        /// <summary>
        /// These are static fields, but every constructor assigns them new curves and scripts.
        /// </summary>
        private static ColorCurve fadeIn, fadeOut, colorIdle;
        private static MotionScript msIn, msOut;
        TextEffect text;

        public TutorialText(Rectangle textBounds, string str, SpriteFont font)
        {
            // The bounds move right by half the width of "A" and down by half the measured height
            // of the whole string: with a 20-pixel-wide "A", X grows by 10.
            textBounds.X += (int)(font.MeasureString("A").X * .5f);
            textBounds.Y += (int)(font.MeasureString(str).Y * .5f);

            fadeIn = new ColorCurve();
            // Fade-in goes from transparent black at time 0 to opaque black at 250; fade-out does
            // the reverse over the same span.
            fadeIn.AddColorKey(Color.TransparentBlack, 0);
            fadeIn.AddColorKey(Color.Black, 250);

            fadeOut = new ColorCurve();
            fadeOut.AddColorKey(Color.Black, 0);
            fadeOut.AddColorKey(Color.TransparentBlack, 250);

            colorIdle = new ColorCurve();
            colorIdle.AddColorKey(Color.Black, 0);

            msIn = new MotionScript();
            // The entry keys run from offset (-15, 0) at scale 0.75 at time 0 to zero offset at
            // full scale at 350.
            msIn.AddKey(0, new Vector2(-15, 0), -1, new Vector2(.75f, .75f));
            msIn.AddKey(350, Vector2.Zero, 0, Vector2.One);

            msOut = new MotionScript();
            msOut.AddKey(0, Vector2.Zero, 0, Vector2.One);

            Text msgText = new Text(str, font, Vector2.Zero, Vector2.One, 0, Color.Black);
            // The text is aligned to the shifted bounds before wrapping, so wrapping uses the same
            // box.
            msgText.AlignTo(textBounds, Text.AlignmentType.None);
            msgText.WrapWithin(textBounds);

            Vector2 sc = new Vector2(1, 1);
            MotionScript msIdle = new MotionScript();
            msIdle.AddKey(0, new Vector2(-35, 0), -1, new Vector2(.75f, .75f));
            msIdle.AddKey(350, Vector2.Zero, 0, sc);
            float r = 1f;
            // The idle motion steps the offset through the corners of a square of side 2, one
            // every 500, and returns to zero at 2500, all at unit scale.
            MotionScript ms = new MotionScript();
            ms.AddKey(0, Vector2.Zero, 0, sc);
            ms.AddKey(500, new Vector2(r, -r), 0, sc);
            ms.AddKey(1000, new Vector2(-r, r), 0, sc);
            ms.AddKey(1500, new Vector2(r, r), 0, sc);
            ms.AddKey(2000, new Vector2(-r, -r), 0, sc);
            ms.AddKey(2500, Vector2.Zero, 0, sc);

            // The motion passed as the idle script is ms, and DEFAULT_REVEAL_RATE sets the reveal
            // speed that SpeedUp later replaces.
            text = new TextEffect(msgText, fadeIn, fadeOut, colorIdle, msIn, msOut, ms, TextEffect.SplitType.OneChar, 0, DEFAULT_REVEAL_RATE, 5f);
        }

        public void SpeedUp()
        {
            // SpeedUp can be called at any time; it passes 15 in place of the 45 set in the
            // constructor.
            text.SetFadeInSpeed(SPED_UP_REVEAL_RATE);
        }

        public void Show()
        {
            text.Show();
        }
        public void Hide()
        {
            text.Hide();
        }
        public override void Update(GameTime gameTime)
        {
            text.Update(gameTime);
            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            text.Draw(gameTime);
            base.Draw(gameTime);
        }
    }
}
