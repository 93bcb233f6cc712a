/*
 * Runs a pool of 14 rockets launched from cards and draws them with a refraction pass. IssueRocket
 * moves a queued rocket into the active list, and each rocket returns to the queue through its
 * HideCompletedEvent. While any rocket is active, a shared sprite is registered with the Refract
 * service. DrawRocketRefracts, registered with PreResolver, renders the rockets into a half-size
 * target that becomes that sprite's texture. Draw then puts that texture, the rocket cards and
 * their glows on screen.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;
using Microsoft.Xna.Framework;

namespace CardGame
{
    public class RocketManager : PBComponent
    {
        /// <summary>
        /// Divides the back-buffer size for the refraction target; for example, 1280x720 becomes
        /// 640x360.
        /// </summary>
        const int DOWNSAMPLE_AMT = 2;

        Queue<Rocket> rockets;
        List<Rocket> activeRockets;
        GameScreen gameScreen;

        // refraction
        RenderTarget2D target;
        Sprite refractSprite;
        Refract refract;

        public int RocketFrameRate { get; set; }

        Point screenSize;
        Texture2D resolvedTexture;
        Rectangle fullScreenRect;

        public RocketManager(GameScreen gameScreen)
        {
            RocketFrameRate = 60;

            DrawOrder = 3500;

            this.gameScreen = gameScreen;
            var game = Game;

            this.screenSize = MathExtensions.ToPoint(World.WorldProperties.ScreenResolution);
            this.refract = (Refract)game.Services.GetService(typeof(Refract));
            this.target = new RenderTarget2D(game.GraphicsDevice, game.GraphicsDevice.PresentationParameters.BackBufferWidth / DOWNSAMPLE_AMT, 
                game.GraphicsDevice.PresentationParameters.BackBufferHeight / DOWNSAMPLE_AMT, 1, SurfaceFormat.Color);
            fullScreenRect = new Rectangle(0, 0, screenSize.X, screenSize.Y);
            World.DeviceChangedEvent += World_DeviceChangedEvent;

            refractSprite = new Sprite();
            refractSprite.DrawOrder = 3500;

            // rockets
            rockets = new Queue<Rocket>(14);
            activeRockets = new List<Rocket>(14);
            // Capacity is exactly the 14 passed to the list constructor, so the queue gets 14
            // rockets, each wired once to return itself when hidden.
            for (int i = 0; i < activeRockets.Capacity; i++)
            {
                Rocket rocket = new Rocket();
                rockets.Enqueue(rocket);
                rocket.HideCompletedEvent += rocket_HideCompletedEvent;
            }

            AddToWorld();

            PreResolver.AddMethod(DrawRocketRefracts);
        }

        /// <summary>
        /// Rebuilds the render target at the new back-buffer size; fullScreenRect still uses the
        /// screenSize captured in the constructor.
        /// </summary>
        void World_DeviceChangedEvent(PreparingDeviceSettingsEventArgs e)
        {
            target = new RenderTarget2D(Game.GraphicsDevice, Game.GraphicsDevice.PresentationParameters.BackBufferWidth / DOWNSAMPLE_AMT,
                Game.GraphicsDevice.PresentationParameters.BackBufferHeight / DOWNSAMPLE_AMT, 1, SurfaceFormat.Color);
            fullScreenRect = new Rectangle(0, 0, screenSize.X, screenSize.Y);
        }

        public void IssueRocket(Card parent)
        {
            // When every rocket is in flight, the request is ignored.
            if (rockets.Count > 0)
            {
                Rocket rocket = rockets.Dequeue();
                rocket.Show(parent);
                activeRockets.Add(rocket);
                // Only the first active rocket registers the refract sprite, so it is added once
                // however many rockets are flying.
                if (activeRockets.Count == 1)
                {
                    refract.AddRefractSprite(refractSprite);
                }
            }
        }

        public void ReclaimRocket(Card parent)
        {
            // Hide only starts the rocket's hide; the rocket leaves activeRockets when its
            // HideCompletedEvent fires.
            foreach (Rocket rocket in activeRockets)
            {
                if (rocket.Parent == parent)
                {
                    rocket.Hide();
                }
            }
        }

        public void ForceKillAll()
        {
            // Runs backwards because the handler call removes the rocket from activeRockets. Each
            // rocket's card is finalized and its light removed from the NorMap2D effect, and then
            // the rocket is requeued at once, without waiting for a hide to finish.
            for (int i = activeRockets.Count - 1; i >= 0; i--)
            {
                activeRockets[i].Parent.FinalizeRocket();
                World.PostProcessEffects.GetEffect<NorMap2D>().RemovePointLight(activeRockets[i].Light);
                rocket_HideCompletedEvent(activeRockets[i]);
            }
        }

        void rocket_HideCompletedEvent(Rocket rocket)
        {
            rockets.Enqueue(rocket);
            activeRockets.Remove(rocket);
            // The last rocket to return unregisters the sprite, mirroring the add in IssueRocket.
            if (activeRockets.Count == 0)
            {
                refract.RemoveRefractSprite(refractSprite);
            }
        }

        public bool IsHoldIssued()
        {
            return activeRockets.Count != 0;
        }

        public override void Update(GameTime gameTime)
        {
            if (activeRockets.Count == 0) return;
            // Active rockets do not advance while the game screen is paused.
            if (gameScreen.GetGameState == GameScreen.GameState.Paused) return;

            foreach (Rocket rocket in activeRockets)
            {
                rocket.Update(gameTime);
            }

            base.Update(gameTime);
        }

        private void DrawGlows(GameTime gameTime)
        {
            for (int i = 0; i < activeRockets.Count; i++)
            {
                activeRockets[i].DrawGlow(gameTime);
            }
        }

        private void DrawCards(GameTime gameTime)
        {
            for (int i = 0; i < activeRockets.Count; i++)
            {
                activeRockets[i].DrawCard(gameTime);
            }
        }

        public void DrawRocketRefracts(GameTime gameTime)
        {
            if (activeRockets.Count == 0) return;

            Set3D();

            // create render target
            Game.GraphicsDevice.SetRenderTarget(0, target);
            target.GraphicsDevice.Clear(ClearOptions.Target, Color.TransparentBlack, 0, 0);
            // Copied to a local because the render-state setup takes it by ref.
            var parameters = Rocket.ParticleParameterData;
            DynamicParticleSystem.SetSystemRenderStates(ref parameters);
            foreach (Rocket rocket in activeRockets)
            {
                rocket.Draw(gameTime);
            }
            // Switching back to the back buffer resolves the target, so GetTexture can read what
            // was drawn into it.
            Game.GraphicsDevice.SetRenderTarget(0, null);
            Unset3D();

            // refractive sprite is a the target
            resolvedTexture = target.GetTexture();
            refractSprite.Texture = resolvedTexture;
            // The half-size texture is stretched over the full-screen rectangle.
            refractSprite.UseRectScale = true;
            refractSprite.RectangleCoords = fullScreenRect;
        }

        public override void Draw(GameTime gameTime)
        {
            if (activeRockets.Count == 0) return;
            // Nothing is drawn until DrawRocketRefracts has produced a texture.
            if (resolvedTexture == null) return;

            Set3D();
            // Immediate mode applies its states at Begin, so the blend settings changed just after
            // it hold for the draws in this batch.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);

            // changing rendering states for refractive rockets
            Game.GraphicsDevice.RenderState.SourceBlend = Blend.One;
            // One and InverseSourceAlpha blend the texture as premultiplied alpha, and the rocket
            // cards are drawn under the same states.
            Game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            // drawning rockets
            spriteBatch.Draw(resolvedTexture, fullScreenRect, Color.White);

            DrawCards(gameTime);

            spriteBatch.End();


            // Glows go in a separate additive batch, drawn over the cards.
            spriteBatch.Begin(SpriteBlendMode.Additive);
            DrawGlows(gameTime);
            spriteBatch.End();

            Unset3D();
            base.Draw(gameTime);
        }
    }
}
