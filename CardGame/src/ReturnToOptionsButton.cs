/*
 * A red main-menu button built with "Return" and "Heart" that switches to the options screen, then
 * runs the base click handling.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class ReturnToOptionsButton : MainMenuButton
    {
        public ReturnToOptionsButton(Vector2 coords)
            : base("Return", "Heart", coords, Color.Red)
        {
        }

        public override void Clicked()
        {
            MenuManager.SwitchScreen(typeof(OptionsScreen));

            base.Clicked();
        }
    }
}
