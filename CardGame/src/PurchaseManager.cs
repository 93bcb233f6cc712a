using Microsoft.Xna.Framework.GamerServices;
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using System.Diagnostics;

namespace CardGame
{
    public static class PurchaseManager
    {
        public static void PurchaseGame()
        {
            #if WINDOWS
            WindowsPurchase();
            #endif

            #if XBOX
            XboxPurchase();
#endif
        }

        [Conditional("WINDOWS")]
        static void WindowsPurchase()
        {
           
        }

        [Conditional("XBOX")]
        static void XboxPurchase()
        {
            bool success = false;

            while (!success)
            {

                bool isConnectedToLive = false;

                PlayerIndex p = InputManager.GetInputManager().RetrievePlayerIndexMapping(PlayerIndex.One);
                foreach (SignedInGamer sig in Gamer.SignedInGamers)
                {
                    if (sig.PlayerIndex == p)
                    {
                        if (sig.IsSignedInToLive)
                        {
                            isConnectedToLive = true;
                        }
                    }
                }
                if (isConnectedToLive)
                {
                    try
                    {
                        GamerProfileInfo.ShowMarketPlace();
                        success = true;
                    }
                    catch (GuideAlreadyVisibleException)
                    {
                        success = false;
                    }
                }
                else
                {
                    StatusMessageManager.Show(StatusMessageManager.Notifications.PurchaseDisabled);
                    break;
                }
            }
        }
    }
}
