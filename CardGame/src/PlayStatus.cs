using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using PixelBurst_Core;

namespace CardGame
{
    /// <summary>
    /// Tracks whether or not the player has played the game
    /// before or not
    /// </summary>
    public struct PlayStatus
    {
        #region Fields

        private static bool isFirstTimePlaying;

        #endregion

        #region Properties

        /// <summary>
        /// Determines if the player has played before
        /// </summary>
        public static bool IsFirstTimePlaying
        {
            get { return isFirstTimePlaying; }
        }

        #endregion

        #region Load/Save

        /// <summary>
        /// Attempts to load the status file
        /// If none exists, this is treated as the first time playing
        /// </summary>
        public static void LoadStatusFromDisk()
        {
            // A missing or empty file means first play.
            string status = StorageManager.LoadFile(null, "Didgery_TheAncientTableOfSaves", "PlayStatus.txt");

            if (status == null || status == "")
            {
                isFirstTimePlaying = true;
                return;
            }

            // Text that bool.Parse rejects is ignored and the current flag value is kept.
            try
            {
                isFirstTimePlaying = bool.Parse(status);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Marks the player as having played and writes the file
        /// </summary>
        public static void WritePlayStatusAsTrue()
        {
            // Set before writing so the file saves "False".
            isFirstTimePlaying = false;
            WriteStatusToDisk();
        }

        /// <summary>
        /// Writes the PlayFile to disk
        /// </summary>
        private static void WriteStatusToDisk()
        {
            StorageManager.SaveFile(null, isFirstTimePlaying.ToString(), "Didgery_TheAncientTableOfSaves", "PlayStatus.txt");
        }

        #endregion
    }
}
