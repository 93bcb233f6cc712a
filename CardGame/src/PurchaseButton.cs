/*
 * Main-menu button that opens the marketplace when the gamer on the mapped first-player index is
 * signed in to Live. Otherwise it shows the PurchaseDisabled status message.
 */
using Microsoft.Xna.Framework.GamerServices;
using PixelBurst_Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace CardGame
{
    public class PurchaseButton : MainMenuButton
    {
        public PurchaseButton(Vector2 coords)
            : base("Purchase", "King_Small", coords, Color.Gold)
        { }

        public override void Clicked()
        {
            bool isUserAPaidCustomer = false;

            // Translates PlayerIndex.One through the input manager's mapping, so the gamer signed
            // in on the mapped index is the one checked.
            PlayerIndex myIndex = InputManager.GetInputManager().RetrievePlayerIndexMapping(PlayerIndex.One);
            foreach (SignedInGamer signedInGamer in SignedInGamer.SignedInGamers)
            {
                // The flag is set from Live sign-in alone; no further account check is made here.
                if (signedInGamer.PlayerIndex == myIndex && signedInGamer.IsSignedInToLive)
                {
                    isUserAPaidCustomer = true;
                }
            }

            // If the user is signed in and has a valid Live account, show the offers.
            // Otherwise show an error.
            if (isUserAPaidCustomer)
            {
                // Display the offers
                GamerProfileInfo.ShowMarketPlace();
            }
            else
            {
                StatusMessageManager.Show(StatusMessageManager.Notifications.PurchaseDisabled);
            }

            base.Clicked();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
