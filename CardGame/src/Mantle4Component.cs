/*
 * Tutorial mantle with texture index 4, drawn 60 pixels below the shared anchor point.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    class Mantle4Component: MantleBase
    {
        public Mantle4Component( TutorialManager2 screen ) : base(screen, 4, new Vector2(0, 60))
        {

        }
    }
}
