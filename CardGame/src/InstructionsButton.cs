/*
 * A pause-menu button that opens an instructions panel, built for the given pause screen, when it
 * is clicked.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using PixelBurst_Core;


namespace CardGame
{
    public class InstructionsButton : PauseButton
    {
        PauseScreen pauseScreen;
        GameScreen gameScreen;
        PauseScreenInstructions pauseScreenInstructions;

        public InstructionsButton(Vector2 coords, PauseScreen pauseScreen, GameScreen gameScreen) : base(coords, Game.Content.Load<Texture2D>("Menu/Pause Screen/InstructionsButton"))         
        {           
            this.gameScreen = gameScreen;
            this.pauseScreen = pauseScreen;

            // The panel is created once along with the button and reused on every click.
            pauseScreenInstructions = new PauseScreenInstructions(pauseScreen);
        }

        public override void Clicked()
        {
            // The panel is shown and added to level 0 before base.Clicked plays the click sound.
            pauseScreenInstructions.Show();
            pauseScreenInstructions.AddToLevel(0, 0);

            base.Clicked();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
    }
}
