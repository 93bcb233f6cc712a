using System;

namespace CardGame
{
    #region Imposter Card
    /// <summary>
    /// Purpose of code: The imposter card will complete a triad if it is the last card in a chain of three cards.
    /// </summary>
    public class ImposterCard : SpecialCard
    {
        /// <summary>
        /// The imposter card will complete a triad if it is the last card in a chain of three cards.
        /// </summary>
        /// <param name="gameBoard">This is the card's gameBoard.</param>
        public ImposterCard(GameBoard gameBoard)
            : base(gameBoard, Card.CardSuite.Imposter)
        {
        }

        /// <summary>Imposter specific code for when card is added to a chain.</summary>
        public override void AddedToChain()
        {
            // The select sound plays before the base chain handling runs, so it is heard even if
            // that handling changes the chain.
            sound.PlaySound("ImposterSelect");
            base.AddedToChain();
        }

        /// <summary>
        /// The ToString override method.
        /// </summary>
        /// <returns>Single letter, implies that it is the Imposter special card.</returns>
        public override string ToString()
        {
            // Prints the suite name in square brackets, which marks this card as special in text
            // dumps.
            return "[" + Suite + "]";
        }
    }
    #endregion
}
