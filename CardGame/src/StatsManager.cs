/*
 * Keeps the player's lifetime statistics in one static BestStats value. Read-only properties
 * expose it, the Increment methods count events, and UpdateFields merges a finished level's
 * LocalStats by keeping the larger values and the shorter level time. LoadStatsFromDisk sets
 * bestStats from the saved Stats.xml or from a fresh record, and WriteStatsToDisk saves it back.
 * Every other member works on whatever bestStats holds at the time.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using PixelBurst_Core;
using System.Xml.Serialization;

namespace CardGame
{
    public static class StatsManager
    {
        public static int GetHighestLevelBeaten
        {
            get { return bestStats.bestLocalStats.level; }
        }

        public static float GetBestLevelCash
        {
            get { return bestStats.bestLocalStats.levelHarmony; }
        }

        public static int GetLongestChain
        {
            get { return bestStats.bestLocalStats.longestChain; }
        }

        public static float GetHighestPayout
        {
            get { return bestStats.bestLocalStats.largestPayout; }
        }

        public static DateTime GetBestLevelTime
        {
            get { return bestStats.bestLocalStats.levelTime; }
        }

        public static DateTime GetTotalPlayTime
        {
            get { return bestStats.totalPlayTime; }
        }

        public static int GetTotalChainsCount
        {
            get { return bestStats.totalChainsCount; }
        }

        public static int GetDidgerySummonCount
        {
            get { return bestStats.didgerySummonCount; }
        }

        public static int GetGameOverCount
        {
            get { return bestStats.gameOverCount; }
        }

        public static float GetTotalHarmony
        {
            get { return bestStats.totalHarmony; }
        }

        /// <summary>
        /// Filled by LoadStatsFromDisk; every property and update reads or changes this one record.
        /// </summary>
        static BestStats bestStats;

        public static void IncrementNumOfChainsCreated()
        {
            bestStats.totalChainsCount++;
        }

        public static void IncrementDidgerySummonCount()
        {
            bestStats.didgerySummonCount++;
        }

        public static void IncrementGameOverCount()
        {
            bestStats.gameOverCount++;
        }

        public static void IncrementTotalPlayTime(GameTime gameTime)
        {
            // Play time is stored as a DateTime that each frame pushes forward by its elapsed
            // milliseconds, so the total is its distance from its starting value.
            bestStats.totalPlayTime = bestStats.totalPlayTime.AddMilliseconds(gameTime.ms());
        }

        public static void TrySetBestTotalHarmony(float totalHarmony)
        {
            // Only a higher total replaces the stored one.
            if (totalHarmony > bestStats.totalHarmony)
            {
                bestStats.totalHarmony = totalHarmony;
            }
        }

        public static void UpdateFields(LocalStats localStats)
        {
            #region If-Statements
            // Each field is compared on its own, so the best record can combine values from
            // different levels.
            if (localStats.largestPayout > bestStats.bestLocalStats.largestPayout)
            {
                bestStats.bestLocalStats.largestPayout = localStats.largestPayout;
            }

            if (localStats.longestChain > bestStats.bestLocalStats.longestChain)
            {
                bestStats.bestLocalStats.longestChain = localStats.longestChain;
            }

            if (localStats.level > bestStats.bestLocalStats.level)
            {
                bestStats.bestLocalStats.level = localStats.level;
            }

            if (localStats.levelHarmony > bestStats.bestLocalStats.levelHarmony)
            {
                bestStats.bestLocalStats.levelHarmony = localStats.levelHarmony;
            }

            // Level time is the one field where smaller is better, so a shorter time replaces the
            // stored one.
            if (localStats.levelTime < bestStats.bestLocalStats.levelTime)
            {
                bestStats.bestLocalStats.levelTime = localStats.levelTime;
            }

            
            #endregion
        }

        public static void WriteStatsToDisk()
        {
            StorageManager.SaveFile(null, bestStats, "Didgery_TheAncientTableOfSaves", "Stats.xml");
        }

        public static void LoadStatsFromDisk()
        {
            // A null result leads to a fresh record instead.
            object o = StorageManager.LoadFile(null, bestStats, "Didgery_TheAncientTableOfSaves", "Stats.xml");

            if (o != null)
            {
                bestStats = (BestStats)o;
            }
            else
            {
                bestStats = new BestStats();
                // Setting the best time to the largest DateTime lets any earlier level time
                // replace it in UpdateFields.
                bestStats.bestLocalStats.levelTime = DateTime.MaxValue;
            }
        }
    }
}
