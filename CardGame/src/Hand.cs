/*
 * Shows and hides an animated hand built from nine sprite segments. It grows in, idles through
 * looping finger motions and shrinks away, with glow sprites, a sparkle burst and a gravity value
 * that ramps up and down with the transitions. Show and Hide draw the rig directly in 2D.
 * ShowHandAsDidgerySummon instead renders the rig into a 500x500 render target in PreDraw, runs it
 * through the noise effect and draws the result on a textured quad through the supplied camera.
 * Either show path starts a 500 ms timer that makes the rig visible, and either hide path starts a
 * scheduler that ends the component at 2500 ms. Update advances the scale spring, glows and
 * particles, while curve players in the world or level feed gravity, alpha and the 3D glow through
 * tick callbacks.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace CardGame
{
    public class Hand : PBComponent
    {
        /// <summary>
        /// Shared sound manager, used only by DisplayHand to stop and start cues.
        /// </summary>
        private SoundManager sound;

        /// <summary>
        /// Loops forever between partly transparent and opaque white over a 4000 ms cycle; Update
        /// advances it every enabled frame.
        /// </summary>
        private ColorCurvePlayer glowColorCurve;

        /// <summary>
        /// handScale is the live scale, eased toward desiredScale by the spring each frame; handPos
        /// anchors the 2D rig, the glows and the sparkle system.
        /// </summary>
        private Vector2 handScale, handPos;
        /// <summary>
        /// Written only by the attractor tick callbacks: it ramps 0 to 35 over 4000 ms on a show
        /// and 35 to 0 over 2000 ms on a hide.
        /// </summary>
        private float gravity;

        #region Animation

        private CutOutAnimation handAnimation;
        private CutOutSegment
            baseHandSegment,
            baseThumbSegment,
            endThumbSegment,
            indexFingerSegment,
            baseMiddleFingerSegment,
            endMiddleFingerSegment,
            baseRingFingerSegment,
            endRingFingerSegment,
            pinkyFingerSegment;

        /// <summary>
        /// Filled by spring.CalculateForce; only element 0 is read, as the per-frame change in
        /// handScale.
        /// </summary>
        private Vector2[] springForces;
        private Spring spring;

        /// <summary>
        /// inScale is 1 and outScale 0.45; shows set desiredScale to inScale and hides set it to
        /// outScale, and handScale chases whichever is current.
        /// </summary>
        private Vector2 outScale, inScale, desiredScale;

        #endregion
        #region --------------Display---------------
        /// <summary>
        /// displayGlow is the flare drawn in 2D mode. displayGlow2 and displayGlow3 share a ring
        /// texture and spin in opposite directions. displayGlow3D is drawn over the 3D quad.
        /// </summary>
        private Sprite
            displayGlow,
            displayGlow2,
            displayGlow3,
            displayGlow3D;

        #endregion

        #region -------------- Transitions -------------
        /// <summary>
        /// Each of these players writes gravity from its tick callback and removes itself from the
        /// world when it completes.
        /// </summary>
        private PBCurvePlayer attractorIntensityIn, attractorIntensityOut;

        /// <summary>
        /// fadeCurve is handed to the sound manager to fade a cue's volume; fadeIn3DHand drives
        /// handAlpha from 0 to 1 over 2000 ms.
        /// </summary>
        private PBCurvePlayer fadeCurve, fadeIn3DHand;
        private float handAlpha;

        private ColorCurvePlayer displayGlowCurve;
        /// <summary>
        /// Sparkle emitter around the hand, used only in 2D mode; it stays frozen until Show or
        /// Hide unfreezes it.
        /// </summary>
        private DynamicParticleSystem showSystem;
        private GenericScriptPlayer glow3DPlayer;

        #endregion

        #region timing

        /// <summary>
        /// displayHand fires once, 500 ms after a show; removeHand runs the hide steps at 500 ms
        /// and 2500 ms.
        /// </summary>
        private Timer displayHand;
        private EventSchedular removeHand;

        #endregion

        #region 3D drawing

        /// <summary>
        /// Created fresh by each summon and disposed by HideHand; PreDraw draws into it only in
        /// quad mode.
        /// </summary>
        private RenderTarget2D handTarget;
        private bool isDrawingAsQuad;

        private Noise noise;

        private Effect effect;
        /// <summary>
        /// Placement of the hand quad in 3D; DrawHand3D multiplies it with the camera's
        /// view-projection.
        /// </summary>
        public Matrix WorldMatrix { get { return handWorldMatrix; } set { handWorldMatrix = value; } }

        private Camera3D camera;
        /// <summary>
        /// Selects the render path: true for the summon quad, false for the plain 2D rig.
        /// </summary>
        public bool IsDrawingAsQuad { get { return isDrawingAsQuad; } private set { isDrawingAsQuad = value; } }

        private Matrix handWorldMatrix;

        private VertexDeclaration vertexDeclaration;

        /// <summary>
        /// The summon quad's four corners and six indices, built by CreateHandQuad.
        /// </summary>
        private DalvaNo.BillboardVertexPlane[] vertices;
        private short[] indices;

        #endregion

        /// <summary>
        /// defaultSequence is the looping idle motion applied by both show paths; actionSequence is
        /// a staggered one-shot motion.
        /// </summary>
        private AnimationSequence defaultSequence, actionSequence;

        /// <summary>
        /// Milliseconds since the last show or hide. It drives ring rotation and limits sparkle
        /// updates to the first 10000 ms.
        /// </summary>
        private float time;

        /// <summary>
        /// Null until a summon has created a render target; after that it returns whatever PreDraw
        /// last wrote, which is null before the first quad-mode PreDraw.
        /// </summary>
        public Texture2D GetHandTexture { get { if (handTarget != null) { return handTexture; } return null; } }

        private Texture2D handTexture;

        public Vector2 Coords { get { return handPos; } }

        /// <summary>
        /// Current attractor strength, somewhere between 0 and 35 depending on how far the
        /// transition curves have run.
        /// </summary>
        public float GetGravity()
        {
            return gravity;
        }

        /// <summary>
        /// Starts hidden and disabled, out of the world; its owner updates and draws it by hand.
        /// </summary>
        public Hand()
        {
            Visible = false;
            Enabled = false;

            // noise is fetched with an "as" cast, so it is null if the effect registered under
            // that name is not a Noise.
            sound = SoundManager.GetSoundManager();
            noise = World.PostProcessEffects.GetEffect("Noise") as Noise;
            effect = Game.Content.Load<Effect>("Effects//BillboardedHand");
            // Built once here and reused by every DrawHand3D call.
            vertexDeclaration = new VertexDeclaration(Game.GraphicsDevice, DalvaNo.BillboardVertexPlane.VertexElements);
            handWorldMatrix = Matrix.Identity;

            // A fraction of the desired resolution; for example, 1280x720 gives (921.6, 396).
            handPos = World.WorldProperties.DesiredResolution * new Vector2(0.72f, 0.55f);
            inScale = Vector2.One;
            outScale = new Vector2(.45f);
            // Starting at outScale means the first show grows the hand from 0.45 to 1.
            desiredScale = outScale;
            handScale = outScale;
            springForces = new Vector2[2];
            spring = new Spring(0, 2.75f);

            #region Cut-out rig
            // Fingers pivot at their bottom centre, each tacked to the segment it grows from.
            handAnimation = new CutOutAnimation();
            // Segments must exist before the sequence setups below, because every motion key
            // copies the segment's LocalTranslation and only the rotation changes between keys.
            baseHandSegment = CreateSegment("BaseHand", Vector2.Zero, false);
            pinkyFingerSegment = CreateSegment("PinkyFinger", new Vector2(-60, -70), true);
            baseRingFingerSegment = CreateSegment("BaseRingFinger", new Vector2(-25, -90), true);
            endRingFingerSegment = CreateSegment("EndRingFinger", new Vector2(0, -55), true);
            baseMiddleFingerSegment = CreateSegment("BaseMiddleFinger", new Vector2(10, -95), true);
            endMiddleFingerSegment = CreateSegment("EndMiddleFinger", new Vector2(0, -60), true);
            indexFingerSegment = CreateSegment("IndexFinger", new Vector2(45, -85), true);
            baseThumbSegment = CreateSegment("BaseThumb", new Vector2(70, -10), true);
            endThumbSegment = CreateSegment("EndThumb", new Vector2(25, -35), true);

            // The end segments of the ring finger, middle finger and thumb are tacked to their
            // base segments, so those digits have two joints; the pinky and index are single
            // segments on the base hand.
            handAnimation.Tack(pinkyFingerSegment, baseHandSegment);
            handAnimation.Tack(baseRingFingerSegment, baseHandSegment);
            handAnimation.Tack(endRingFingerSegment, baseRingFingerSegment);
            handAnimation.Tack(baseMiddleFingerSegment, baseHandSegment);
            handAnimation.Tack(endMiddleFingerSegment, baseMiddleFingerSegment);
            handAnimation.Tack(indexFingerSegment, baseHandSegment);
            handAnimation.Tack(baseThumbSegment, baseHandSegment);
            handAnimation.Tack(endThumbSegment, baseThumbSegment);
            // Hidden until DisplayHand fires, even though the component itself may already be
            // visible.
            handAnimation.Visible = false;
            handAnimation.Move(handPos);

            // One spring shared by every motion player in both sequences, softer than the 2.75
            // spring used for the overall scale.
            Spring smoothSpring = new Spring(0, 0.25f);
            defaultSequence = new AnimationSequence();
            actionSequence = new AnimationSequence();
            SetUpDefaultSequence(smoothSpring);
            SetUpActionSequence(smoothSpring);
            #endregion

            #region Glows
            displayGlow = new Sprite();
            displayGlow.LoadTexture("Menu//Hand//HandGlow");
            displayGlow.CenterOrigin();
            // Starts fully transparent; UpdateTransitions overwrites its colour from
            // displayGlowCurve each frame.
            displayGlow.Color = Color.TransparentWhite;
            // The clone gets its own position 25 px below screen centre, the same spot the rings
            // move to in quad mode.
            displayGlow3D = (Sprite)displayGlow.Clone();
            displayGlow3D.Coords = World.WorldProperties.ScreenCenter + new Vector2(0, 25);

            displayGlow2 = new Sprite();
            displayGlow2.LoadTexture("Menu//Hand//HandGlowRing");
            displayGlow2.CenterOrigin();
            displayGlow3 = (Sprite)displayGlow2.Clone();
            #endregion

            #region Players
            // The glow flares as the hand appears or leaves, and fades out by 2500 ms.
            ColorCurve cc = new ColorCurve();
            cc.AddColorKey(Color.TransparentWhite, 0);
            cc.AddColorKey(Color.White, 500);
            cc.AddColorKey(Color.TransparentWhite, 2500);
            displayGlowCurve = new ColorCurvePlayer(cc);
            // Paused here; each show or hide calls Reset and Play to restart the flare.
            displayGlowCurve.Pause();

            cc = new ColorCurve();
            cc.AddColorKey(new Color(Color.White, (byte)150), 0);
            cc.AddColorKey(Color.White, 2000);
            cc.AddColorKey(new Color(Color.White, (byte)150), 4000);
            glowColorCurve = new ColorCurvePlayer(cc);
            // A PlayCount of -1 makes this player loop without end.
            glowColorCurve.PlayCount = -1;

            PBCurve curve = new PBCurve();
            curve.AddKey(new CurveKey(0, 0));
            curve.AddKey(new CurveKey(4000, 35));
            attractorIntensityIn = new PBCurvePlayer(curve);
            attractorIntensityIn.EvaluateAction = OnAttractorIntensityInTick;
            attractorIntensityIn.ScriptCompletedEvent += OnAttractorIntensityInComplete;
            // Only the show paths start this ramp, and they reset it first.
            attractorIntensityIn.Pause();

            curve = new PBCurve();
            curve.AddKey(new CurveKey(0, 35));
            curve.AddKey(new CurveKey(2000, 0));
            attractorIntensityOut = new PBCurvePlayer(curve);
            attractorIntensityOut.EvaluateAction = OnAttractorIntensityOutTick;
            attractorIntensityOut.ScriptCompletedEvent += OnAttractorIntensityOutComplete;
            // Only the hide paths start this ramp; the show paths pause it so the two never write
            // gravity together.
            attractorIntensityOut.Pause();

            // The music volume rises to full over 3000 ms; the sound manager plays it.
            curve = new PBCurve();
            curve.AddKey(new CurveKey(0, 0));
            curve.AddKey(new CurveKey(3000, 100));
            // No tick callback is attached; DisplayHand resets it and passes it to
            // sound.FadeVariable for the cue's Volume variable.
            fadeCurve = new PBCurvePlayer(curve);

            curve = new PBCurve();
            curve.AddKey(new CurveKey(0, 0));
            curve.AddKey(new CurveKey(2000, 1));
            fadeIn3DHand = new PBCurvePlayer(curve);
            fadeIn3DHand.EvaluateAction = OnFadeIn3DHandTick;
            fadeIn3DHand.ScriptCompletedEvent += () => { fadeIn3DHand.RemoveFromWorld(); };
            // Paused until a summon resets and plays it; it removes itself from the world once it
            // reaches 1.
            fadeIn3DHand.Pause();

            // Scale binds to two floats (X, Y) and Color to four (RGBA); CurveLoopType.Constant
            // holds the last key once 3000 ms is past.
            GenericScript script = new GenericScript(new CurveBinding[]
                {
                    new CurveBinding("Scale", "X,Y", ','),
                    new CurveBinding("Color", "Red,Green,Blue,Alpha", ',')
                }, CurveLoopType.Constant);
            // The 3D glow overshoots to scale 3 and full alpha at 1000 ms, then settles at scale 2
            // and alpha 0.6 by 3000 ms.
            script.AddKey("Scale", new float[] { 0f, 0f }, 0f);
            script.AddKey("Scale", new float[] { 3f, 3f }, 1000f);
            script.AddKey("Scale", new float[] { 2f, 2f }, 3000f);
            script.AddKey("Color", new float[] { 1f, 1f, 1f, 0f }, 0f);
            script.AddKey("Color", new float[] { 1f, 1f, 1f, 1f }, 1000f);
            script.AddKey("Color", new float[] { 1f, 1f, 1f, 0.6f }, 3000f);
            glow3DPlayer = new GenericScriptPlayer(script);
            glow3DPlayer.EvaluateAction = OnGlow3DTick;
            glow3DPlayer.ScriptCompletedEvent += () => { glow3DPlayer.RemoveFromWorld(); };
            glow3DPlayer.Pause();
            #endregion

            #region Particles
            // Sparkles live 1600 ms plus or minus 250, shrink to nothing and fade from light blue
            // to transparent, blended additively.
            SpriteSheetRuntime.SpriteSheet spriteSheet = Game.Content.Load<SpriteSheetRuntime.SpriteSheet>("ExplosionParticleSpriteSheet");
            ParticleParameters sparkleParams = new ParticleParameters();
            sparkleParams.startScale = new Vector2(1.5f);
            sparkleParams.scaleVariance = new Vector2(2f);
            sparkleParams.endScale = Vector2.Zero;
            sparkleParams.lifeTime = 1600;
            sparkleParams.lifetimeVariance = 250;
            sparkleParams.rotationAmt = 3f;
            sparkleParams.rotationVariance = 10f;
            sparkleParams.Blending = ParticleParameters.BlendType.Additive;
            sparkleParams.Texture = spriteSheet.Texture;
            sparkleParams.useAsSpriteSheet = true;
            sparkleParams.SourceRectangle = spriteSheet["SmallSparkleParticle"];
            sparkleParams.speed = 1f;
            sparkleParams.speedVariance = 2f;
            sparkleParams.startColor = new Color(Color.LightBlue, 255);
            sparkleParams.endColor = new Color(Color.WhiteSmoke, 0);

            showSystem = new DynamicParticleSystem(425, handPos, 0, 360, 0, ref sparkleParams, DynamicParticleSystem.Priority.LOW);
            // Emits continuously once unfrozen; UpdateTransitions freezes it again after 4000 ms.
            showSystem.IsInfinite = true;
            showSystem.FreezeSystem();
            #endregion

            #region Timing
            // The hand appears once the glow has flared.
            displayHand = new Timer(500, DisplayHand);
            // Kept paused and out of the world until a show path resumes it and adds it back.
            displayHand.Pause();
            displayHand.RemoveFromWorld();

            // After a hide: the hand vanishes at 500 ms and the component shuts down at 2500 ms,
            // when the glow is out.
            removeHand = new EventSchedular();
            removeHand.Schedule(RemoveHand, 500);
            removeHand.Schedule(HideHand, 2500);
            // Runs at the same 2500 ms mark as HideHand. It resets, pauses and removes the
            // scheduler, so each hide runs the sequence only once.
            removeHand.Schedule(() =>
            {
                removeHand.Reset();
                removeHand.IsPaused = true;
                removeHand.RemoveFromWorld();
            }, 2500);
            removeHand.RemoveFromWorld();
            #endregion

            // Registers PreDraw with the PreResolver; PreDraw does nothing unless the hand is
            // visible and in quad mode.
            PreResolver.AddMethod(PreDraw);
        }

        /// <summary>
        /// Loads Menu//Hand//&lt;name&gt;, sets the pivot at the horizontal centre and at either
        /// the bottom edge or the middle, then translates the segment by offset and adds it to the
        /// rig. For example, a 40x100 texture with pivotAtBottom gets origin (20, 100). The name is
        /// the same key the sequence setups pass to Link.
        /// </summary>
        private CutOutSegment CreateSegment(string name, Vector2 offset, bool pivotAtBottom)
        {
            Sprite sprite = new Sprite();
            sprite.LoadTexture("Menu//Hand//" + name);
            sprite.Origin = new Vector2(sprite.Texture.Width / 2f, pivotAtBottom ? sprite.Texture.Height : sprite.Texture.Height / 2f);

            CutOutSegment segment = new CutOutSegment(sprite, name);
            segment.Translate(offset);
            handAnimation.AddSegment(segment);
            return segment;
        }

        /// <summary>
        /// Builds a one-shot motion for each finger. Each finger holds a start angle until tracker
        /// and eases to rest by tracker2, and each later finger starts 250 ms and finishes 500 ms
        /// after the previous one. The base ring finger holds until 250 and settles at 4500; the
        /// end thumb holds until 1750 and settles at 7500. Each finger player plays once; the base
        /// hand loops.
        /// </summary>
        private void SetUpActionSequence(Spring smoothSpring)
        {
            float delta = 250;
            float delta2 = 500;
            float tracker = 0;
            float tracker2 = 4000;

            MotionScript script = new MotionScript();
            // The pinky has no hold key: it goes straight from -25° at 0 ms to -8° at 4000 ms.
            script.AddKey(tracker, pinkyFingerSegment.LocalTranslation, MathHelper.ToRadians(-25), Vector2.One);
            script.AddKey(tracker2, pinkyFingerSegment.LocalTranslation, MathHelper.ToRadians(-8), Vector2.One);

            MotionScriptPlayer player = new MotionScriptPlayer(script, smoothSpring);
            player.PlayCount = 1;
            actionSequence.Link("PinkyFinger", player);

            tracker += delta;
            tracker2 += delta2;

            script = new MotionScript();
            script.AddKey(0, baseRingFingerSegment.LocalTranslation, MathHelper.ToRadians(-15), Vector2.One);
            script.AddKey(tracker, baseRingFingerSegment.LocalTranslation, MathHelper.ToRadians(-15), Vector2.One);
            script.AddKey(tracker2, baseRingFingerSegment.LocalTranslation, MathHelper.ToRadians(5), Vector2.One);

            player = new MotionScriptPlayer(script, smoothSpring);
            player.PlayCount = 1;
            actionSequence.Link("BaseRingFinger", player);

            tracker += delta;
            tracker2 += delta2;

            script = new MotionScript();
            script.AddKey(0, endRingFingerSegment.LocalTranslation, MathHelper.ToRadians(-20), Vector2.One);
            script.AddKey(tracker, endRingFingerSegment.LocalTranslation, MathHelper.ToRadians(-20), Vector2.One);
            script.AddKey(tracker2, endRingFingerSegment.LocalTranslation, 0, Vector2.One);

            player = new MotionScriptPlayer(script, smoothSpring);
            player.PlayCount = 1;
            actionSequence.Link("EndRingFinger", player);

            tracker += delta;
            tracker2 += delta2;

            script = new MotionScript();
            script.AddKey(0, baseMiddleFingerSegment.LocalTranslation, MathHelper.ToRadians(-10), Vector2.One);
            script.AddKey(tracker, baseMiddleFingerSegment.LocalTranslation, MathHelper.ToRadians(-10), Vector2.One);
            script.AddKey(tracker2, baseMiddleFingerSegment.LocalTranslation, 0, Vector2.One);

            player = new MotionScriptPlayer(script, smoothSpring);
            player.PlayCount = 1;
            actionSequence.Link("BaseMiddleFinger", player);

            tracker += delta;
            tracker2 += delta2;

            script = new MotionScript();
            script.AddKey(0, endMiddleFingerSegment.LocalTranslation, MathHelper.ToRadians(-15), Vector2.One);
            script.AddKey(tracker, endMiddleFingerSegment.LocalTranslation, MathHelper.ToRadians(-15), Vector2.One);
            script.AddKey(tracker2, endMiddleFingerSegment.LocalTranslation, MathHelper.ToRadians(10), Vector2.One);

            player = new MotionScriptPlayer(script, smoothSpring);
            player.PlayCount = 1;
            actionSequence.Link("EndMiddleFinger", player);

            tracker += delta;
            tracker2 += delta2;

            script = new MotionScript();
            script.AddKey(0, indexFingerSegment.LocalTranslation, MathHelper.ToRadians(8), Vector2.One);
            script.AddKey(tracker, indexFingerSegment.LocalTranslation, MathHelper.ToRadians(8), Vector2.One);
            script.AddKey(tracker2, indexFingerSegment.LocalTranslation, 0, Vector2.One);

            player = new MotionScriptPlayer(script, smoothSpring);
            player.PlayCount = 1;
            actionSequence.Link("IndexFinger", player);

            tracker += delta;
            tracker2 += delta2;

            script = new MotionScript();
            script.AddKey(0, baseThumbSegment.LocalTranslation, MathHelper.ToRadians(18), Vector2.One);
            script.AddKey(tracker, baseThumbSegment.LocalTranslation, MathHelper.ToRadians(18), Vector2.One);
            script.AddKey(tracker2, baseThumbSegment.LocalTranslation, 0, Vector2.One);

            player = new MotionScriptPlayer(script, smoothSpring);
            player.PlayCount = 1;
            actionSequence.Link("BaseThumb", player);

            tracker += delta;
            tracker2 += delta2;

            script = new MotionScript();
            script.AddKey(0, endThumbSegment.LocalTranslation, MathHelper.ToRadians(7), Vector2.One);
            script.AddKey(tracker, endThumbSegment.LocalTranslation, MathHelper.ToRadians(7), Vector2.One);
            script.AddKey(tracker2, endThumbSegment.LocalTranslation, 0, Vector2.One);

            player = new MotionScriptPlayer(script, smoothSpring);
            player.PlayCount = 1;
            actionSequence.Link("EndThumb", player);

            // Same 26000 ms looping sway as the default sequence, so the palm moves the same way
            // under either sequence.
            script = new MotionScript();
            script.AddKey(0, baseHandSegment.LocalTranslation, 0, Vector2.One);
            script.AddKey(14000, baseHandSegment.LocalTranslation, MathHelper.ToRadians(-12), Vector2.One);
            script.AddKey(26000, baseHandSegment.LocalTranslation, MathHelper.ToRadians(0), Vector2.One);

            player = new MotionScriptPlayer(script, smoothSpring);
            player.PlayCount = -1;
            actionSequence.Link("BaseHand", player);
        }

        /// <summary>
        /// Builds the looping idle motion. Each segment rests at 0°, swings to a small angle and
        /// returns, on cycles of different lengths: 10000 ms for the pinky, 12000 for the ring
        /// finger, 14000 for the middle finger, 16000 for the index, 18000 for the thumb and 26000
        /// for the palm. The unequal periods keep the fingers from moving in step.
        /// </summary>
        private void SetUpDefaultSequence(Spring smoothSpring)
        {
            MotionScript motion = new MotionScript(); 
            motion.AddKey(0, pinkyFingerSegment.LocalTranslation, 0, Vector2.One);
            motion.AddKey(6000, pinkyFingerSegment.LocalTranslation, MathHelper.ToRadians(-24), Vector2.One);
            motion.AddKey(10000, pinkyFingerSegment.LocalTranslation, MathHelper.ToRadians(0), Vector2.One);

            MotionScriptPlayer player = new MotionScriptPlayer(motion, smoothSpring);
            player.PlayCount = -1;
            defaultSequence.Link("PinkyFinger", player);

            motion = new MotionScript();
            motion.AddKey(0, endRingFingerSegment.LocalTranslation, 0, Vector2.One);
            motion.AddKey(4000, endRingFingerSegment.LocalTranslation, 0, Vector2.One);
            motion.AddKey(8000, endRingFingerSegment.LocalTranslation, MathHelper.ToRadians(-20), Vector2.One);
            motion.AddKey(12000, endRingFingerSegment.LocalTranslation, MathHelper.ToRadians(0), Vector2.One);


            player = new MotionScriptPlayer(motion, smoothSpring);
            player.PlayCount = -1;
            defaultSequence.Link("EndRingFinger", player);

            motion = new MotionScript();
            motion.AddKey(0, baseRingFingerSegment.LocalTranslation, 0, Vector2.One);
            motion.AddKey(3500, baseRingFingerSegment.LocalTranslation, 0, Vector2.One);
            motion.AddKey(8000, baseRingFingerSegment.LocalTranslation, MathHelper.ToRadians(-5), Vector2.One);
            motion.AddKey(12000, baseRingFingerSegment.LocalTranslation, MathHelper.ToRadians(0), Vector2.One);


            player = new MotionScriptPlayer(motion, smoothSpring);
            player.PlayCount = -1;
            defaultSequence.Link("BaseRingFinger", player);

            motion = new MotionScript();
            motion.AddKey(0, baseMiddleFingerSegment.LocalTranslation, 0, Vector2.One);
            motion.AddKey(4500, baseMiddleFingerSegment.LocalTranslation, 0, Vector2.One);
            motion.AddKey(10000, baseMiddleFingerSegment.LocalTranslation, MathHelper.ToRadians(-5), Vector2.One);
            motion.AddKey(14000, baseMiddleFingerSegment.LocalTranslation, MathHelper.ToRadians(0), Vector2.One);

            player = new MotionScriptPlayer(motion, smoothSpring);
            player.PlayCount = -1;
            defaultSequence.Link("BaseMiddleFinger", player);

            motion = new MotionScript();
            motion.AddKey(0, endMiddleFingerSegment.LocalTranslation, 0, Vector2.One);
            motion.AddKey(4500, endMiddleFingerSegment.LocalTranslation, 0, Vector2.One);
            motion.AddKey(10000, endMiddleFingerSegment.LocalTranslation, MathHelper.ToRadians(-15), Vector2.One);
            motion.AddKey(14000, endMiddleFingerSegment.LocalTranslation, MathHelper.ToRadians(0), Vector2.One);

            player = new MotionScriptPlayer(motion, smoothSpring);
            player.PlayCount = -1;
            defaultSequence.Link("EndMiddleFinger", player);

            motion = new MotionScript();
            motion.AddKey(0, indexFingerSegment.LocalTranslation, 0, Vector2.One);
            motion.AddKey(5500, indexFingerSegment.LocalTranslation, 0, Vector2.One);
            motion.AddKey(12000, indexFingerSegment.LocalTranslation, MathHelper.ToRadians(8), Vector2.One);
            motion.AddKey(16000, indexFingerSegment.LocalTranslation, MathHelper.ToRadians(0), Vector2.One);

            player = new MotionScriptPlayer(motion, smoothSpring);
            player.PlayCount = -1;
            defaultSequence.Link("IndexFinger", player);

            motion = new MotionScript();
            motion.AddKey(0, endThumbSegment.LocalTranslation, 0, Vector2.One);
            motion.AddKey(6500, endThumbSegment.LocalTranslation, 0, Vector2.One);
            motion.AddKey(14000, endThumbSegment.LocalTranslation, MathHelper.ToRadians(7), Vector2.One);
            motion.AddKey(18000, endThumbSegment.LocalTranslation, 0, Vector2.One);

            player = new MotionScriptPlayer(motion, smoothSpring);
            player.PlayCount = -1;
            defaultSequence.Link("EndThumb", player);

            motion = new MotionScript();
            motion.AddKey(0, baseThumbSegment.LocalTranslation, 0, Vector2.One);
            motion.AddKey(7000, baseThumbSegment.LocalTranslation, 0, Vector2.One);
            motion.AddKey(14000, baseThumbSegment.LocalTranslation, MathHelper.ToRadians(18), Vector2.One);
            motion.AddKey(18000, baseThumbSegment.LocalTranslation, MathHelper.ToRadians(0), Vector2.One);

            player = new MotionScriptPlayer(motion, smoothSpring);
            player.PlayCount = -1;
            defaultSequence.Link("BaseThumb", player);

            motion = new MotionScript();
            motion.AddKey(0, baseHandSegment.LocalTranslation, 0, Vector2.One);
            motion.AddKey(14000, baseHandSegment.LocalTranslation, MathHelper.ToRadians(-12), Vector2.One);
            motion.AddKey(26000, baseHandSegment.LocalTranslation, MathHelper.ToRadians(0), Vector2.One);

            player = new MotionScriptPlayer(motion, smoothSpring);
            player.PlayCount = -1;
            defaultSequence.Link("BaseHand", player);
        }

        /// <summary>
        /// Timer callback 500 ms after a show. It resets, pauses and removes the timer so it fires
        /// once, then makes the rig visible.
        /// </summary>
        private void DisplayHand()
        {
            displayHand.Reset();
            displayHand.Pause();
            displayHand.RemoveFromWorld();

            handAnimation.Visible = true;

            QuoteDisplayer quote = (QuoteDisplayer)Game.Services.GetService(typeof(QuoteDisplayer));
            // The cues change only when the QuoteDisplayer service exists and is not in the world;
            // otherwise the rig appears silently.
            if (quote != null && !quote.IsInWorld)
            {
                sound.StopAllInstancesOf("Heaven", AudioStopOptions.Immediate);
                sound.StopAllInstancesOf("DidgeryChant", AudioStopOptions.Immediate);
                sound.PlaySound("DidgeryHandShow");
                sound.PlaySound("DidgeryChant");

                // Only the 2D path fades in the Heaven cue: its Volume starts at 0 and fadeCurve
                // raises it to 100 over 3000 ms.
                if (!isDrawingAsQuad)
                {
                    fadeCurve.Reset();
                    Cue c = sound.PlaySound("Heaven");
                    c.SetVariable("Volume", 0);
                    sound.FadeVariable("Heaven", "Volume", fadeCurve);
                }
            }
        }

        /// <summary>
        /// Runs 500 ms after a hide. It hides only the rig; the component stays enabled, so the
        /// glow flare keeps playing until HideHand at 2500 ms.
        /// </summary>
        private void RemoveHand()
        {
            handAnimation.Visible = false;
        }

        /// <summary>
        /// Moves the rig's root by coords and stores the new anchor; in 2D mode UpdateTransitions
        /// also moves the rig to handPos every frame.
        /// </summary>
        public void SetCoords(Vector2 coords)
        {
            handPos = coords;
            handAnimation.GetMasterParent().Translate(coords);
        }

        /// <summary>
        /// Starts quad mode. It resets the scale, alpha and 3D glow, starts the reveal timer, glow
        /// flare, gravity ramp, 3D glow script and alpha fade, builds the quad and a new render
        /// target, and applies the idle sequence. Its players are added with AddToLevel(1, 0),
        /// unlike Show, which adds to the world. The sparkle system is not started on this path.
        /// </summary>
        public void ShowHandAsDidgerySummon(Camera3D camera)
        {
            Visible = true;
            Enabled = true;

            this.camera = camera;

            inScale = Vector2.One;
            outScale = new Vector2(.45f);

            desiredScale = inScale;
            handScale = outScale;

            handAlpha = 0;

            displayGlow3D.Color = Color.TransparentWhite;
            // The 3D glow starts invisible and at zero scale; OnGlow3DTick grows it from there.
            displayGlow3D.Scale = Vector2.Zero;

            time = 0;

            displayHand.Resume();
            displayHand.AddToWorld();

            desiredScale = inScale;

            displayGlowCurve.Reset();
            displayGlowCurve.Play();

            attractorIntensityOut.Pause();

            attractorIntensityIn.Reset();
            attractorIntensityIn.Play();
            attractorIntensityIn.AddToLevel(1, 0);
            
            glow3DPlayer.Reset();
            glow3DPlayer.Play();
            glow3DPlayer.AddToLevel(1, 0);

            fadeIn3DHand.Reset();
            fadeIn3DHand.Play();
            fadeIn3DHand.AddToLevel(1, 0);

            CreateHandQuad();

            // 500x500 to match the aspect ratio used in CreateHandQuad; HideHand disposes it after
            // the next hide.
            handTarget = new RenderTarget2D(Game.GraphicsDevice, 500, 500, 1, SurfaceFormat.Color);

           IsDrawingAsQuad = true;

            handAnimation.ApplyAnimation(defaultSequence);
        }

        /// <summary>
        /// Reverses a summon: the scale target drops to outScale, the gravity ramp switches from in
        /// to out, the glow flares again, and removeHand is restarted on level 1 to hide the rig at
        /// 500 ms and shut down at 2500 ms.
        /// </summary>
        public void HideDidgeySummonHand()
        {
            desiredScale = outScale;

            attractorIntensityIn.Pause();
            
            attractorIntensityOut.Reset();
            attractorIntensityOut.Play();
            attractorIntensityOut.AddToLevel(1, 0);

            time = 0;

            removeHand.Reset();
            removeHand.IsPaused = false;
            removeHand.AddToLevel(1,0);

            displayGlowCurve.Reset();
            displayGlowCurve.Play();
        }

        /// <summary>
        /// Starts 2D mode, mirroring the summon setup but without the render target. It also places
        /// and restarts the sparkle system around handPos.
        /// </summary>
        public void Show()
        {
            Visible = true;
            Enabled = true;

            IsDrawingAsQuad = false;

            inScale = Vector2.One;
            outScale = new Vector2(.45f);

            desiredScale = inScale;
            handScale = outScale;

            time = 0;

            displayHand.Resume();
            displayHand.AddToWorld();

            desiredScale = inScale;

            displayGlowCurve.Reset();
            displayGlowCurve.Play();

            attractorIntensityOut.Pause();
            attractorIntensityOut.RemoveFromWorld();

            attractorIntensityIn.Reset();
            attractorIntensityIn.Play();
            attractorIntensityIn.AddToWorld();
            
            showSystem.Coords = handPos;
            showSystem.DrawOrder = 25000;
            // The sparkle bounds start 150 px left of and above handPos and span 275x225; with
            // handPos (921.6, 396) they start at (771, 246), because the cast truncates.
            Rectangle r = new Rectangle();
            r.X = (int)(handPos.X - 150);
            r.Y = (int)(handPos.Y - 150);
            r.Width = 275;
            r.Height = 225;
            showSystem.SetParticleBounds(r);
            showSystem.UnFreeze();
            // Unfreezing and then resetting restarts the emission from scratch on each show.
            showSystem.Reset();

            handAnimation.ApplyAnimation(defaultSequence);
        }

        /// <summary>
        /// 2D counterpart of HideDidgeySummonHand, using level 0. It unfreezes the sparkles again;
        /// because time restarts at 0, they emit for another 4000 ms.
        /// </summary>
        public void Hide()
        {
            desiredScale = outScale;

            attractorIntensityIn.Pause();
            attractorIntensityIn.RemoveFromWorld();
            
            attractorIntensityOut.Reset();
            attractorIntensityOut.Play();
            attractorIntensityOut.AddToLevel(0, 0);

            showSystem.UnFreeze();

            time = 0;

            removeHand.IsPaused = false;
            removeHand.Reset();
            // IsPaused is cleared before Reset here, while the summon hide resets first; both
            // leave the scheduler running from 0.
            removeHand.AddToLevel(0, 0);

            displayGlowCurve.Reset();
            displayGlowCurve.Play();
        }

        /// <summary>
        /// Final hide step at 2500 ms. Disabling the component makes Update and Draw return early;
        /// the target is disposed only if it exists and is not already disposed, and the component
        /// drops out of quad mode.
        /// </summary>
        private void HideHand()
        {
            Visible = false;
            Enabled = false;

            if (handTarget != null && !handTarget.IsDisposed)
                handTarget.Dispose();

            isDrawingAsQuad = false;
        }

        /// <summary>
        /// Builds a camera-facing plane at z = 1000 with half-extent 500, so it spans -500 to 500
        /// in x and y. Texture coordinates run from (0,0) at the top-left to (1,1) at the
        /// bottom-right. The six indices form triangles 0-1-2 and 2-3-0.
        /// </summary>
        private void CreateHandQuad()
        {
            // 500 / 500 is integer division and gives 1, so height equals width.
            float aspectRatio = 500 / 500;

            float width = 500;
            float height = width / aspectRatio;
            Vector2 corner = new Vector2(width, height);

            Vector3 normal = new Vector3(0, 0, 0);

            int index = 0;
            int z = 1000;
            vertices = new DalvaNo.BillboardVertexPlane[4];
            vertices[index++] = new DalvaNo.BillboardVertexPlane(
                new Vector3(-corner.X, corner.Y, z), normal, new Vector2(0, 0));

            vertices[index++] = new DalvaNo.BillboardVertexPlane(
                new Vector3(corner.X, corner.Y, z), normal, new Vector2(1, 0));
            vertices[index++] = new DalvaNo.BillboardVertexPlane(
                new Vector3(corner.X, -corner.Y, z), normal, new Vector2(1, 1));
            vertices[index++] = new DalvaNo.BillboardVertexPlane(
                new Vector3(-corner.X, -corner.Y, z), normal, new Vector2(0, 1));

            int i = 0;
            //indices
            this.indices = new short[6];
            indices[i++] = 0;
            indices[i++] = 1;
            indices[i++] = 2;
            indices[i++] = 2;
            indices[i++] = 3;
            indices[i++] = 0;
        }

        private void UpdateTransitions(GameTime gameTime)
        {
            // Frames with zero elapsed time are skipped, so the division by gameTime.ms() below
            // never runs with zero.
            if (gameTime.ms() == 0)
                return;

            time += gameTime.ElapsedGameTime.Milliseconds;

            displayGlowCurve.Update(gameTime);
            displayGlow.Coords = handPos;
            displayGlow.Color = displayGlowCurve.GetColor();

            // The rings are re-derived from displayGlow and handScale every frame, so they grow
            // and shrink with the hand.
            displayGlow2.Coords = displayGlow.Coords;
            displayGlow2.Scale = handScale;

            displayGlow3.Coords = displayGlow2.Coords;
            displayGlow3.Scale = handScale;
            // In quad mode the rings move to screen centre plus 25 px and fade with handAlpha. The
            // extra 0.25 is added after Scale was reset from handScale, so it does not accumulate:
            // handScale 1 gives 1.25.
            if (isDrawingAsQuad)
            {
                Vector2 position = World.WorldProperties.ScreenCenter + new Vector2(0, 25);
                displayGlow2.Color = new Color(Color.White, handAlpha);
                displayGlow2.Coords = position;
                displayGlow2.Scale += new Vector2(.25f);

                displayGlow3.Color = new Color(Color.White, handAlpha);
                displayGlow3.Coords = position;
                displayGlow3.Scale += new Vector2(.25f);
            }
            
            // The rotation amount grows with time; at time 2000 ms delta is 30, and the two rings
            // turn by equal and opposite amounts.
            float delta = 15 * time / 1000;
            displayGlow2.Rotate(delta);
            displayGlow3.Rotate(-delta);
            spring.CalculateForce(handScale, desiredScale, ref springForces);

            // The spring force is divided by the frame's milliseconds; on a 16 ms frame handScale
            // moves by one sixteenth of the force.
            handScale += springForces[0] / gameTime.ms();
            handAnimation.Scale(handScale);
            // In 2D mode the rig sits at handPos on screen; in quad mode it is placed at (200,
            // 100), where PreDraw renders it into the target.
            if (!IsDrawingAsQuad)
            {
                handAnimation.Move(handPos);
            }
            else
            {
                handAnimation.Move(new Vector2(200, 100));
            }

            // Sparkles update only during the first 10000 ms after a show or hide, and are frozen
            // on every frame after 4000 ms, so emission stops but live particles keep moving.
            if (time < 10000)
            {
                if (time > 4000)
                {
                    showSystem.FreezeSystem();
                }
                showSystem.Update(gameTime);
            }
        }

        /// <summary>
        /// Does nothing while disabled. Transitions run before the rig update, so the rig animates
        /// at this frame's scale and position.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (!Enabled)
                return;

            UpdateTransitions(gameTime);

            glowColorCurve.Update(gameTime);

            handAnimation.Update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// Quad mode only. It renders the rig into handTarget cleared to transparent black,
        /// switches back to the back buffer, and passes the target's texture through the noise
        /// effect at intensity 0.30. The result becomes handTexture for DrawHand3D.
        /// </summary>
        private void PreDraw(GameTime gameTime)
        {
            if (!Visible)
                return;

            if (!IsDrawingAsQuad)
                return;

            Game.GraphicsDevice.SetRenderTarget(0, handTarget);
            Game.GraphicsDevice.Clear(Color.TransparentBlack);
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);

            // With Immediate sort mode, blend states set after Begin still apply to the draws that
            // follow; One/InverseSourceAlpha blends the sprites as premultiplied alpha.
            Game.GraphicsDevice.RenderState.SourceBlend = Blend.One;
            Game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            handAnimation.Draw(gameTime);


            spriteBatch.End();
            Game.GraphicsDevice.SetRenderTarget(0, null);


            noise.NoiseIntensity = .30f;
            handTexture = noise.ApplyEffect(gameTime, handTarget.GetTexture(), handTarget);
        }

        /// <summary>
        /// Draws the spinning rings whenever the rig is visible, then either the 2D rig with its
        /// sparkles or the textured quad. Draw calls this only in quad mode, so the 2D branch runs
        /// only when another caller invokes it.
        /// </summary>
        public void Draw3D(GameTime gameTime)
        {
            if (!Visible)
                return;

            if (handAnimation.Visible)
            {
                spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None, Camera.GetResolutionIndependentScale());

                displayGlow2.Draw(gameTime);
                displayGlow3.Draw(gameTime);

                spriteBatch.End();
            }

            if (!isDrawingAsQuad)
            {
                if (handAnimation.Visible)
                {
                    spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None,
                        Camera.GetResolutionIndependentScale());

                    Game.GraphicsDevice.RenderState.SourceBlend = Blend.One;
                    Game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

                    handAnimation.Draw(gameTime);
                    spriteBatch.End();

                    if (time < 10000)
                    {
                        showSystem.Draw(gameTime);
                    }
                }
            }
            else
            {
                DrawHand3D(gameTime);
            }
        }

        /// <summary>
        /// Binds the noise-processed hand texture to slot 0 and feeds the effect the
        /// world-view-projection, the camera's position and up vector, and handAlpha. The parameter
        /// names must match the BillboardedHand effect.
        /// </summary>
        private void DrawHand3D(GameTime gameTime)
        {
            Game.GraphicsDevice.Textures[0] = handTexture;
            
            Matrix worldViewProj = handWorldMatrix * camera.GetViewProj();

            effect.Parameters["WorldViewProj"].SetValue(worldViewProj);
            effect.Parameters["CameraPos"].SetValue(camera.CurrentTransform.position);
            effect.Parameters["CamUp"].SetValue(camera.UpVector);
            effect.Parameters["Alpha"].SetValue(handAlpha);

            RenderState renderState = Game.GraphicsDevice.RenderState;
            // Culling is off so the quad shows from either side; depth testing and writing are on,
            // and blending treats the texture as premultiplied alpha.
            renderState.CullMode = CullMode.None;
            renderState.DepthBufferEnable = true;
            renderState.DepthBufferWriteEnable = true;
            renderState.AlphaBlendEnable = true;
            renderState.SourceBlend = Blend.One;
            renderState.DestinationBlend = Blend.InverseSourceAlpha;

            Game.GraphicsDevice.VertexDeclaration = vertexDeclaration;

            effect.CurrentTechnique = effect.Techniques[0];
            effect.Begin();
            for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
            {
                effect.CurrentTechnique.Passes[j].Begin();
                // Four vertices and two triangles, matching the arrays built by CreateHandQuad.
                Game.GraphicsDevice.DrawUserIndexedPrimitives
                    <DalvaNo.BillboardVertexPlane>
                    (PrimitiveType.TriangleList, vertices, 0,
                    4, indices, 0, 2);

                effect.CurrentTechnique.Passes[j].End();
            }
            effect.End();
            
            // The 3D glow is drawn afterwards with additive blending and without the
            // resolution-independent scale used for the rings.
            spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None);

            displayGlow3D.Draw(gameTime);

            spriteBatch.End();
        }

        /// <summary>
        /// In 2D mode this draws only the flare; the rig and rings then come from an outside call
        /// to Draw3D. In quad mode Draw3D runs between Set3D and Unset3D.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
                return;

            if (!IsDrawingAsQuad)
            {
                displayGlow.Draw(gameTime);

            }
            else
            {
                Set3D();
                Draw3D(gameTime);
                Unset3D();
            }
            base.Draw(gameTime);
        }

        #region Transition Complete and Tick Events

        /// <summary>
        /// The show paths pause the out-ramp and the hide paths pause the in-ramp, so only one of
        /// these two callbacks writes gravity at a time.
        /// </summary>
        private void OnAttractorIntensityInTick()
        {
            gravity = attractorIntensityIn.Evaluate();
        }

        /// <summary>
        /// Removing the player stops its ticks; gravity keeps the last value written.
        /// </summary>
        private void OnAttractorIntensityInComplete()
        {
            attractorIntensityIn.RemoveFromWorld();
        }

        private void OnAttractorIntensityOutTick()
        {
            gravity = attractorIntensityOut.Evaluate();
        }

        private void OnAttractorIntensityOutComplete()
        {
            attractorIntensityOut.RemoveFromWorld();
        }

        /// <summary>
        /// handAlpha feeds the shader's Alpha parameter and the rings' colour in quad mode.
        /// </summary>
        private void OnFadeIn3DHandTick()
        {
            handAlpha = fadeIn3DHand.Evaluate();
        }

        /// <summary>
        /// The converters turn the two floats bound to Scale into a Vector2 and the four floats
        /// bound to Color into a Color.
        /// </summary>
        private void OnGlow3DTick()
        {
            displayGlow3D.Scale = glow3DPlayer.Evaluate<Vector2>("Scale", Converters.ConvertToVector2);
            displayGlow3D.Color = glow3DPlayer.Evaluate<Color>("Color", Converters.ConvertToColor);
        }

        #endregion
    }
}
