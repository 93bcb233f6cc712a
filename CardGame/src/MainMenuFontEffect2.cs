/*
 * Animates one menu label sprite. Show places the text at Y + 60 from its home, fades it in and
 * springs it back to home. Hide springs it toward Y - 60 while it fades out. A spring evaluated in
 * Update drives the vertical motion, and the fadeIn and fadeOut players set the alpha through
 * their update handlers. The fade-out completion handler disables and hides the component.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using PixelBurst_Core;
using SpriteSheetRuntime;
#endregion

namespace CardGame
{
    partial class MainMenuFontEffect2 : PBComponent
    {
        private readonly Vector2 START_POS;
        private readonly Vector2 DEFAULT_POS;
        private readonly Vector2 END_POS;

        private Sprite text;

        /// <summary>
        /// Static, so the sheet loads once when the type is first used, and Game.Content must be
        /// ready by then.
        /// </summary>
        private static SpriteSheet menuSymbolSheet = Game.Content.Load<SpriteSheet>("MenuSymbolSpriteSheet");

        private PBCurvePlayer fadeIn;
        private PBCurvePlayer fadeOut;

        /// <summary>
        /// All instances share this spring; each constructor replaces it with one built with the
        /// same settings.
        /// </summary>
        private static Spring spring;
        private float desiredYPos;

        public MainMenuFontEffect2(string text, Vector2 coords)
        {
            Visible = false;
            Enabled = false;

            START_POS = coords + new Vector2(0f, 60f);
            DEFAULT_POS = coords;
            END_POS = coords - new Vector2(0f, 60f);

            this.text = new Sprite();
            this.text.Texture = menuSymbolSheet.Texture;
            // The text argument is used as the key into the menu symbol sheet.
            this.text.SourceRectangle = menuSymbolSheet[text];
            this.text.CenterSourceRectOrigin();
            this.text.Coords = coords;

            spring = new Spring(0f, 2.75f);

            SetUpCurves();
        }

        public void Show()
        {
            Visible = true;
            Enabled = true;

            Coords = START_POS;
            desiredYPos = DEFAULT_POS.Y;

            text.Color = Color.TransparentWhite; 
            // The text starts at START_POS, so on show it springs from there toward DEFAULT_POS.Y.
            text.Coords = START_POS;
            // Stops any fade-out left from a previous Hide so it cannot overwrite the fade-in
            // alpha.
            fadeOut.Pause();
            fadeOut.RemoveFromWorld();
            fadeIn.Reset();
            fadeIn.Play();
            fadeIn.AddToLevel(0, 0);
        }

        public void Hide()
        {
            // Only the target changes; Update's spring moves the text from wherever it is now.
            desiredYPos = END_POS.Y;
            fadeIn.Reset();
            fadeIn.RemoveFromWorld();
            fadeOut.Reset();
            fadeOut.Play();
            fadeOut.AddToLevel(0, 0);
        }

        public override void Update(GameTime gameTime)
        {
            if (!Enabled)
            {
                return;
            }

            float delta = gameTime.ms() / 1000f;
            // Adds the spring force's X component, scaled by ms() divided by 1000, to the text's
            // Y.
            text.Coords = text.Coords + new Vector2(0f, spring.CalculateForce(text.Coords.Y, desiredYPos).X * delta);


            text.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
            {
                return;
            }
            text.Draw(gameTime);
        }

        private void fadeIn_CurveUpdated()
        {
            // Keeps the RGB and replaces only the alpha with the curve value.
            text.Color = new Color(text.Color, fadeIn.Evaluate());
        }

        private void fadeOut_CurveUpdated()
        {
            text.Color = new Color(text.Color, fadeOut.Evaluate());
        }

        private void fadeOut_ScriptCompleted()
        {
            // After the fade-out, the component neither updates nor draws until Show.
            Visible = false;
            Enabled = false;
            fadeOut.RemoveFromWorld();
        }
    }
}
