/*
 * Shows a GameLevelText over and over, passing Progress as the callback so each call shows it
 * again. The first two showings both receive the count 0.
 */
using System;
using PixelBurst_Core;

namespace CardGame
{
    class GameLevelTextTest
    {
        int executeCount;
        GameLevelText text = new GameLevelText();
        
        public GameLevelTextTest()
        {
            text.DrawOrder = 1000000;
            text.UpdateOrder = text.DrawOrder;
            text.Show(executeCount, Progress);
        }

        private void Progress()
        {
            text.Show(executeCount, Progress);
            executeCount++;
        }
    }
}
