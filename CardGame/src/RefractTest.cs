/*
 * A hidden sprite that loads the Game/RefractTest texture, registers itself with the shared
 * Refract service when constructed, and moves to the mouse position on every Update.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using PixelBurst_Core;
#endregion

namespace CardGame
{
    public class RefractTest : Sprite
    {
        private Refract refract;
        private InputManager input = InputManager.GetInputManager();

        public RefractTest()
        {
            Visible = false;

            LoadTexture("Game/RefractTest");

            refract = (Refract)Game.Services.GetService(typeof(Refract));
            refract.AddRefractSprite(this);
        }

        public override void Update(GameTime gameTime)
        {
            // The position is read from the mouse each frame.
            Coords = input.MouseLocation();
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
