/*
 * Serializable top-ten highscore list, saved to Highscores.xml through StorageManager.
 * AddHighScore admits a qualifying entry, re-sorts, trims the list to ten and marks a save as
 * pending. SaveHighscores writes the whole board and clears that mark.
 */
using System.Collections.Generic;
using PixelBurst_Core;
using System.Diagnostics;
using System;

namespace CardGame
{
    [Serializable]
    public class HighscoreBoard
    {
        const string SaveLocation = "Highscores.xml";

        public List<HighscorePlayer> highScorePlayers = new List<HighscorePlayer>(10);
        bool savePending = false;

        public bool IsSavePending
        {
            get { return savePending; }
        }

        public void LoadHighscores()
        {
            Trace.WriteLine("Loading highscores");
            
            highScorePlayers.Clear();
            HighscoreBoard data = new HighscoreBoard();
            // A fresh board is passed as the template for the load; if the result is null, the
            // list stays cleared.
            object loadedData = StorageManager.LoadFile(null, data, "Didgery_TheAncientTableOfSaves", SaveLocation);
            if (loadedData != null)
            {
                data = (HighscoreBoard)loadedData;
                if (data != null)
                {
                    highScorePlayers = data.highScorePlayers;
                }
            }
        }

        public void SaveHighscores()
        {
            savePending = false;
            StorageManager.SaveFile(null, this, "Didgery_TheAncientTableOfSaves", SaveLocation);
        }

        public bool IsHighScore(HighscorePlayer highscore)
        {
            if (highscore.score <= 0) return false;

            if (highScorePlayers.Count == 0) return true;

            // Compares against the last entry, the one ranked last by HighscorePlayer's own
            // ordering after the sort in AddHighScore. A tie with it also qualifies.
            if (highscore.score >= highScorePlayers[highScorePlayers.Count - 1].score) return true;

            // A score below the last one still qualifies while fewer than ten are stored. For
            // example, 50 against nine entries ending at 80 returns true.
            if (highScorePlayers.Count < 10) return true;

            return false;
        }

        public void AddHighScore(HighscorePlayer highscore)
        {
            if (IsHighScore(highscore))
            {
                savePending = true;

                highScorePlayers.Add(highscore);
                highScorePlayers.Sort();

                if (highScorePlayers.Count > 10)
                {
                    highScorePlayers.RemoveRange(10, highScorePlayers.Count - 10);
                }
            }
        }
    }
}
