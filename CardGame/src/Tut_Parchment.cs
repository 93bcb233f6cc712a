/*
 * Animated parchment scroll that unrolls, bobs and rolls back up. Show starts a fade-in and
 * rollDownTimer; when that timer fires, the bottom scroll's target drops 490 below rest and
 * beginIdleTimer starts a looping bob. Update springs the bottom scroll and the whole composite
 * toward their desired positions and stretches a stencil rectangle to follow the bottom scroll.
 * PreDraw, hooked to PreResolver, draws the top scroll, the stencil-clipped parchment, the bottom
 * scroll into a render target. Draw then blits that texture once, tinted by parchmentColor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using PixelBurst_Core;

namespace CardGame
{
    public class Tut_Parchment : PBComponent
    {
        private SoundManager sound;

        private Sprite topScroll;
        private Sprite bottomScroll;
        private Sprite scrollShadow;

        private Sprite parchment;

        private Sprite stencil;

        /// <summary>
        /// The word to draw onto the parchment.
        /// </summary>
        private PBComponent commandment;

        /// <summary>
        /// While playing, idle supplies desiredRollToCoords; fadeIn and fadeOut supply
        /// parchmentColor.
        /// </summary>
        private MotionScriptPlayer idle;
        private ColorCurvePlayer fadeIn;
        private ColorCurvePlayer fadeOut;

        /// <summary>
        /// PreDraw composes every sprite into this surface and Draw tints it once, so the fade
        /// alpha applies to the finished image rather than to each overlapping sprite. targetCoords
        /// is where that image is drawn.
        /// </summary>
        private RenderTarget2D target;
        private Vector2 targetCoords;
        private Vector2 desiredTargetCoords;

        /// <summary>
        /// The location to that the bottom scroll should roll to (i.e. the desiredCoords for it).
        /// </summary>
        private Vector2 desiredRollToCoords;

        /// <summary>
        /// Rolled-up rest position of the bottom scroll, just under the top scroll; the unrolled
        /// target is this plus 490 down.
        /// </summary>
        private Vector2 defaultRollCoords;

        private Spring spring;
        /// <summary>
        /// Output buffer for Spring.CalculateForce; only element 0 is read.
        /// </summary>
        private Vector2[] springForces;

        private Timer rollDownTimer;
        private Timer beginIdleTimer;

        private Texture2D texture;

        private Color parchmentColor;

        public Tut_Parchment()
            : base()
        {
            Game game = PBComponent.Game;

            sound = SoundManager.GetSoundManager();

            // Alpha 0 makes PreDraw skip all rendering until a fade-in raises it.
            parchmentColor = Color.TransparentWhite;

            parchment = new Sprite();
            parchment.Texture = game.Content.Load<Texture2D>("Menu/Tutorial/Parchment_Background");
            parchment.Origin = new Vector2(parchment.Texture.Width / 2, parchment.Texture.Height / 2);
            parchment.Coords = World.WorldProperties.DesiredResolution / 2f - new Vector2(0, 25);

            topScroll = new Sprite();
            topScroll.Texture = game.Content.Load<Texture2D>("Menu/Tutorial/Parchment_TopScroll");
            topScroll.Origin = new Vector2(topScroll.Texture.Width / 2, topScroll.Texture.Height / 2);
            // Y puts the top scroll's upper edge on the parchment's upper edge; X sits 30 left of
            // screen centre.
            topScroll.Coords = new Vector2((World.WorldProperties.DesiredResolution.X / 2f) - 30, parchment.Coords.Y - parchment.Origin.Y + topScroll.Origin.Y);

            bottomScroll = new Sprite();
            // The top-scroll texture is reused, flipped both ways, with its centre placed on the
            // top scroll's lower edge, 20 right of centre.
            bottomScroll.Texture = game.Content.Load<Texture2D>("Menu/Tutorial/Parchment_TopScroll");
            bottomScroll.SpriteMirror = SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically;
            bottomScroll.Origin = new Vector2(bottomScroll.Texture.Width / 2, bottomScroll.Texture.Height / 2);
            bottomScroll.Coords = new Vector2((World.WorldProperties.DesiredResolution.X / 2f) + 20, topScroll.Coords.Y + topScroll.Origin.Y);
            defaultRollCoords = bottomScroll.Coords;

            scrollShadow = new Sprite();
            scrollShadow.LoadTexture("Menu//Tutorial//ParchmentShadow");
            scrollShadow.CenterOrigin();
            scrollShadow.Scale = new Vector2(470, 1);
            scrollShadow.Coords = bottomScroll.Coords - new Vector2(bottomScroll.Origin.X, 0);
            

            commandment = new Sprite();
            // Empty placeholder until SetComponent supplies the real content, 40 below the
            // parchment's centre.
            commandment.Coords = parchment.Coords + new Vector2(0, 40);

            //Set up stencil
            Rectangle sRect = new Rectangle();
            // The mask starts at the top scroll's top-left corner and is as wide as it; Update
            // recomputes the height each frame. The 1x1 white texture is stretched over the
            // rectangle because UseRectScale is set.
            sRect.X = (int)(topScroll.Coords.X - topScroll.Origin.X);
            sRect.Y = (int)(topScroll.Coords.Y - topScroll.Origin.Y);
            sRect.Width = topScroll.RectangleCoords.Width;
            sRect.Height = (int)(bottomScroll.Coords.Y - topScroll.Coords.Y);
            Texture2D stencilTexture = new Texture2D(game.GraphicsDevice, 1, 1);
            stencilTexture.SetData<Color>(new Color[] { Color.White });
            stencil = new Sprite();
            stencil.Texture = stencilTexture;
            stencil.RectangleCoords = sRect;
            stencil.UseRectScale = true;

            //Set up render target
            target = PixelBurst_Core.World.WorldProperties.CreateUniqueRenderTarget();
            
            springForces = new Vector2[2];
            spring = new Spring(0, 0.75f);

            // The composite starts 105 above its resting offset and springs down to zero.
            targetCoords = Vector2.Zero - new Vector2(0, 105);
            desiredTargetCoords = Vector2.Zero;

            // The closure reads beginIdleTimer when it fires, not when it is created, so that
            // field being assigned below is fine.
            rollDownTimer = new Timer(475, () =>
            {
                sound.PlaySound("ParchmentUnroll3");
                desiredRollToCoords = defaultRollCoords + new Vector2(0, 490);
                beginIdleTimer.Reset();
                beginIdleTimer.Resume();
            }, 1);
            rollDownTimer.Pause();

            // The bob starts 2250 after the roll-down, so the spring-driven unroll plays before
            // idle takes over desiredRollToCoords.
            beginIdleTimer = new Timer(2250, () =>
            {
                idle.Reset();
                idle.Play();
            }, 1);
            beginIdleTimer.Pause();

            SetUpCurves();

            // PreDraw runs through PreResolver rather than from Draw; Draw only uses the texture
            // the latest PreDraw produced.
            PreResolver.AddMethod(delegate(GameTime gameTime)
            {
                PreDraw(gameTime);
            });
        }

        /// <summary>
        /// Sets up the various curves.
        /// </summary>
        private void SetUpCurves()
        {
            // The bob is centred on the same unrolled point rollDownTimer targets: it rises 35 by
            // 4000 and returns by 8000.
            Vector2 idlePan = bottomScroll.Coords + new Vector2(0, 490);
            MotionScript idleScript = new MotionScript();
            idleScript = new MotionScript();
            idleScript.AddKey(0, idlePan, 0, Vector2.One);
            idleScript.AddKey(4000, idlePan - new Vector2(0, 35), 0, Vector2.One);
            idleScript.AddKey(8000, idlePan, 0, Vector2.One);
            idle = new MotionScriptPlayer(idleScript);
            idle.PlayCount = -1;
            idle.Pause();

            ColorCurve colorIn = new ColorCurve();
            colorIn.AddColorKey(Color.TransparentWhite, 0);
            colorIn.AddColorKey(Color.White, 1500);
            fadeIn = new ColorCurvePlayer(colorIn);
            fadeIn.ScriptCompletedEvent += delegate
            {
                // Pins full opacity once the fade-in ends.
                parchmentColor = Color.White;
            };
            fadeIn.Pause();

            ColorCurve colorOut = new ColorCurve();
            colorOut.AddColorKey(Color.White, 0);
            colorOut.AddColorKey(Color.TransparentWhite, 1500);
            fadeOut = new ColorCurvePlayer(colorOut);
            fadeOut.Pause();
        }

        /// <summary>
        /// The component to draw onto the parchment. Recommended to be a text field.
        /// </summary>
        /// <param name="component"></param>
        public void SetComponent(PBComponent component)
        {
            commandment = component;
            commandment.Coords = parchment.Coords + new Vector2(0, 40);
        }

        public void Show()
        {
            // fadeOut is paused so it cannot overwrite the fade-in colour in Update; the bottom
            // scroll then snaps straight to rest instead of springing there.
            fadeOut.Pause();
            fadeIn.Reset();
            fadeIn.Play();

            idle.Reset();
            idle.Pause();
            rollDownTimer.Reset();
            rollDownTimer.Resume();

            bottomScroll.Coords = defaultRollCoords;
            desiredRollToCoords = defaultRollCoords;

            targetCoords = Vector2.Zero - new Vector2(0, 105);
            desiredTargetCoords = Vector2.Zero;
        }

        public void Hide()
        {
            // Rolls the scroll back up and slides the composite up 105 while fading out.
            sound.PlaySound("ParchmentUnroll2");

            idle.Reset();
            idle.Pause();
            beginIdleTimer.Reset();
            beginIdleTimer.Pause();

            desiredRollToCoords = defaultRollCoords;
            desiredTargetCoords = Vector2.Zero - new Vector2(0, 105);

            fadeOut.Reset();
            fadeOut.Play();
        }

        public override void Update(GameTime gameTime)
        {
            fadeIn.Update(gameTime);
            fadeOut.Update(gameTime);
            idle.Update(gameTime);

            if (!fadeIn.IsPaused) { parchmentColor = fadeIn.GetColor(); }
            // fadeOut is checked second, so it wins if both players are running.
            if (!fadeOut.IsPaused) { parchmentColor = fadeOut.GetColor(); }

            if (!idle.IsPaused) { desiredRollToCoords = idle.GetPan(); }

            // springForces is shared by both springs, so element 0 must be applied before the
            // second CalculateForce call overwrites it; the step is divided by the frame's elapsed
            // milliseconds.
            spring.CalculateForce(bottomScroll.Coords, desiredRollToCoords, ref springForces);
            bottomScroll.Coords += springForces[0] / gameTime.ElapsedGameTime.Milliseconds;

            spring.CalculateForce(targetCoords, desiredTargetCoords, ref springForces);
            targetCoords += springForces[0] / gameTime.ElapsedGameTime.Milliseconds;


            scrollShadow.Rotation = MathHelper.ToRadians(2);
            // The shadow trails 15 above the bottom scroll's centre, 8 in from the parchment's
            // left edge, tilted 2 degrees.
            scrollShadow.Coords = new Vector2(parchment.Coords.X - parchment.Origin.X + 8, bottomScroll.Coords.Y - 15);

            //Change the stencil sprite size


            Rectangle sRect = stencil.RectangleCoords;
            // With scroll texture height h at rest, the bottom centre is h/2 below the top centre,
            // giving height h, which covers just the top scroll; unrolled by 490, the height
            // becomes h + 490, reaching the bottom scroll's lower edge.
            sRect.Height = (int)(bottomScroll.Coords.Y - topScroll.Coords.Y) + bottomScroll.Texture.Height / 2;
            stencil.RectangleCoords = sRect;

            commandment.Update(gameTime);
            base.Update(gameTime);
        }

        /// <summary>
        /// Draws the frontmost object with stencilling.
        /// </summary>
        /// <param name="gameTime"></param>
        private void DrawStencil(GameTime gameTime)
        {
            // The first pass writes stencil value 1 under the mask with colour writes off. The
            // second pass draws only where the stencil equals 1, clipping the parchment, content
            // and shadow to the unrolled area. The stencil is then disabled and cleared to 0 for
            // the next frame.
            RenderState renderState = PBComponent.Game.GraphicsDevice.RenderState;

            //Draw the stencil sprite first
            renderState.StencilEnable = true;
            renderState.ColorWriteChannels = ColorWriteChannels.None;
            renderState.ReferenceStencil = 1;
            renderState.StencilPass = StencilOperation.Replace;
            renderState.StencilFunction = CompareFunction.Always;
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            stencil.Draw(gameTime);
            spriteBatch.End();

            //Draw the parchment sprite
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            renderState.ReferenceStencil = 1;
            renderState.ColorWriteChannels = ColorWriteChannels.All;
            renderState.StencilFunction = CompareFunction.Equal;
            renderState.SourceBlend = Blend.One;
            renderState.DestinationBlend = Blend.InverseSourceAlpha;
            parchment.Draw(gameTime);
            commandment.Draw(gameTime);
            scrollShadow.Draw(gameTime);
            spriteBatch.End();

            renderState.StencilEnable = false;

            Game.GraphicsDevice.Clear(ClearOptions.Stencil, Color.Black, 0.0f, 0);
        }

        public void PreDraw(GameTime gameTime)
        {
            // Skipped whenever parchmentColor is fully transparent, as before the first Show.
            if (parchmentColor.A == 0) { return; }

            Game.GraphicsDevice.SetRenderTarget(0, target);
            // Cleared to transparent so everything outside the scroll stays see-through when
            // blitted.
            Game.GraphicsDevice.Clear(ClearOptions.Target, Color.TransparentWhite, 0.0f, 0);


            //Draw the front scroll
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);

            Game.GraphicsDevice.RenderState.SourceBlend = Blend.One;
            Game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            topScroll.Draw(gameTime);

            spriteBatch.End();

            // Order matters: the top scroll first, then the clipped parchment, then the bottom
            // scroll over the parchment's lower edge.
            DrawStencil(gameTime);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);

            Game.GraphicsDevice.RenderState.SourceBlend = Blend.One;
            Game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            bottomScroll.Draw(gameTime);

            spriteBatch.End();

            Game.GraphicsDevice.SetRenderTarget(0, null);

            texture = target.GetTexture();
        }

        public override void Draw(GameTime gameTime)
        {
            // Null until a PreDraw has run with visible alpha.
            if(texture == null) { return; }

            Set3D();
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, Camera.GetResolutionIndependentScale());
       
            spriteBatch.Draw(texture, targetCoords, parchmentColor);

            spriteBatch.End();
            Unset3D();
            base.Draw(gameTime);
        }
    }
}
