/*
 * An InformationText fixed to the message "No More Moves"; all behaviour comes from the base class
 * and the given game screen.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace CardGame
{
    public class NoMoreMovesText : InformationText
    {
        public NoMoreMovesText(GameScreen gameScreen) : base(gameScreen, "No More Moves") { }
    }
}
