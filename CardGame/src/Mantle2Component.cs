/*
 * Tutorial mantle with texture index 2, drawn 70 right and 60 below the shared anchor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    class Mantle2Component : MantleBase
    {
        public Mantle2Component( TutorialManager2 screen ) : base(screen, 2, new Vector2(70, 60))
        {
        }
    }
}
