/*
 * A main menu button labelled "Credits" that, when clicked, switches the menu to the credits
 * screen and then runs the base button's click handling.
 */
using PixelBurst_Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace CardGame
{
    public class CreditsButton : MainMenuButton
    {
        public CreditsButton(Vector2 coords)
            : base("Credits", "Club", coords, Color.Red)
        {
        }

        public override void Clicked()
        {
            MenuManager.SwitchScreen(typeof(CreditsScreen));
            base.Clicked();
        }
    }
}
