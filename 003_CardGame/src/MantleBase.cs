using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    /// <summary>
    /// Tutorial panel whose sprite colour follows a fade-in curve on Show and a fade-out curve on
    /// Hide.
    /// </summary>
    public class MantleBase : Tut_Component
    {
        ColorCurvePlayer depectionFadeIn;
        ColorCurvePlayer depectionFadeOut;

        protected Sprite mantle;

        public override void Show()
        {
            depectionFadeIn.Reset();
            depectionFadeIn.Play();
            // The curve is added to the world only for the duration of the fade.
            depectionFadeIn.AddToLevel(0, 0);

            base.Show();
        }
        public override void Hide()
        {
            depectionFadeOut.Reset();
            depectionFadeOut.Play();
            depectionFadeOut.AddToLevel(0, 0);

            base.Hide();
        }

        public override void Draw(GameTime gameTime)
        {
            mantle.Draw(gameTime);
        }

        void depectionFadeIn_PlayingEvent()
        {
            mantle.Color = depectionFadeIn.GetColor();
        }
        void depFadeOut_PlayingEvent()
        {
            mantle.Color = depectionFadeOut.GetColor();
        }
        void DepectionFadeOut_CurveCompletedEvent()
        {
            // The fade-out curve leaves the world before HideCompleted runs.
            depectionFadeOut.RemoveFromWorld();
            HideCompleted();
        }
    }
}
