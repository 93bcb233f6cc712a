/*
 * The "no" choice on the save-highscore screen. Clicking it exits the game screen to the main
 * menu, hides the save screen with a null argument, and then runs the base click handling. Update
 * and Draw only forward to the base class.
 */
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class ForgetItButton : SaveHighscoreButton
    {
        GameScreen gameScreen;
        SaveHighscoreScreen saveHighscoreScreen;
        /// <summary>
        /// Both screens are stored so Clicked can act on them; the button texture is loaded from
        /// content when the button is built.
        /// </summary>
        public ForgetItButton(Vector2 coords, GameScreen gameScreen, SaveHighscoreScreen saveHighscoreScreen) 
            : base(coords, Game.Content.Load<Texture2D>("Game/SaveNoButton"))
        {
            this.gameScreen = gameScreen;
            this.saveHighscoreScreen = saveHighscoreScreen;
        }

        public override void Clicked()
        {
            gameScreen.ExitToMainMenu(true);
            saveHighscoreScreen.Hide(null);
            base.Clicked();
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
