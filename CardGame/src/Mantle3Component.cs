/*
 * Tutorial mantle with texture index 3, drawn 60 pixels below the shared anchor point.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    class Mantle3Component: MantleBase
    {
        public Mantle3Component( TutorialManager2 screen ) : base(screen, 3, new Vector2(0, 60))
        {
        }
    }
}
