/*
 * Dims the screen with a black overlay on top of the base pause effect's blur and desaturation.
 * Show fades the overlay in while base.Show starts the blur and saturation curve, and Hide fades
 * it out while base.Hide reverses them. Each fade player starts paused and only runs after it is
 * reset, played and added to the level. When the fade-out ends, the whole component leaves the
 * world.
 */
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    /// <summary>
    /// DesatAndBlur overriden to darken the background as well
    /// </summary>
    public class DesatDarkenAndBlur : DesatAndBlur
    {
        /// <summary>
        /// One black pixel stretched over the screen, so its color's alpha alone sets how dark the
        /// overlay is.
        /// </summary>
        private Sprite darkenBackground;
        private ColorCurvePlayer darkenIn;
        private ColorCurvePlayer darkenOut;

        //-------------------------------

        public DesatDarkenAndBlur(int alpha) : base()
        {
            Texture2D blackTex = new Texture2D(Game.GraphicsDevice, 1, 1);
            blackTex.SetData(new Color[] { Color.Black });
            darkenBackground = new Sprite();
            darkenBackground.Texture = blackTex;
            darkenBackground.UseRectScale = true;
            darkenBackground.RectangleCoords = new Rectangle(0, 0, World.WorldProperties.ScreenWidth, World.WorldProperties.ScreenHeight);
            // Starts fully transparent, so nothing is darkened before Show.
            darkenBackground.Color = Color.TransparentBlack;

            ColorCurve curve = new ColorCurve();
            curve.AddColorKey(Color.TransparentBlack, 0);
            // The alpha is cast to byte, so 0 to 255 runs from clear to opaque; 128 gives a
            // half-dark screen.
            curve.AddColorKey(new Color(Color.Black, (byte)alpha), 500);
            darkenIn = new ColorCurvePlayer(curve);
            darkenIn.EvaluateAction = UpdateDarkenIn;
            darkenIn.ScriptCompletedEvent += () => { darkenIn.RemoveFromWorld(); };
            // Paused so neither fade runs until Show or Hide plays it.
            darkenIn.Pause();

            curve = new ColorCurve();
            curve.AddColorKey(new Color(Color.Black, (byte)alpha), 0);
            curve.AddColorKey(Color.TransparentBlack, 500);
            darkenOut = new ColorCurvePlayer(curve);
            darkenOut.EvaluateAction = UpdateDarkenOut;
            darkenOut.ScriptCompletedEvent += DarkenOutCompleted;
            darkenOut.Pause();
        }

        //-------------------------------

        public override void Show()
        {
            // Stops any running fade-out first, so it cannot brighten the overlay or fire
            // DarkenOutCompleted and remove this component during Show.
            darkenOut.Reset();
            darkenOut.Pause();
            darkenOut.RemoveFromWorld();
            darkenIn.Reset();
            darkenIn.Play();
            darkenIn.AddToLevel(0, 0);
            // Adds this component so its Draw renders the overlay.
            this.AddToLevel(0, 0);
            base.Show();
        }// end of show

        //------------------------------

        public override void Hide()
        {
            darkenIn.Reset();
            darkenIn.Pause();
            darkenIn.RemoveFromWorld();

            darkenOut.Reset();
            darkenOut.Play();
            darkenOut.AddToLevel(0,0);

            base.Hide();
        }

        //-------------------------------

        public override void Draw(GameTime gameTime)
        {
            Set3D();
            spriteBatch.Begin();
            darkenBackground.Draw(gameTime);
            spriteBatch.End();
            Unset3D();
            base.Draw(gameTime);
        }

        //------------------------------

        private void UpdateDarkenIn()
        {
            darkenBackground.Color = darkenIn.GetColor();
        }// end

        //---------------------------------

        private void UpdateDarkenOut()
        {
            darkenBackground.Color = darkenOut.GetColor();
        }// end

        //---------------------------------

        private void DarkenOutCompleted()
        {
            darkenOut.RemoveFromWorld();
            // Leaves the world only after the fade-out, so the overlay keeps drawing until it is
            // transparent.
            this.RemoveFromWorld();
        }
    }// end
}
