/*
 * Tutorial mantle with texture index 1, plus a second sprite placed above and to the left of it.
 * Each update copies the mantle's colour onto that sprite, so it fades in and out in step with the
 * mantle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    class Mantle1Component : MantleBase
    {
        Sprite dta; // bar split (to the left) off the WM

        public Mantle1Component(TutorialManager2 screen)
            : base( screen, 1, new Vector2(0, 60) )
        {
            
            dta = new Sprite();
            dta.LoadTexture("Menu//Tutorial//ChargeDta");
            dta.CenterOrigin();
            dta.Scale = mantle.Scale;
            // Uses the mantle's scale and sits 44 pixels left of and 38 pixels above its centre.
            dta.Coords = mantle.Coords - new Vector2(44, 38);
            dta.Color = Color.TransparentWhite;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Copied after base.Update, so the extra sprite uses the same colour as the mantle
            // this frame.
            dta.Color = mantle.Color;
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            dta.Draw(gameTime);
        }
    }
}
