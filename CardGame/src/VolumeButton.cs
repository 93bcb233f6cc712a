/*
 * Main-menu button labelled "Volume", given "Diamond" and red. Clicking it switches the menu to
 * VolumeScreen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using PixelBurst_Core;

namespace CardGame
{
    public class VolumeButton : MainMenuButton
    {
        public VolumeButton(Vector2 coords)
            : base("Volume", "Diamond", coords, Color.Red)
        {
            
        }

        public override void Clicked()
        {
            // The screen switch happens before the base click handling runs.
            MenuManager.SwitchScreen(typeof(VolumeScreen));
            base.Clicked();
        }
    }
}
