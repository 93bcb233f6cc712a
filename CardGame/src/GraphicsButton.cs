/*
 * Main-menu "Graphics" button drawn with a black club; a click opens the graphics settings screen,
 * then runs the base click handling.
 */
using Microsoft.Xna.Framework;

namespace CardGame
{
    public class GraphicsButton : MainMenuButton
    {
        public GraphicsButton(Vector2 coords)
            : base("Graphics", "Club", coords, Microsoft.Xna.Framework.Graphics.Color.Black)
        {
        }
        
        public override void Clicked()
        {
            MenuManager.SwitchScreen(typeof(GraphicsSettingsScreen));
            base.Clicked();
        }
    }
}
