/*
 * An animated wing made of four cut-out segments (top, centre, bottom, glow) tacked together, each
 * swaying through a 12-second rotation script. PreDraw renders the wing into a 256×256 render
 * target, and Draw blits that image at a display position, mirrored if requested. Show scales the
 * wing from 0 to 0.75 over 750 ms and starts a 25-second timer. Hide, called by that timer or
 * directly, grows it to 1.25 while fading to transparent, and the scale-out's completion then
 * hides and disables the component. Draw only shows the last captured image, so PreDraw must run
 * first each frame.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using PixelBurst_Core;

namespace CardGame
{
    public class Wing : PBComponent
    {
        CutOutAnimation wingAnimation;
        CutOutSegment wingTop;
        CutOutSegment wingCenter;
        CutOutSegment wingBottom;
        CutOutSegment wingGlow;

        PBCurvePlayer scaleInPlayer;
        PBCurvePlayer scaleOutPlayer;
        ColorCurvePlayer fadeOutPlayer;
        Color wingColor;

        Vector2 scale;

        Timer hideTimer;

        RenderTarget2D renderTarget;
        Texture2D renderedImage;

        Vector2 displayCoords;
        SpriteEffects flipMethod;

        public Wing()
            : base()
        {
            Visible = false;
            Enabled = false;
            #region Sprites Setup
            Sprite wingMainTop = new Sprite();
            wingMainTop.LoadTexture("Cards//Wing//WingMainTop");
            // Each sprite's origin is its bottom-centre, so segments pivot from their base.
            wingMainTop.Origin = new Vector2(wingMainTop.Texture.Width / 2f, wingMainTop.Texture.Height);
            wingMainTop.DrawOrder = 2;

            Sprite wingMainCenter = new Sprite();
            wingMainCenter.LoadTexture("Cards//Wing//WingMainCenter");
            wingMainCenter.Origin = new Vector2(wingMainCenter.Texture.Width / 2f, wingMainCenter.Texture.Height);
            wingMainCenter.DrawOrder = 1;

            Sprite wingMainBottom = new Sprite();
            wingMainBottom.LoadTexture("Cards//Wing//WingMainBottom");
            wingMainBottom.Origin = new Vector2(wingMainBottom.Texture.Width / 2f, wingMainBottom.Texture.Height);
            wingMainBottom.DrawOrder = 0;
            // The bottom piece is scaled to zero so it draws nothing, but it remains a segment
            // that other segments are tacked to.
            wingMainBottom.Scale = Vector2.Zero;

            Sprite wingMainGlow = new Sprite();
            wingMainGlow.LoadTexture("Cards//Wing//WingGlow");
            wingMainGlow.Origin = new Vector2(wingMainGlow.Texture.Width / 2f, wingMainGlow.Texture.Height);
            wingMainGlow.DrawOrder = 0;

            wingTop = new CutOutSegment(wingMainTop, "TopWing");
            // Offsets in pixels that place each segment relative to the others.
            wingTop.Translate(new Vector2(-10,-wingMainTop.Texture.Height + 25));

            wingCenter = new CutOutSegment(wingMainCenter, "CenterWing");
            wingCenter.Translate(new Vector2(-5, -wingMainCenter.Texture.Height + 88));


            wingBottom = new CutOutSegment(wingMainBottom, "BottomWing");
            wingBottom.Scale(Vector2.Zero);

            wingGlow = new CutOutSegment(wingMainGlow, "WingGlow");
            wingGlow.Translate(new Vector2(-15, 65));
            #endregion Sprites Setup

            wingAnimation = new CutOutAnimation();
            wingAnimation.AddSegment(wingTop);
            wingAnimation.AddSegment(wingCenter);
            wingAnimation.AddSegment(wingBottom);
            wingAnimation.AddSegment(wingGlow);

            // Top is tacked to centre, and both centre and glow to bottom.
            wingAnimation.Tack(wingGlow, wingBottom);
            wingAnimation.Tack(wingTop, wingCenter);
            wingAnimation.Tack(wingCenter, wingBottom);

            wingAnimation.Visible = true;

            // Places the assembly inside the 256×256 render target that PreDraw draws into.
            wingAnimation.Move(new Vector2(128, 200));

            // One spring is shared by all four motion players.
            Spring spring = new Spring(0, .25f);

            #region Motion Scripts for wing components
            MotionScript motionScriptBottom = new MotionScript();

            // Each script keeps its segment's translation and scale and varies only rotation.
            // Bottom sways 0° to -4°, centre 0° to -12°, glow 0° to -10°, and top 16° to -18°.
            // Every script returns to its first key at 12000 ms.
            motionScriptBottom.AddKey(0, wingBottom.LocalTranslation, 0, Vector2.One);
            motionScriptBottom.AddKey(6000, wingBottom.LocalTranslation, MathHelper.ToRadians(-4), Vector2.One);
            motionScriptBottom.AddKey(12000, wingBottom.LocalTranslation, MathHelper.ToRadians(0), Vector2.One);

            wingBottom.motionScipt = new MotionScriptPlayer(motionScriptBottom, spring);
            wingBottom.motionScipt.PlayCount = -1;

            MotionScript motionScriptCenter = new MotionScript();

            motionScriptCenter.AddKey(0, wingCenter.LocalTranslation, 0, Vector2.One);
            motionScriptCenter.AddKey(6000, wingCenter.LocalTranslation, MathHelper.ToRadians(-12), Vector2.One);
            motionScriptCenter.AddKey(12000, wingCenter.LocalTranslation, MathHelper.ToRadians(0), Vector2.One);

            wingCenter.motionScipt = new MotionScriptPlayer(motionScriptCenter, spring);
            wingCenter.motionScipt.PlayCount = -1;

            MotionScript motionScriptTop = new MotionScript();

            motionScriptTop.AddKey(0, wingTop.LocalTranslation, MathHelper.ToRadians(16), Vector2.One);
            motionScriptTop.AddKey(6000, wingTop.LocalTranslation, MathHelper.ToRadians(-18), Vector2.One);
            motionScriptTop.AddKey(12000, wingTop.LocalTranslation, MathHelper.ToRadians(16), Vector2.One);

            wingTop.motionScipt = new MotionScriptPlayer(motionScriptTop, spring);
            wingTop.motionScipt.PlayCount = -1;

            MotionScript motionScriptGlow = new MotionScript();

            motionScriptGlow.AddKey(0, wingGlow.LocalTranslation, 0, Vector2.One);
            motionScriptGlow.AddKey(6000, wingGlow.LocalTranslation, MathHelper.ToRadians(-10), Vector2.One);
            motionScriptGlow.AddKey(12000, wingGlow.LocalTranslation, MathHelper.ToRadians(0), Vector2.One);

            wingGlow.motionScipt = new MotionScriptPlayer(motionScriptGlow, spring);
            wingGlow.motionScipt.PlayCount = -1;
            #endregion Motion Scripts for wings
            
            SetUpCurves();

            // After 25 seconds the timer calls Hide. The timer is removed from the world and
            // advanced in Update.
            hideTimer = new Timer(25000,new Timer.Action(Hide));
            hideTimer.RemoveFromWorld();
            

            wingColor = Color.White;

            // Zero scale keeps the wing invisible until Show runs the scale-in.
            scale = Vector2.Zero;

            wingAnimation.Scale(scale);

            PreResolver.AddMethod(PreDraw);

            renderTarget = new RenderTarget2D(Game.GraphicsDevice, 256, 256, 1, SurfaceFormat.Color);
        }

        private void SetUpCurves()
        {
            PBCurve pbCurve;

            // Resting size the wing reaches after scaling in.
            float goalScale = .75f;

            #region Scale In Player
            pbCurve = new PBCurve();
            pbCurve.AddKey(new CurveKey(0,0));
            pbCurve.AddKey(new CurveKey(750, goalScale));

            scaleInPlayer = new PBCurvePlayer(pbCurve);
            scaleInPlayer.EvaluateAction = (() =>
            {
                // The players only write the scale field; PreDraw applies it to the animation
                // before drawing.
                scale = new Vector2(scaleInPlayer.Evaluate());
            });

            scaleInPlayer.ScriptCompletedEvent += delegate
            {
                // The finished player leaves the world, and Show adds it back with AddToLevel.
                scaleInPlayer.RemoveFromWorld();
            };

            scaleInPlayer.Pause();
            #endregion Scale In Player 

            #region Scale Out Player
            pbCurve = new PBCurve();
            pbCurve.AddKey(new CurveKey(0, goalScale));
            pbCurve.AddKey(new CurveKey(750, 1.25f));

            scaleOutPlayer = new PBCurvePlayer(pbCurve);
            scaleOutPlayer.EvaluateAction = (() =>
            {
                scale = new Vector2(scaleOutPlayer.Evaluate());
            });

            scaleOutPlayer.ScriptCompletedEvent += delegate
            {
                // After growing to 1.25 and fading out, the component turns itself off. Scale is
                // set back to 1, and Show resets it to 0 anyway.
                base.Visible = false;
                base.Enabled = false;
                scale = Vector2.One;
                scaleOutPlayer.RemoveFromWorld();
            };
            scaleOutPlayer.Pause();
            #endregion Scale Out Player 

            #region Fade Out Player
            ColorCurve colorCurve = new ColorCurve();
            colorCurve.AddColorKey(Color.White, 0);
            colorCurve.AddColorKey(Color.TransparentWhite, 750);

            fadeOutPlayer = new ColorCurvePlayer(colorCurve);
            fadeOutPlayer.Pause();
            fadeOutPlayer.PlayCount = 1;
            fadeOutPlayer.EvaluateAction = (() =>
            {
                // The faded colour is applied when the rendered image is drawn, not while the wing
                // is rendered into the target.
                wingColor = fadeOutPlayer.GetColor();
            });

            fadeOutPlayer.ScriptCompletedEvent += delegate
            {
                fadeOutPlayer.RemoveFromWorld();
            };
            #endregion Fade Out Player
        }
        public void Show(Vector2 coords, SpriteEffects flipMethod)
        {
            Visible = true;
            Enabled = true;
            wingColor = Color.White;
            scale = Vector2.Zero;
            wingAnimation.Scale(scale);
            scaleInPlayer.Reset();
            scaleInPlayer.Play();
            scaleInPlayer.AddToLevel(0,0);
            if (flipMethod == SpriteEffects.None)
            {
                // Example with coords (400,300): unflipped gives (255,356) and flipped gives
                // (285,356). Draw uses the image's bottom-left as the origin, so that corner lands
                // 56 px below the given point.
                displayCoords = coords - new Vector2(145, -56);
            }
            else
            {
                displayCoords = coords + new Vector2(-115, 56);
            }

            this.flipMethod = flipMethod;

            hideTimer.Reset();
            hideTimer.Resume();
        }

        public void Hide()
        {
            // Scale-out and fade both last 750 ms, so the wing finishes growing as it becomes
            // fully transparent.
            hideTimer.Reset();
            hideTimer.Pause();
            scaleInPlayer.Reset();
            scaleInPlayer.Pause();
            scaleOutPlayer.Reset();
            scaleOutPlayer.AddToLevel(0, 0);
            scaleOutPlayer.Play();
            fadeOutPlayer.Reset();
            fadeOutPlayer.Play();
            fadeOutPlayer.AddToLevel(0, 0);
        }

        public override void Update(GameTime gameTime)
        {
            if (!Enabled)
                return;

            // Only the hide timer advances here; the wing animation itself is updated inside
            // PreDraw.
            hideTimer.Update(gameTime);
            base.Update(gameTime);
        }

        public void PreDraw(GameTime gameTime)
        {
            if (!Visible)
                return;

            Set3D();

            Game.GraphicsDevice.SetRenderTarget(0, renderTarget);
            // The target is cleared to transparent so only the wing's pixels carry alpha into the
            // final blit.
            Game.GraphicsDevice.Clear(ClearOptions.Target, Color.TransparentWhite, 0f, 0);

            #region Draw Wing To Target
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
            // Immediate sort mode applies render states at once, so these blend settings set after
            // Begin take effect for the wing draws.
            Game.GraphicsDevice.RenderState.SourceBlend = Blend.One;
            Game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;


            wingAnimation.Scale(scale);
            wingAnimation.Update(gameTime);
            wingAnimation.Draw(gameTime);

            spriteBatch.End();
            #endregion Draw Wing To Target

            // The render target is unbound before GetTexture so the frame just drawn is resolved
            // into the texture.
            Game.GraphicsDevice.SetRenderTarget(0, null);

            Unset3D();

            renderedImage = renderTarget.GetTexture();
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
                return;

            // renderedImage is null until the first PreDraw while visible, and nothing is drawn
            // before then.
            if (renderedImage == null)
                return;

            #region Draw Wing 

            // The image is drawn at scale 1 with its bottom-left at displayCoords, tinted by the
            // fade colour and flipped by the method given to Show.
            spriteBatch.Draw(renderedImage, displayCoords, null, wingColor, 0, new Vector2(0, renderedImage.Height), Vector2.One, flipMethod, 1);
            #endregion
        }
    }
}
