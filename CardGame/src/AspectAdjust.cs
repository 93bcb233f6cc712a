/*
 * Copies the finished frame out of the back buffer, clears the screen to black and redraws the
 * copy centred with only its height scaled. Content laid out for the desired resolution then keeps
 * its aspect on the starting display resolution.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using PixelBurst_Core;
namespace CardGame
{
    class AspectAdjust : PBComponent
    {
        ResolveTexture2D resolveTex;

        public AspectAdjust()
        {
            resolveTex = WorldProperties.CreateResolveTexture();
            // Int.MaxValue puts this after components with lower orders, so the frame it resolves
            // is one they have already drawn.
            DrawOrder = UpdateOrder = int.MaxValue;
        }

        public float CalculateYScale()
        {
            // calculated resolution of device
            float graphicsHeight = WorldProperties.DesiredResolution.X * ((float)GraphicsSettings.startResolution.Y / (float)GraphicsSettings.startResolution.X);

            // Example: desired 1280x720 and start resolution 1280x1024 give graphicsHeight
            // 1280*1024/1280 = 1024, so the result is 720/1024, about 0.70.
            return WorldProperties.DesiredResolution.Y / graphicsHeight;
        }

        public override void Draw(GameTime gameTime)
        {
            Set3D();

            Game.GraphicsDevice.ResolveBackBuffer(resolveTex);
            Game.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 0, 0);
            
            Vector2 origin = resolveTex.GetVec2Size() / 2f;

            float scaleY = CalculateYScale();

            // and draw the resolved content to the back buffer scaled to fit correct aspect ratio
            spriteBatch.Begin(SpriteBlendMode.None);
            // The texture centre is both the origin and the draw position, so the Y scale squeezes
            // or stretches about the middle and leaves equal black bands above and below when it
            // is under 1.
            spriteBatch.Draw(resolveTex, origin, null, Color.White, 0, origin, new Vector2(1, scaleY), SpriteEffects.None, 0);
            spriteBatch.End();

            Unset3D();
        }
    }
}
