/*
 * Shows the name of the current menu as a fading title card. Each menu name, a glow sprite and a
 * pair of wings are rendered into an 800x600 offscreen target in PreDraw, and Draw then puts a
 * particle effect and that target on screen centered at Coords. Show and Hide only set a target
 * alpha. Update moves currentAlpha toward that target through a spring each frame and uses the
 * result to tint the glow, the particles and the target. Hide starts a one-shot timer whose
 * FullHide takes the component out of the world after the fade has had time to run, and a Show
 * before then cancels it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;
using System.Collections.Generic;
using System;

namespace CardGame
{
    public class MenuNameDisplayer : PBComponent
    {
        /// <summary>
        /// Both positions are fractions of the desired resolution; OUT_POS is only the starting
        /// Coords, while Show moves the card straight to HOVER_POS.
        /// </summary>
        private static readonly Vector2 OUT_POS = World.WorldProperties.DesiredResolution * new Vector2(0.55f, 0.1f);
        private static readonly Vector2 HOVER_POS = World.WorldProperties.DesiredResolution * new Vector2(0.55f, 0.225f);

        /// <summary>
        /// Wing positions are in render-target space and are set in the constructor from the
        /// target's 800x600 size: the left wing at (0, 364) and the right wing at (400, 364).
        /// </summary>
        private readonly Vector2 LEFT_WING_POS;
        private readonly Vector2 RIGHT_WING_POS;

        /// <summary>
        /// Keyed by the menu names passed in; the capacity of 5 is only an initial size, and a
        /// repeated name makes Dictionary.Add throw in the constructor.
        /// </summary>
        private Dictionary<string, MainMenuFontEffect2> menuNames;
        private MainMenuFontEffect2 currentMenuEffect;
        private MainMenuWing leftWing;

        RenderTarget2D target;
        Color color;

        Sprite titleGlow;
        DynamicParticleSystem textParticleSystem;

        Spring spring;
        float desiredYPos;

        /// <summary>
        /// currentAlpha chases desiredAlpha, which is 1 when shown and 0 when hiding, through the
        /// spring in Update.
        /// </summary>
        float currentAlpha;
        float desiredAlpha;

        Timer fullHideTimer;
        /// <summary>
        /// True from construction until Show; Show uses it to tell a first appearance, which needs
        /// setup and AddToLevel, from a plain switch between menus.
        /// </summary>
        bool isHiding;

        public MenuNameDisplayer(string[] names)
        {
            Visible = false;
            Enabled = false;
            
            isHiding = true;

            DrawOrder = 3500;
            UpdateOrder = DrawOrder;

            // Everything in PreDraw is drawn into this fixed 800x600 target, so the effects are
            // placed around its center (400, 300) rather than in screen space.
            target = new RenderTarget2D(Game.GraphicsDevice, 800, 600, 1, SurfaceFormat.Color);

            menuNames = new Dictionary<string, MainMenuFontEffect2>(5);

            foreach (string name in names)
            {
                menuNames.Add(name, new MainMenuFontEffect2(name, new Vector2(target.Width / 2f, target.Height / 2f)));
            }

            SpriteSheetRuntime.SpriteSheet menuSymbolSpritesheet = Game.Content.Load<SpriteSheetRuntime.SpriteSheet>("MenuSymbolSpriteSheet");

            titleGlow = new Sprite();
            titleGlow.Texture = menuSymbolSpritesheet.Texture;
            titleGlow.SourceRectangle = menuSymbolSpritesheet["TitleGlow"];
            titleGlow.Coords = new Vector2(target.Width / 2f, target.Height / 2f);
            titleGlow.CenterSourceRectOrigin();
            titleGlow.Color = Color.TransparentWhite;

            LEFT_WING_POS = new Vector2(0, target.Height / 2f + 64);
            RIGHT_WING_POS = new Vector2(target.Width / 2f, target.Height / 2f + 64);

            leftWing = new MainMenuWing();

            Coords = OUT_POS;
            spring = new Spring(0, 2.75f);
            desiredYPos = HOVER_POS.Y;

            // The one-shot timer is built but taken out of the world at once, so it only runs
            // after Hide adds it.
            fullHideTimer = new Timer(1500, new Timer.Action(FullHide), Timer.LifeType.OneShot);
            fullHideTimer.RemoveFromWorld();

            SpriteSheetRuntime.SpriteSheet particleSpritesheet = Game.Content.Load<SpriteSheetRuntime.SpriteSheet>("ExplosionParticleSpriteSheet");

            ParticleParameters particleParameters = new ParticleParameters();
            particleParameters.useAsSpriteSheet = true;
            particleParameters.startScale = new Vector2(1.55f);
            particleParameters.endScale = new Vector2(0.65f);
            particleParameters.scaleVariance = new Vector2(0.15f);
            particleParameters.startColor = new Color(Color.Teal, (byte)75);
            particleParameters.endColor = new Color(255, 202, 69, 0);
            particleParameters.lifeTime = 1750;
            particleParameters.rotationAmt = -0.5f;
            particleParameters.rotationVariance = 1.50f;
            particleParameters.speed = -0.35f;
            particleParameters.Texture = particleSpritesheet.Texture;
            particleParameters.SourceRectangle =particleSpritesheet["ExplosionSparkle"];
            particleParameters.Blending = ParticleParameters.BlendType.Additive;
            textParticleSystem = new DynamicParticleSystem(400, new Vector2(target.Width / 2f, target.Height / 2f), 80, 100, 0.0f, ref particleParameters, DynamicParticleSystem.Priority.Normal);
            textParticleSystem.SetParticleBounds(new Rectangle((int)(World.WorldProperties.DesiredResolution.X / 2f - 60), 150, 235, 30));
            textParticleSystem.SaveState = true;

            // PreDraw is registered to run before drawing, so the render target holds the current
            // frame when Draw copies it out.
            PreResolver.AddMethod(new Action<GameTime>(PreDraw));
        }

        /// <summary>
        /// Only the new effect is told to Show and the previous one is hidden; an unknown name
        /// makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public void Switch(string menuName)
        {
            if(currentMenuEffect != null)
                currentMenuEffect.Hide();
            currentMenuEffect = menuNames[menuName];
            currentMenuEffect.Show();
        }

        public void Show(string menuName)
        {
            // Resetting and removing the timer cancels a FullHide still pending from an earlier
            // Hide, so a quick Hide followed by Show does not take the card away.
            fullHideTimer.Reset();
            fullHideTimer.RemoveFromWorld();

            // After a full or pending hide, the card is re-enabled, snapped to HOVER_POS, started
            // fully transparent and added to the level; while it is already shown, only the menu
            // name changes.
            if (isHiding)
            {
                Visible = true;
                Enabled = true;

            desiredAlpha = 1;

                Coords = HOVER_POS;
                desiredYPos = HOVER_POS.Y;
                color = Color.TransparentWhite;

            Switch(menuName);
            leftWing.Show();

                AddToLevel(0, 0);
            }
            else
            {
                Switch(menuName);
            }
            isHiding = false;
        }

        public void Hide()
        {
            isHiding = true;
        // Only the target alpha drops here; the component stays visible and updating while Update
        // fades it out.
        desiredAlpha = 0;

            fullHideTimer.Reset();
            fullHideTimer.Resume();
            fullHideTimer.AddToLevel(0, 0);

            leftWing.Hide();
        }

        /// <summary>
        /// Runs from the timer after a Hide with no Show in between, turning the card off and
        /// removing both it and the timer from the world.
        /// </summary>
        void FullHide()
        {
            fullHideTimer.RemoveFromWorld();
            Visible = false;
            Enabled = false;
            RemoveFromWorld();
        }

        public override void Update(GameTime gameTime)
        {
            float dt = gameTime.ms() / 1000f;

            // dt is gameTime.ms() divided by 1000, so the spring's X force is scaled per second;
            // e.g. a force of 0.5 over a 16 ms frame adds 0.008 to the alpha.
            currentAlpha += spring.CalculateForce(currentAlpha, desiredAlpha).X * dt;

            color = new Color(Color.White, currentAlpha);
            titleGlow.Color = color;

            textParticleSystem.Update(gameTime);

            leftWing.Update(gameTime);

            foreach (var item in menuNames)
            {
                item.Value.Update(gameTime);
            }
        }

        private void PreDraw(GameTime gameTime)
        {
            // Skips rendering into the target while the card is hidden.
            if(!Visible)
                return;

            // Drawing is redirected into the target, which is cleared to transparent so only this
            // frame's wings, glow and names end up in it. The target is unset at the end so later
            // drawing goes back to the screen.
            Game.GraphicsDevice.SetRenderTarget(0, target);
            Game.GraphicsDevice.Clear(ClearOptions.Target, Color.TransparentWhite, 0, 0);

            Set3D();
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);


            // One wing object is drawn twice, the second time mirrored, to form the pair.
            leftWing.Draw(gameTime, SpriteEffects.None, LEFT_WING_POS);
            leftWing.Draw(gameTime, SpriteEffects.FlipHorizontally, RIGHT_WING_POS);
            titleGlow.Draw(gameTime);

            // Every name effect is drawn each frame, not only the current one.
            foreach (var item in menuNames)
            {
                item.Value.Draw(gameTime);
            }

            spriteBatch.End();
            Unset3D();

            Game.GraphicsDevice.SetRenderTarget(0, null);
        }

        public override void Draw(GameTime gameTime)
        {
            if (target.GetTexture() == null)
                return;

            textParticleSystem.Color = color;
            textParticleSystem.Draw(gameTime);
            // The target is centered on Coords by subtracting half its size, e.g. (400, 300) for
            // 800x600, and tinted by color so its alpha follows the fade.
            spriteBatch.Draw(target.GetTexture(), Coords - target.GetTexture().GetVec2Size() / 2f, color);
        }
    }
}
