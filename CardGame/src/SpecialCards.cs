using Microsoft.Xna.Framework;
using PixelBurst_Core;

//This file contains the classes for all special cards.
//All special cards now behave identically, that's why all special cards
//are here.
//If some cards have differing behavior, they should be subclassed

namespace CardGame
{
    public class SpecialCard : Card
    {
        SpecialCardText specialText;

        /// <summary>
        /// int.MaxValue is passed as the base card value, the same as for parchment cards.
        /// </summary>
        public SpecialCard(GameBoard _gameBoard, CardSuite suite) : 
            base(_gameBoard, suite, int.MaxValue)
        { 
            isSpecial = true;
            specialText = new SpecialCardText();
        }

        /// <summary>
        /// The shared bonus text and sound play only once the explosion finishes, before base
        /// cleanup.
        /// </summary>
        protected override void ExplosionFinished()
        {
            specialText.Show(this);
            sound.PlaySound("SpecialCard");

            base.ExplosionFinished();
        }
    }

    //The only class that should be more than just a piece of fluff now.
    public class JesterCard : SpecialCard
    {
        //All special cards SHOULD just follow one fixed pattern once they
        //are player input has released them, so it doesn't make sense to 
        //create a different subclass for each kind of special
        //card, as of this commit

        public JesterCard(GameBoard gameBoard) : base(gameBoard, CardSuite.Jester) 
        { 
        }

        /// <summary>
        /// Plays the jester sound before the base chain handling runs.
        /// </summary>
        public override void AddedToChain()
        {
            sound.PlaySound("JesterSelect");
            base.AddedToChain();
        }

        public override string ToString()
        {
            return "[" + Suite + "]";
        }
    }
}
