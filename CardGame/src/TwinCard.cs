using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using PixelBurst_Core;

namespace CardGame
{
    /// <summary>
    /// Special card whose board removal is deferred: it leaves the board only once every chain
    /// entry it collected has been consumed.
    /// </summary>
    public class TwinCard: SpecialCard
    {
        
        /// <summary>
        /// Kept per card, so each TwinCard counts only its own chain entries;
        /// Show resets it.
        /// </summary>
        private int timesPresentInChain;
        
        /***************************************************
         * Constructor
         **************************************************/
        public TwinCard(GameBoard gameBoard)
            :base(gameBoard, Card.CardSuite.Twin)
        {   }
        
        
        /***************************************************
         * Public Methods
         **************************************************/
        #region Public Methods
        public override String ToString()
        {
            return "[" + Suite.ToString() + "]";
        }


        /// <summary>
        /// Each selection into a chain adds one; RemovedFromChain undoes it, so the count tracks
        /// chain membership.
        /// </summary>
        public override void AddedToChain()
        {
            // keep track of how many times a twin card has been selected
            timesPresentInChain++;

            sound.PlaySound("TwinSelect");
            System.Diagnostics.Trace.WriteLine("Twin Card present " + timesPresentInChain + " times");
            base.AddedToChain();
        }

        public override void RemovedFromChain()
        {
            // subtract one from current chain total
            timesPresentInChain--;

            System.Diagnostics.Trace.WriteLine("Twin Card present " + timesPresentInChain + " times");
            base.RemovedFromChain();
        }


        /// <summary>
        /// Showing a card zeroes its count, so a count left over from an earlier chain does
        /// not carry into a new one.
        /// </summary>
        public override void Show(float time)
        {
            // reset count
            timesPresentInChain = 0;

            base.Show(time);
        }


        public override void Explode(Vector2 explosionSize, float intensity, float pitch, int explosionLevel)
        {
            base.Explode(explosionSize, intensity, pitch, explosionLevel);
        }

        /// <summary>
        /// Each call consumes one count and the base delete runs only when it reaches zero or
        /// below. Example: selected twice, the first call leaves 1 and keeps the card, the second
        /// leaves 0 and deletes it.
        /// </summary>
        protected override void DeleteCardFromGameBoard()
        {
            // destroy a card
            timesPresentInChain--;

            // only delete when it reaches 0
            if( timesPresentInChain <= 0 )
            {
                System.Diagnostics.Trace.WriteLine("Twin Card deleted from Game Board.");
                base.DeleteCardFromGameBoard();
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
        #endregion


    }
}
