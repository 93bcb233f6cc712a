/*
 * Serializable record of overall bests and running totals: best local stats, play time, harmony,
 * chains, summons and game overs.
 */
using System;

namespace CardGame
{
    [Serializable]
    public struct BestStats
    {
        public LocalStats bestLocalStats;
        public DateTime totalPlayTime;
        public float totalHarmony;
        public int totalChainsCount;
        public int didgerySummonCount;
        public int gameOverCount;
    }
}
