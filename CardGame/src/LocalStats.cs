/*
 * Holds one level's statistics. The serializable LocalStats record keeps only the largest chain
 * and payout passed to its TrySet methods, and LevelStats wraps it with starting and ending
 * harmony and an orphan count.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using PixelBurst_Core;

namespace CardGame
{
    [Serializable]
    public struct LocalStats
    {
        public int level;
        public float levelHarmony;
        public int longestChain;
        public float largestPayout;
        public DateTime levelTime;

        /// <summary>
        /// LocalStats is a struct, so these updates last only when called on a field or variable,
        /// not on a copy.
        /// </summary>
        public void TrySetLongestChain(int count)
        {
            if (count > longestChain)
            {
                longestChain = count;
            }
        }

        public void TrySetLargestPayout(float harmony)
        {
            if (harmony > largestPayout)
            {
                largestPayout = harmony;
            }
        }
    }

    public class LevelStats
    {
        //Local Stats
        public LocalStats localStats;
        public float StartingHarmony;
        public float EndingHarmony;
        public int OrphanCount;

        public LevelStats()
        {

        }
    }
}
