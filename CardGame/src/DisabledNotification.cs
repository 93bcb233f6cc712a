/*
 * Shows a centered notification image with a text label, fades both in, keeps them up for a set
 * time, then fades them out and takes the sprite out of the world. Show plays an optional sound,
 * stores a callback, restarts the fade-in curve and arms a paused timer. When the timer fires,
 * Hide starts the fade-out and calls the callback at once. The sprite is removed only when the
 * fade-out curve completes. Each frame, Update copies whichever curve is running into the sprite's
 * color and the label's alpha.
 */
using System;
using Microsoft.Xna.Framework;
using PixelBurst_Core;
using SpriteSheetRuntime;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class DisabledNotification : Sprite
    {
        /// <summary>
        /// The label's RGB stays black and only its alpha follows the sprite.
        /// </summary>
        private Text textDisplay;

        /// <summary>
        /// Show and Hide each pause the other curve, so at most one of these normally drives the
        /// colors.
        /// </summary>
        private ColorCurvePlayer colorCurveIn;
        private ColorCurvePlayer colorCurveOut;

        /// <summary>
        /// Created paused and only resumed by Show. Its 2250 limit is replaced by the showTime
        /// passed to Show.
        /// </summary>
        private Timer hideTimer;
        /// <summary>
        /// Set by Show and possibly null. Hide calls it when the fade-out starts, not when it ends.
        /// </summary>
        private Action hideMethod;

        public DisabledNotification(string text)
        {
            this.DrawOrder = 3000;
            this.IsLayerIndependent = true;

            SpriteSheet sprSheet = Game.Content.Load<SpriteSheet>("MenuSymbolSpriteSheet");
            this.Texture = sprSheet.Texture;

            this.SourceRectangle = sprSheet["DisabledNotification"];

            // Half the source size, using integer division, so Coords at half the desired
            // resolution puts the image's center at the screen center.
            this.Origin = new Vector2(this.SourceRectangle.Value.Width / 2, this.SourceRectangle.Value.Height / 2);
            this.Scale = new Vector2(1.0f);

            this.Coords = WorldProperties.DesiredResolution*0.5f;

            SpriteFont font = GameFonts.GetFont("PericlesLight_Regular");
            // It starts TransparentBlack so the label is invisible until a fade-in runs.
            textDisplay = new Text(text, font, WorldProperties.DesiredResolution * 0.5f, Vector2.One, 0, Color.TransparentBlack);

            // Centering the origin on the measured string puts the label's middle on the same
            // point as the image's middle.
            textDisplay.Origin = font.MeasureString(text) / 2;

            hideTimer = new Timer(2250, Hide, 1);
            hideTimer.Pause();

            //Set up our colors
            SetUpCurves();
        }

        private void SetUpCurves()
        {
            ColorCurve curve = new ColorCurve();
            curve.AddColorKey(Color.TransparentWhite, 0.0f);
            curve.AddColorKey(Color.White, 150);

            this.colorCurveIn = new ColorCurvePlayer(curve);
            colorCurveIn.Pause();
            // On completion the colors are snapped to fully opaque, whatever the last sampled
            // curve value was.
            colorCurveIn.ScriptCompletedEvent += delegate() 
            { 
                Color = Color.White;
                textDisplay.Color = Color.Black;
            };

            curve = new ColorCurve();
            curve.AddColorKey(Color.White, 0.0f);
            curve.AddColorKey(Color.TransparentWhite, 150f);

            this.colorCurveOut = new ColorCurvePlayer(curve);
            colorCurveOut.Pause();
            // Only the end of the fade-out removes the sprite; Hide itself leaves it in the world.
            colorCurveOut.ScriptCompletedEvent += HideScreen;
        }

        public void Show(bool enableSound, Action hideMethod, float showTime)
        {
            if(enableSound)
                SoundManager.GetSoundManager().PlaySound("WarningMessage");

            this.hideMethod = hideMethod;

            // Stopping the fade-out here means a Show during a fade-out cancels the pending
            // removal.
            colorCurveOut.Reset();
            colorCurveOut.Pause();

            colorCurveIn.Reset();
            colorCurveIn.Play();

            this.textDisplay.Color = Color.TransparentBlack;
            this.Color = Color.TransparentWhite;

            // showTime overrides the limit on every call.
            hideTimer.TimeLimit = showTime;
            this.hideTimer.Reset();
            this.hideTimer.Resume();

            this.AddToLevel(0, 0);
        }

        public void Hide()
        {
            // Reset and pause the fade-in so Update applies only the fade-out curve from now on.
            this.colorCurveIn.Pause();
            this.colorCurveIn.Reset();

            this.colorCurveOut.Reset();
            this.colorCurveOut.Play();

            // Pausing the timer keeps a direct Hide call from triggering a second Hide when the
            // timer would have fired.
            hideTimer.Reset();
            hideTimer.Pause();

            if (hideMethod != null)
                hideMethod();
        }

        private void HideScreen()
        {
            this.RemoveFromWorld();
        }

        public override void Update(GameTime gameTime)
        {
            this.colorCurveIn.Update(gameTime);
            this.colorCurveOut.Update(gameTime);

            if (!this.colorCurveIn.IsPaused)
            {
                this.Color = colorCurveIn.GetColor();
                // new Color(color, alpha) keeps the label's RGB and takes the sprite's alpha.
                this.textDisplay.Color = new Color(this.textDisplay.Color, this.Color.A);
            }

            if (!this.colorCurveOut.IsPaused)
            {
                this.Color = colorCurveOut.GetColor();
                this.textDisplay.Color = new Color(this.textDisplay.Color, this.Color.A);
            }

            // The label is updated and drawn here by its owner. The sprite draws first so the
            // label sits on top.
            textDisplay.Update(gameTime);
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            textDisplay.Draw(gameTime);
        }
    }
}
