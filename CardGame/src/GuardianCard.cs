/*
 * Makes a Guardian-suite card that plays the GuardianSelect sound before the base chain handling,
 * and prints itself as its suite name in brackets.
 */
using PixelBurst_Core;
using Microsoft.Xna.Framework;

namespace CardGame
{
    public class GuardianCard : SpecialCard
    {
        public GuardianCard(GameBoard gameBoard)
            : base(gameBoard, CardSuite.Guardian)
        {
        }

        public override void AddedToChain()
        {
            sound.PlaySound("GuardianSelect");
            base.AddedToChain();
        }

        public override string ToString()
        {
            return "[" + Suite.ToString() + "]";
        }
    }
}
