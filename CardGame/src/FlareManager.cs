/*
 * Keeps a fixed pool of 14 flares shown on cards. ReleaseFlare takes a free flare and shows it on
 * the given card. Update advances the active flares and hands back any that are no longer allowed
 * to draw. Draw renders in 3D mode: the flare sprites in one additive batch, then each flare's
 * particle system.
 */
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    class FlareManager : PBComponent
    {
        ObjectPool<Flare> flares;

        public FlareManager()
        {
            flares = new ObjectPool<Flare>(14, () =>
            {
                return new Flare();
            });
            this.DrawOrder = 2500;
            this.AddToLevel(0, 0);
        }

        public void ReleaseFlare(Card parent)
        {
            // When all 14 flares are in use, the request is dropped rather than growing the pool.
            if (flares.FreeSpace == 0) return;

            flares.Dequeue().Show(parent);
        }

        private void RemoveWaitingFlares()
        {
            // Walks backwards so that returning an entry, which can shorten the active list, does
            // not skip the next one.
            for (int i = flares.ActiveObjectCount - 1; i >= 0; i--)
            {
                if (!flares.GetActiveObjects[i].IsAllowedToDraw)
                {
                    flares.Return(flares.GetActiveObjects[i]);
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (flares.ActiveObjectCount == 0) return;

            foreach (Flare flare in flares.GetActiveObjects)
            {
                flare.Update(gameTime);
            }

            RemoveWaitingFlares();

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (flares.ActiveObjectCount == 0) return;

            Set3D();
            spriteBatch.Begin(SpriteBlendMode.Additive);

            foreach (Flare flare in flares.GetActiveObjects)
            {
                flare.Draw(gameTime);
            }

            spriteBatch.End();

            foreach (Flare flare in flares.GetActiveObjects)
            {
                flare.DrawParticleSystem(gameTime);
            }
            Unset3D();

            base.Draw(gameTime);
        }
    }
}
