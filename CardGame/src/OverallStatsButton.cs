/*
 * Main-menu "Stats" button drawn with a red diamond; outside trial mode a click opens the stat
 * viewer, in trial mode it shows a stats-disabled notice, and the base click handling runs either
 * way.
 */
using Microsoft.Xna.Framework;
using PixelBurst_Core;

namespace CardGame
{
    public class OverallStatsButton : MainMenuButton
    {
        public OverallStatsButton(Vector2 coords)
            : base("Stats", "Diamond", coords, Microsoft.Xna.Framework.Graphics.Color.Red)
        {
        }

        public override void Clicked()
        {
            if (!TrialManager.IsTrialMode())
            {
                MenuManager.SwitchScreen(typeof(StatViewerScreen));
            }
            else
            {
                StatusMessageManager.Show(StatusMessageManager.Notifications.StatsDisabled);
            }
            base.Clicked();
        }
    }
}
