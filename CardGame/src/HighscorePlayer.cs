using System;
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
    /// Represents a structure used for the highscore screen
    /// </summary>
    [Serializable]
    public class HighscorePlayer : IComparable<HighscorePlayer>
    {
        #region Fields

        /// <summary>
        /// The name of the player to show on the high score screen
        /// </summary>
        public string name;
        /// <summary>
        /// The score the player has completed while in battle
        /// </summary>
        public float score;

        #endregion

        #region IComparable Methods

        /// <summary>
        /// Sorts highest score first; equal scores compare as 0, so their order after sorting is
        /// not fixed. A null other throws.
        /// </summary>
        public int CompareTo(HighscorePlayer other)
        {
            if (score > other.score)
                return -1;
            else if(score < other.score)
                return 1;

            return 0;
        }

        #endregion
    }
}
