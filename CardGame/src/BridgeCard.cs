/*
 * A special card of the Bridge suite that plays its own selection sound when it joins a chain,
 * then leaves the rest of the chain handling to the base card.
 */
using System;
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
    public class BridgeCard: SpecialCard
    {
		/***************************************************
		 * Constructor
		 **************************************************/
		public BridgeCard(GameBoard gameBoard)
			: base(gameBoard, Card.CardSuite.Bridge)
		{ 
		}

		#region Public Methods
        public override void AddedToChain()
        {
            // The sound plays before the base call, so it is heard even if the base handling
            // changes later state.
            sound.PlaySound("BridgeSelect");
            base.AddedToChain();
        }

        public override String ToString()
        {
			// Only the suite goes into the brackets, so every Bridge card gives the same string.
			return "[" + Suite.ToString() + "]";
		}
		#endregion
    }
}
