/*
 * Shows the help that matches a rejected card move. Two help screens explain the suite and face
 * chaining rules, and the Misc state falls back to a generic invalid-move status message. HideAll
 * dismisses both screens and that message together.
 */
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    public class ErrorCardHelp
    {
        private static ErrorCardHelpScreen invalideSuiteDisplay;
        private static ErrorCardHelpScreen invalideFaceDisplay;

        /// <summary>
        /// Runs once, before the class is first used, so both screens are built once and shared by
        /// every call.
        /// </summary>
        static ErrorCardHelp()
        {
            invalideSuiteDisplay = new ErrorCardHelpScreen("You may only chain to"
                + " different suites if the face value of the last card in the chain"
                + " and the newly selected card are identical. (You may chain from a"
                + " Queen of Hearts to a Queen of Spades, but you may not chain from"
                + " a Queen of Hearts to a Jack of Spades, as the face values are"
                + " dissimilar.)");

            invalideFaceDisplay = new ErrorCardHelpScreen("The face value of the"
                + " newest card in the chain must be less than or equal to"
                + " the previous card in the chain. Keep in mind that the Ace is least"
                + " among the cards. Note that the newest card doesn't have to be in"
                + " perfect descending order from the last card, just lesser than the"
                + " prior card in the chain.");
        }

        public static void DisplayErrorHelp(ErrorStatusMoveManager.ErrorStatusState errorStatusState)
        {
            // States other than InvalidSuite, InvalidFace and Misc show nothing.
            switch(errorStatusState)
            {   
                case ErrorStatusMoveManager.ErrorStatusState.InvalidSuite:
                     invalideSuiteDisplay.Show();
                     break;
                 case ErrorStatusMoveManager.ErrorStatusState.InvalidFace:
                     invalideFaceDisplay.Show();
                     break;
                case ErrorStatusMoveManager.ErrorStatusState.Misc:
                    StatusMessageManager.Show(StatusMessageManager.Notifications.InvalidMove, false);
                    break;
            }
        }

        public static void HideAll()
        {
            invalideSuiteDisplay.Hide();
            invalideFaceDisplay.Hide();

            // Only the invalid-move notification is force-hidden; any other active status message
            // stays on screen.
            if(StatusMessageManager.ActiveScreen == StatusMessageManager.Notifications.InvalidMove)
            {
                StatusMessageManager.ForceHide();
            }
        }
    }
}
