/*
 * A pause-menu button with its own card texture. Clicking it unpauses the game screen, hides the
 * pause screen and then runs the base click behavior.
 */
using PixelBurst_Core;
using Microsoft.Xna.Framework;

namespace CardGame
{
    public class ResumeButton : PauseButton
    {
        private PauseScreen pauseScreen;
        private GameScreen gameScreen;
        public ResumeButton(Vector2 coords, PauseScreen pauseScreen, GameScreen gameScreen)
            : base(coords, PBComponent.Game.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(@"Menu/Pause Screen/ContinueCard"))
        {
            this.gameScreen = gameScreen;
            this.pauseScreen = pauseScreen;
        }

        public override void Clicked()
        {
            // TogglePause flips the state, so this resumes only when the game is paused at the
            // time of the click.
            gameScreen.TogglePause();
            pauseScreen.Hide();
            base.Clicked();
        }

        public override void Update(GameTime gameTime)
        {

            base.Update(gameTime);
        }
    }
}
