/*
 * Gold "Other Games" menu button that switches the menu to QuadTrixAdScreen when clicked, then
 * runs the base click handling.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class OtherGamesButton : MainMenuButton
    {
        public OtherGamesButton(Vector2 coords)
            : base("Other Games", "Queen_Small", coords, Color.Gold)
        {
        }

        public override void Clicked()
        {
            MenuManager.SwitchScreen(typeof(QuadTrixAdScreen));
            base.Clicked();
        }
    }
}
