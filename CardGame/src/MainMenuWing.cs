/*
 * Builds a four-part cut-out wing animation from sprites and chains its segments. Each segment
 * gets a looping, spring-smoothed rotation script. Every frame while visible, PreDraw (registered
 * with PreResolver) renders the animation into a 400x400 render target and keeps the resulting
 * texture. The Draw overload then blits that texture at a caller-given position, anchored at its
 * bottom-left corner and optionally flipped, so one render can be shown mirrored. Show makes the
 * component visible and enabled and cancels a pending hide. Hide starts a 2500 timer that disables
 * the component and removes it from the world.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using PixelBurst_Core;

namespace CardGame
{
    /// <summary>
    /// Brings in the main menu's wing animation
    /// </summary>
    public class MainMenuWing : PBComponent
    {
        private CutOutAnimation wingAnimation;
        private CutOutSegment wingTop;
        private CutOutSegment wingCenter;
        private CutOutSegment wingBottom;
        private CutOutSegment wingGlow;

        private Vector2 displayCoords;

        private Timer hideTimer;

        /// <summary>
        /// Null until the first PreDraw completes; Draw skips drawing while it is null.
        /// </summary>
        private Texture2D renderedImage;
        private RenderTarget2D renderTarget;

        public MainMenuWing()
        {
            Visible = false;
            Enabled = false;

            #region Setup Sprites

            //main wing transforms
            Sprite wingTopSprite = new Sprite();
            wingTopSprite.LoadTexture("Cards//Wing//WingMainTop");
            // Origin at the bottom-centre of the texture, so rotations from the motion scripts
            // pivot around the segment's base.
            wingTopSprite.Origin = new Vector2(wingTopSprite.Texture.Width / 2f, wingTopSprite.Texture.Height);
            wingTopSprite.DrawOrder = 2;

            Sprite wingCenterSprite = new Sprite();
            wingCenterSprite.LoadTexture("Cards//Wing//WingMainCenter");
            wingCenterSprite.Origin = new Vector2(wingCenterSprite.Texture.Width / 2f, wingCenterSprite.Texture.Height);
            wingCenterSprite.DrawOrder = 1;

            Sprite wingBottomSprite = new Sprite();
            wingBottomSprite.LoadTexture("Cards//Wing//WingMainBottom");
            wingBottomSprite.Origin = new Vector2(wingBottomSprite.Texture.Width / 2f, wingBottomSprite.Texture.Height);
            wingBottomSprite.DrawOrder = 0;
            // The bottom sprite and its segment both start at zero scale; Show scales the whole
            // animation to one.
            wingBottomSprite.Scale = Vector2.Zero;

            Sprite wingGlowSprite = new Sprite();
            wingGlowSprite.LoadTexture("Cards//Wing//WingGlow");
            wingGlowSprite.Origin = new Vector2(wingGlowSprite.Texture.Width / 2f, wingGlowSprite.Texture.Height);
            wingGlowSprite.DrawOrder = 0;

            //sprite offset coords
            wingTop = new CutOutSegment(wingTopSprite, "TopWing");
            // The offset is (-10, 25 - height); for example, a 100-pixel-tall texture is shifted
            // to (-10, -75), so it sits above its anchor with 25 pixels of overlap.
            wingTop.Translate(new Vector2(-10f, -wingTopSprite.Texture.Height + 25f));

            wingCenter = new CutOutSegment(wingCenterSprite, "CenterWing");
            wingCenter.Translate(new Vector2(-5f, -wingCenterSprite.Texture.Height + 88));

            wingBottom = new CutOutSegment(wingBottomSprite, "BottomWing");
            wingBottom.Scale(Vector2.Zero);

            wingGlow = new CutOutSegment(wingGlowSprite, "WingGlow");
            wingGlow.Translate(new Vector2(-15, 65));

            //add parts to animation
            wingAnimation = new CutOutAnimation();
            wingAnimation.AddSegment(wingTop);
            wingAnimation.AddSegment(wingCenter);
            wingAnimation.AddSegment(wingBottom);
            wingAnimation.AddSegment(wingGlow);

            // Chains the segments: glow with bottom, top with center, and center with bottom. The
            // bottom is linked to two segments, and the top reaches it only through the center.
            wingAnimation.Tack(wingGlow, wingBottom);
            wingAnimation.Tack(wingTop, wingCenter);
            wingAnimation.Tack(wingCenter, wingBottom);

            wingAnimation.Visible = true;
            // PreDraw moves the animation to (256, 350) every frame before drawing, inside the
            // 400x400 target.
            wingAnimation.Move(new Vector2(128, 200));

            #endregion

            #region Animate

            //set up a spring
            Spring spring = new Spring(0, 0.25f);

            //set up the wings springy motion
            //wing bottom
            MotionScript bottomWingMotionScript = new MotionScript();
            // Translation stays at the segment's own local translation and scale at one; only the
            // rotation moves, here 0 to -4 degrees at 6000 and back to 0 at 12000.
            bottomWingMotionScript.AddKey(0, wingBottom.LocalTranslation, 0, Vector2.One);
            bottomWingMotionScript.AddKey(6000, wingBottom.LocalTranslation, MathHelper.ToRadians(-4), Vector2.One);
            bottomWingMotionScript.AddKey(12000, wingBottom.LocalTranslation, MathHelper.ToRadians(0), Vector2.One);

            wingBottom.motionScipt = new MotionScriptPlayer(bottomWingMotionScript, spring);
            // All four scripts end at the rotation they start with, so when a player repeats, the
            // swing joins without a jump.
            wingBottom.motionScipt.PlayCount = -1;

            //wing center
            MotionScript centerWingMotionScript = new MotionScript();
            centerWingMotionScript.AddKey(0, wingCenter.LocalTranslation, 0, Vector2.One);
            centerWingMotionScript.AddKey(6000, wingCenter.LocalTranslation, MathHelper.ToRadians(-12), Vector2.One);
            centerWingMotionScript.AddKey(12000, wingCenter.LocalTranslation, MathHelper.ToRadians(0), Vector2.One);

            wingCenter.motionScipt = new MotionScriptPlayer(centerWingMotionScript, spring);
            wingCenter.motionScipt.PlayCount = -1;

            //wing top
            MotionScript topWingMotionScript = new MotionScript();
            // The top segment has the widest swing, from 16 to -18 degrees and back.
            topWingMotionScript.AddKey(0, wingTop.LocalTranslation, MathHelper.ToRadians(16), Vector2.One);
            topWingMotionScript.AddKey(6000, wingTop.LocalTranslation, MathHelper.ToRadians(-18), Vector2.One);
            topWingMotionScript.AddKey(12000, wingTop.LocalTranslation, MathHelper.ToRadians(16), Vector2.One);

            wingTop.motionScipt = new MotionScriptPlayer(topWingMotionScript, spring);
            wingTop.motionScipt.PlayCount = -1;

            //wing glow
            MotionScript wingGlowMotionScript = new MotionScript();
            wingGlowMotionScript.AddKey(0, wingGlow.LocalTranslation, 0, Vector2.One);
            wingGlowMotionScript.AddKey(6000, wingGlow.LocalTranslation, MathHelper.ToRadians(-10), Vector2.One);
            wingGlowMotionScript.AddKey(12000, wingGlow.LocalTranslation, MathHelper.ToRadians(0), Vector2.One);

            wingGlow.motionScipt = new MotionScriptPlayer(wingGlowMotionScript, spring);
            wingGlow.motionScipt.PlayCount = -1;

            #endregion

            #region Setup PRE-RENDER

            // Off-screen surface of 400x400 with one mip level and Color format, large enough to
            // hold the whole wing drawn at (256, 350).
            renderTarget = new RenderTarget2D(Game.GraphicsDevice, 400, 400, 1, SurfaceFormat.Color);

            // PreDraw is run through PreResolver rather than from Draw, because it switches render
            // targets.
            PreResolver.AddMethod(PreDraw);

            #endregion

            hideTimer = new Timer(2500, delegate()
            {
                Visible = false;
                Enabled = false;
                this.RemoveFromWorld();
            }, 1);
            // Kept out of the world until Hide adds it.
            hideTimer.RemoveFromWorld();
        }

        #region Play/Hide

        public void Show()
        {
            Visible = true;
            Enabled = true;

            wingAnimation.Scale(Vector2.One);

            hideTimer.Reset();
            // Removing a reset hide timer cancels a Hide issued just before this Show, so the wing
            // stays up.
            hideTimer.RemoveFromWorld();

        }

        public void Hide()
        {
            hideTimer.Reset();
            hideTimer.Resume();
            hideTimer.AddToLevel();
        }

        #endregion

        #region Update/Draw

        public override void Update(GameTime gameTime)
        {
            if (!Enabled) return;
            base.Update(gameTime);
        }

        public void PreDraw(GameTime gameTime)
        {
            if (!Visible) return;

            Set3D();

            Game.GraphicsDevice.SetRenderTarget(0, renderTarget);
            // Clearing to transparent leaves only the wing's pixels in the texture, so whatever
            // lies beneath shows through when it is drawn.
            Game.GraphicsDevice.Clear(ClearOptions.Target, Color.TransparentWhite, 0.0f, 0);

            // Immediate sort mode applies SpriteBatch's states at Begin, so the blend overrides on
            // the next lines still take effect for the draws that follow.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);

            // One and InverseSourceAlpha give premultiplied-alpha blending within the target.
            Game.GraphicsDevice.RenderState.SourceBlend = Blend.One;
            Game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            wingAnimation.Move(new Vector2(256, 350));
            // The animation is advanced here, not in Update, so it moves only while the component
            // is visible.
            wingAnimation.Update(gameTime);
            wingAnimation.Draw(gameTime);

            spriteBatch.End();

            // The back buffer is restored before GetTexture, because the texture of a render
            // target can only be read once it is no longer set on the device.
            Game.GraphicsDevice.SetRenderTarget(0, null);

            Unset3D();

            // Recreated each visible frame; Draw uses whichever texture was produced most
            // recently.
            renderedImage = renderTarget.GetTexture();
        }

        public void Draw(GameTime gameTime, SpriteEffects flip, Vector2 coords)
        {
            if (!Visible) return;

            if (renderedImage == null) return;

            // An origin of (0, Height) makes coords the image's bottom-left corner. Flip mirrors
            // the image around that anchor, and the layer depth is 1.
            spriteBatch.Draw(
                renderedImage,
                coords,
                null,
                Color.White,
                0f,
                new Vector2(0, renderedImage.Height),
                Vector2.One,
                flip,
                1f);
        }

        #endregion
    }
}
