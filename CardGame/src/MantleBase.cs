/*
 * Shows one centred tutorial sprite that fades in on Show and out on Hide, using two colour curves
 * that each run over 350 units. Each curve player's evaluate callback writes its current colour
 * into the sprite. Show and Hide reset a player, start it and add it to the level. The fade-in
 * player removes itself when done. The fade-out player removes itself and then calls
 * HideCompleted, so the tutorial learns a hide has finished only after the fade.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    public class MantleBase : Tut_Component
    {
        ColorCurvePlayer depectionFadeIn;
        ColorCurvePlayer depectionFadeOut;

        protected Sprite mantle;

        public MantleBase(TutorialManager2 tutManager, int mantleIndex, Vector2 offset)
            : base(tutManager)
        {
            mantle = new Sprite();
            mantle.LoadTexture("Menu//Tutorial//Mantle" + mantleIndex);
            mantle.CenterOrigin();
            // The anchor is 50% of the screen width and 35% of its height, shifted by the
            // subclass's offset.
            mantle.Coords = World.WorldProperties.GetPixelCoord(0.5f, 0.35f) + offset;
            // Starts fully transparent, so nothing is visible until Show runs the fade-in.
            mantle.Color = Color.TransparentWhite;

            ColorCurve cc = new ColorCurve();
            cc.AddColorKey(Color.TransparentWhite, 0);
            cc.AddColorKey(Color.White, 350);
            depectionFadeIn = new ColorCurvePlayer(cc);
            depectionFadeIn.EvaluateAction = depectionFadeIn_PlayingEvent;
            depectionFadeIn.ScriptCompletedEvent += () => { depectionFadeIn.RemoveFromWorld(); };
            // Both players start paused, so neither changes the colour before Show or Hide.
            depectionFadeIn.Pause();

            cc = new ColorCurve();
            cc.AddColorKey(Color.White, 0);
            cc.AddColorKey(Color.TransparentWhite, 350);
            depectionFadeOut = new ColorCurvePlayer(cc);
            depectionFadeOut.EvaluateAction = depFadeOut_PlayingEvent;
            depectionFadeOut.ScriptCompletedEvent += DepectionFadeOut_CurveCompletedEvent;
            depectionFadeOut.Pause();
        }

        public override void Show()
        {
            // Resetting before Play makes a repeated Show restart from transparent.
            depectionFadeIn.Reset();
            depectionFadeIn.Play();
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

        /// <summary>
        /// Draws only the mantle sprite; subclasses draw their extras after calling this.
        /// </summary>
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
            depectionFadeOut.RemoveFromWorld();
            HideCompleted();
        }
    }
}
