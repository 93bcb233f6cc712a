using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    /// <summary>
    /// Options entry, added only while storage is not ready, that asks for a storage device again.
    /// </summary>
    public class ChangeStoreDeviceButton : MainMenuButton
    {
        public ChangeStoreDeviceButton(Vector2 coords)
            : base("Change Storage", "Spade", coords, Color.Red)
        {
        }

        /// <summary>
        /// Nothing is left to do when the selection returns: StartScreen's DeviceChangedEvent
        /// handler reloads the saves, and OptionsScreen drops this button once storage is ready.
        /// </summary>
        public override void Clicked()
        {
            StorageManager.CreateStorage(null, StorageManager.DeviceDisconnectedResolution.AUTO_PICK_DEVICE_0, delegate { });
            base.Clicked();
        }
    }
}
