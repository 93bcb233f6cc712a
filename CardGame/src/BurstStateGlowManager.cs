/*
 * Keeps a pool of card glows, created by GenBurst with 20 as the pool's size argument, and runs
 * the active ones as a single drawable component. Release and ReleaseAsExplosion take a glow from
 * the pool and start it on a card. Each glow gives itself back through ReturnGlow when its fade
 * completes, and ForceEndAll stops and repools the rest at once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using PixelBurst_Core;
namespace CardGame
{
    public class BurstStateGlowManager : PBComponent
    {
        private ObjectPool<BurstStateGlow> burstGlows;

        public BurstStateGlowManager()
            : base()
        {

            IsLayerIndependent = false;

            DrawOrder = 1000;
            UpdateOrder = 1000;

            BurstStateGlow glow = new BurstStateGlow();

            burstGlows = new ObjectPool<BurstStateGlow>(20, GenBurst);
        }

        private BurstStateGlow GenBurst()
        {
            BurstStateGlow glow = new BurstStateGlow();
            // Wiring the delegate here lets a finished glow return to this pool without the glow
            // holding a reference to the manager.
            glow.RemoveDelegate = ReturnGlow;
            return glow;
        }

        private void ReturnGlow(BurstStateGlow glow)
        {
            burstGlows.Return(glow);
        }

        public void Release(Card card)
        {
            BurstStateGlow burstGlow = burstGlows.Dequeue();

            // When Dequeue gives null, the request is dropped and no glow is shown for this card.
            if (burstGlow != null)
                burstGlow.Release(card);
        }

        public void ReleaseAsExplosion(Card card)
        {
            BurstStateGlow burstGlow = burstGlows.Dequeue();

            if (burstGlow != null)
                burstGlow.ReleaseAsExplosion(card);
        }

        public void SpeedUp(float amt)
        {
            for (int i = 0; i < burstGlows.ActiveObjectCount; ++i)
                burstGlows.GetActiveObjects[i].SpeedUp(amt);
        }

        public void ForceEndAll()
        {
            for (int i = 0; i < burstGlows.ActiveObjectCount; ++i)
                burstGlows.GetActiveObjects[i].ForceEnd();
            
            // ForceEnd does not call RemoveDelegate, so the active glows are repooled here after
            // all of them have been stopped.
            burstGlows.RepoolAllActive();
        }

       
        public override void Update(GameTime gameTime)
        {
            if (burstGlows.ActiveObjectCount == 0)
                return;

            for (int i = 0; i < burstGlows.ActiveObjectCount; ++i)
                burstGlows.GetActiveObjects[i].Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (burstGlows.ActiveObjectCount == 0)
                return;

            Set3D();
            // Additive blending adds the glow's colour to what is already drawn, brightening the
            // card beneath it.
            spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None, Camera.CameraPositionMatrix);
            for (int i = 0; i < burstGlows.ActiveObjectCount; ++i)
                burstGlows.GetActiveObjects[i].Draw(gameTime);

            spriteBatch.End();

            Unset3D();
        }
    }
}
