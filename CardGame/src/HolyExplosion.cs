/*
 * A sprite at four times scale, placed at a point with a random rotation and one of three textures
 * supplied by a HolyExplosionManager. Three seconds after Show, its timer hides it and passes the
 * sprite to the callback given to Show.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using PixelBurst_Core;

namespace CardGame
{
    internal class HolyExplosion : Sprite
    {
        static Random random = new Random();

        HolyExplosionManager explosionManager;
        Action<HolyExplosion> HideMethod;
        Timer hideTimer;

        int textureIndex;

        public HolyExplosion(HolyExplosionManager mgr)
        {
            explosionManager = mgr;

            // The timer is detached at once, so it runs only between Show and Hide.
            hideTimer = new Timer(3000, Hide, 1);
            hideTimer.RemoveFromWorld();

            Scale = new Vector2(4f);
        }

        public void Show(Vector2 pos, Action<HolyExplosion> hideMethod)
        {
            HideMethod = hideMethod;
            Coords = pos;
            Rotate(random.Next(360));

            hideTimer.Reset();
            hideTimer.Resume();
            hideTimer.AddToWorld();

            textureIndex = random.Next(3);
        }
        void Hide()
        {
            hideTimer.Reset();
            hideTimer.RemoveFromWorld();
            HideMethod(this);
        }


        public override void Draw(GameTime gameTime)
        {
            // The texture is looked up every frame, drawing is skipped while the manager returns
            // null, and the origin is recentred after each lookup.
            Texture = explosionManager.GetTexture(textureIndex);
            if (Texture == null)
                return;
            CenterOrigin();
            Color = Color.White;
            base.Draw(gameTime);
        }
    }
}
