/*
 * Pause-menu button that, when clicked, hides the pause screen, toggles the game screen's pause
 * state, and calls ExitToMainMenu with false, in that order, before the base click handling runs.
 */
using Microsoft.Xna.Framework;
using PixelBurst_Core;

namespace CardGame
{
    public class ExitGameButton : PauseButton
    {
        PauseScreen pauseScreen;
        GameScreen gameScreen;

        public ExitGameButton(Vector2 coords, PauseScreen pauseScreen, GameScreen gameScreen)
            : base(coords, Game.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Menu/Pause Screen/ExitCard"))
        {
            this.gameScreen = gameScreen;
            this.pauseScreen = pauseScreen;
        }

        public override void Clicked()
        {
            pauseScreen.Hide();
            gameScreen.TogglePause();
            gameScreen.ExitToMainMenu(false);
            base.Clicked();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
    }
}
