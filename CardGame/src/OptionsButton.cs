using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    /// <summary>
    /// Main menu button that opens the options screen.
    /// </summary>
    public class OptionsButton : MainMenuButton
    {
        public OptionsButton(Vector2 coords)
            : base("Options", "Spade", coords, Color.Red)
        {
        }

        public override void Clicked()
        {
            MenuManager.SwitchScreen(typeof(OptionsScreen));
            base.Clicked();
        }
    }
}
