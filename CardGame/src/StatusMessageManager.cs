/*
 * Keeps one static notification banner per Notifications value and lets the rest of the game show
 * them by enum. Show hides whatever banner is up before bringing in a new one and records the new
 * one in ActiveScreen. The callback handed to the banner sets ActiveScreen back to None, and
 * ForceHide hides the banner that ActiveScreen names.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    public class StatusMessageManager : PBComponent
    {
        /// <summary>
        /// The int values index the messages in the static constructor, so the enum and the string
        /// list must stay in the same order; None is 7, so it also gets a message, the last one.
        /// </summary>
        public enum Notifications : int
        {
            HighscoresDisabled,
            AwardsDisabled,
            StatsDisabled,
            PurchaseDisabled,
            InvalidMove,
            CurseWeakened,
            ForbiddenParchmentDiscovered,
            None
        }

        private static readonly float DEFAULT_TIME = 2250;
        private static Dictionary<int, DisabledNotification> notifications;

        public static Notifications ActiveScreen { get; private set; }

        static StatusMessageManager()
        {
            ActiveScreen = Notifications.None;

            string[] notificationsList = {
                "Highscores disabled in Trial Mode",
                "Awards disabled in Trial Mode",
                "Stats disabled in Trial Mode",
                "Must have a Live Enabled Profile",
                "Invalid Move!",
                "The curse has been weakened!",
                "A Forbidden Text has Appeared!",
                "Info added to Instructions Screen"
            };

            notifications = new Dictionary<int, DisabledNotification>();

            // Keys run from 0 to 7, one per string, covering every enum value.
            for (int i = 0; i < notificationsList.Length; i++)
            {
                notifications.Add(i, new DisabledNotification(notificationsList[i]));
            }
        }

        public static void Show(Notifications screen)
        {
            Show(screen, true, DEFAULT_TIME);
        }

        public static void Show(Notifications screen, bool enableSound)
        {
            Show(screen, enableSound, DEFAULT_TIME);
        }

        public static void Show(Notifications screen, bool enableSound, float hideTime)
        {
            // A banner already in the world is not restarted, but ActiveScreen is still set to it.
            if (!notifications[(int)screen].IsInWorld)
            {
                HideAll();
                notifications[(int)screen].Show(enableSound, new System.Action(NotificationHideMethod), hideTime);
            }

            ActiveScreen = screen;
        }

        private static void NotificationHideMethod()
        {
            ActiveScreen = Notifications.None;
        }

        public static void HideAll()
        {
            ActiveScreen = Notifications.None;
            foreach (KeyValuePair<int, DisabledNotification> notification in notifications)
            {
                if (notification.Value.IsInWorld)
                {
                    notification.Value.Hide();
                }
            }
        }

        /// <summary>
        /// Does nothing while ActiveScreen is None, and leaves ActiveScreen itself unchanged.
        /// </summary>
        public static void ForceHide()
        {
            if (ActiveScreen == Notifications.None)
                return;
            notifications[(int)ActiveScreen].Hide();
        }
    }
}
