using System.Collections.Generic;
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.IO;

namespace CardGame
{
    public class GameDebugger : PBComponent
    {
        private InputManager input;
        private GameScreen gameScreen;
        private string writePath = @"..//..//..//LevelConfigFiles//PlayableChains//Chains.txt";

        public GameDebugger(GameScreen gameScreen)
        {
            this.gameScreen = gameScreen;
            input = InputManager.GetInputManager();
        }

        public bool PrintAllChains()
        {
            StreamWriter sw = new StreamWriter(writePath);
            
            Point tilePos = new Point();
            for (int j = 0; j < GameBoard.BOARD_ROWS; ++j)
            {
                for (int i = 0; i < GameBoard.BOARD_COLUMNS; ++i)
                {
                    tilePos.X = i;
                    tilePos.Y = j;

                    if (!gameScreen.GetGameBoard.IsSlotNull(ref tilePos))
                    {
                        List<Card> currChain = new List<Card>();
                        List<List<Card>> chains = new List<List<Card>>();
                        Card card = gameScreen.GetGameBoard.GetCard(ref tilePos);

                        if (gameScreen.GetMoveManager.CanCardBeFirst(card))
                        {
                            currChain.Add(card);
                            gameScreen.GetMoveManager.GetAllPossibleChains(tilePos, currChain, chains, -1);
                            WriteChainToDisk(chains, sw);
                        }
                    }
                }
            }

            sw.Flush();
            sw.Close();

            return false;
        }

        private void WriteChainToDisk(List<List<Card>> chains, StreamWriter sw)
        {
            for (int i = 0; i < chains.Count; ++i)
            {
                for (int j = 0; j < chains[i].Count; ++j)
                {
                    sw.Write(chains[i][j].ToString());
                    if (j != chains[i].Count - 1)
                    {
                        sw.Write(" -> ");
                    }
                }
                sw.WriteLine();
                sw.WriteLine();
            }
        }

        public override void Update(GameTime gameTime)
        {
#if WINDOWS
            if (input.KeyClicked(Keys.M))
            {
                PrintAllChains();
            }
#endif
            base.Update(gameTime);
        }
    }
}
