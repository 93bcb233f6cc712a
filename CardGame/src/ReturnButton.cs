/*
 * Builds a main-menu button labelled "Return" with a red heart; clicking it switches to the main
 * menu screen, then runs the base click handling.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using PixelBurst_Core;



namespace CardGame
{
    public class ReturnButton : MainMenuButton 
    {
        public ReturnButton(Vector2 coords)
            : base("Return", "Heart", coords, Color.Red)
        {
        }


        public override void Clicked()
        {
            MenuManager.SwitchScreen( typeof(MainMenuScreen) );

            base.Clicked();
        }
    }
}
