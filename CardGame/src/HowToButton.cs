/*
 * Red "How To Play" main-menu button that switches the menu to MainMenuInstructionsScreen and then
 * runs the base click handling.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class HowToButton : MainMenuButton
    {
        public HowToButton(Vector2 coords)
            : base("How To Play", "Heart", coords, Color.Red)
        {
        }

        public override void Clicked()
        {
            // Show the how to instructions.
            MenuManager.SwitchScreen(typeof(MainMenuInstructionsScreen));

            base.Clicked();
        }
    }
}
