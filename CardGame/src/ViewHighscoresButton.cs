/*
 * Main-menu "Highscores" button drawn with a black spade; outside trial mode a click opens the
 * highscore screen, otherwise it shows a highscores-disabled notice, and the base click handling
 * always runs.
 */
using Microsoft.Xna.Framework;

namespace CardGame
{
    public class ViewHighscoresButton : MainMenuButton
    {
        public ViewHighscoresButton(Vector2 coords)
            : base("Highscores", "Spade", coords, Microsoft.Xna.Framework.Graphics.Color.Black)
        {
        }

        public override void Clicked()
        {
            if (!TrialManager.IsTrialMode())
            {
                MenuManager.SwitchScreen(typeof(HighscoreScreen));
            }
            else
            {
                StatusMessageManager.Show(StatusMessageManager.Notifications.HighscoresDisabled);
            }
            base.Clicked();
        }
    }
}
