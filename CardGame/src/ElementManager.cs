/*
 * Tracks a harmony score, capped at 99999, and four suit elements (heart, spade, diamond, club)
 * arranged around a central mantle sprite. Card plays come in through the chain methods. Each one
 * is appended to a chain, valued by the game screen's move manager, scaled by a multiplier, and
 * added to Harmony and to the matching element's charge. Every unpaused Update first drains each
 * element by the loss rate computed on the previous frame. It then drains Harmony toward a floor
 * set by the average element charge and recomputes that loss rate. OutOfCashEvent is raised
 * whenever Harmony falls below 1. Bindings flags suspend loss or gain, Show and Hide run the fade
 * and motion players, and Draw layers the mantle, a stencil-masked element pass and the particles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpriteSheetRuntime;
using PixelBurst_Core;
using static PixelBurst_Core.NorMap2D;
namespace CardGame
{
    public class ElementManager : PBComponent
    {
        /// <summary>
        /// Degrees per second. Update adds ToRadians(currentMantleRotSpeed) scaled by frame seconds
        /// to the background's rotation.
        /// </summary>
        readonly float MAX_MANTLE_ROT_SPEED = 15;
        /// <summary>
        /// Upper bound enforced by the Harmony setter. The setter has no lower bound, so callers
        /// clamp to 0 themselves.
        /// </summary>
        private const float MAX_HARMONY = 99999;
        /// <summary>
        /// Starting value of baseDecreaseRate. LevelUp recomputes the rate from this constant, not
        /// from the current rate.
        /// </summary>
        private const float INITIAL_INFLATION_RATE = 0.001f;
        /// <summary>
        /// Serves as the starting harmony and as the time key at which the fadeIn curve reaches
        /// full white.
        /// </summary>
        private const float INITIAL_HARMONY = 1000f;
        /// <summary>
        /// Weight of the average charge (or of 1 when any element is broken) in harmonyLossRate.
        /// </summary>
        private const float DEFAULT_TAX_CEIL = 0.0075f;
        /// <summary>
        /// Starting period of the multiplier decay timer. It is also the end key of both the
        /// fadeOut curve and the hide motion script.
        /// </summary>
        private const float MULTIPLIER_REDUCTION_TIME = 500;
        /// <summary>
        /// LevelUp adds 3.5 per call to a start of 8. After 17 level-ups the rate is 67.5, and the
        /// 18th would give 71, which is clamped to 70.
        /// </summary>
        private const float LOSS_ELEMENT_RATE_CAP = 70.0f;
        private const float INITIAL_LOSS_ELEMENT_RATE = 8f;

        #region Member Variables
        /// <summary>
        /// A set bit means that action is suspended. BindElementLoss stops the per-frame drain and
        /// BindElementGain stops cards feeding elements. BindAll is 7.
        /// </summary>
        [Flags]
        public enum Bindings
        {
            Nothing = 0,
            BindElementLoss = 1 << 0, //1
            BindElementGain = 1 << 1, //2
            BindDidgerySummon = 1 << 2, //4
            BindAll = BindElementLoss | BindElementGain | BindDidgerySummon,
        }

        GameScreen gameScreen;
        InputManager input;
        SoundManager sound;

        /// <summary>
        /// The three helpers below are built in the constructor, and the first takes the game
        /// screen while the other two take this manager.
        /// </summary>
        WarningScreen warningScreen;
        HarmonyManager harmonyManager;
        DidgerySummonPreparer summonPreparer;
        /// <summary>
        /// Refilled every frame with the integer harmony and handed to harmonyText.
        /// </summary>
        StringBuilder harmonyBuilder = new StringBuilder();

        /// <summary>
        /// Set each unbound frame by lerping from 0 to the maximum by the average element charge.
        /// Show starts it at half the maximum.
        /// </summary>
        float currentMantleRotSpeed;
        /// <summary>
        /// Base term of harmonyLossRate. Reset restores it, LevelUp rescales it by level, and
        /// WeakenCurse lowers it by 5%.
        /// </summary>
        private float baseDecreaseRate;
        /// <summary>
        /// Scales the harmony drain. It grows 3.5 per level, is capped at 70, and WeakenCurse
        /// lowers it by 5%.
        /// </summary>
        private float lossElementRate;
        private float taxCeil;
        private float harmonyLevel;
        /// <summary>
        /// Snapshot of Harmony taken by LevelUp. Hide and Reset put it back to the initial value.
        /// </summary>
        private float startingHarmony;
        /// <summary>
        /// Amount taken from each element's charge per frame. RecalculateHarmony computes it, and
        /// the next frame's UpdateElements uses it. SetLossRate can overwrite it, but only until
        /// the next unbound recompute.
        /// </summary>
        private float harmonyLossRate;

        /// <summary>
        /// Records which font is loaded so UpdateTextSize only swaps fonts when the threshold is
        /// crossed.
        /// </summary>
        bool usingSmallText;

        //EVENTS
        public delegate void OutOfCash();
        /// <summary>
        /// Raised from RecalculateHarmony when Harmony falls below 1 while element loss is not
        /// bound.
        /// </summary>
        public event OutOfCash OutOfCashEvent;


        //Modifiers
        Timer reduceMultiplierTimer;
        /// <summary>
        /// Target alpha for mantleGlow, from 0 to 75. Each chained card adds 25, and the target
        /// decays 25 per second.
        /// </summary>
        float desiredGlow;
        /// <summary>
        /// Scales card worth. It grows by chain.Count / 4 per chained card, and the decay timer
        /// lowers it by 1 per tick.
        /// </summary>
        float multiplier;
        /// <summary>
        /// Sum of payouts since the last FinalizeScore, which reports it and zeroes it.
        /// </summary>
        float totalPayout;

        /// <summary>
        /// Cards of the current chain, including Bridge and Portal cards but never ParchmentCard.
        /// The move manager values the latest card against this list.
        /// </summary>
        List<Card> chain;

        //elements
        Element heart;
        Element spade;
        Element diamond;
        Element club;

        /// <summary>
        /// Shows the four elements in turn when the mantle appears and then removes itself. Show
        /// resets it and adds it back.
        /// </summary>
        EventSchedular elementDisplaySchedular;
        Sprite rotatingBackground;
        Sprite harmonyGlassBottom;
        Sprite harmonyGlassTop;
        Sprite elementMantle;
        Sprite mantleGlow;
        Text harmonyText;
        PBCurvePlayer bonusCurve;
        DynamicParticleSystem bonusParticles;
        /// <summary>
        /// A single spring shared by the text colour, the text alpha and the glow alpha
        /// calculations.
        /// </summary>
        Spring mantleGlowSpring;
        ColorCurvePlayer fadeIn;
        ColorCurvePlayer fadeOut;
        MotionScriptPlayer appearPlayer;
        MotionScriptPlayer hidePlayer;
        /// <summary>
        /// Pairs the mantle with its normal map. It is registered with the NorMap2D effect in Show
        /// and removed in Hide.
        /// </summary>
        NorMapSprite lightMap;
        /// <summary>
        /// Mirrors the mantle's position, scale and rotation each frame through UpdateNorSprite.
        /// </summary>
        Sprite norSprite;

        //PROPERTIES
        public DidgerySummonPreparer DidgerySummonPreparer
        {
            get { return summonPreparer; }
        }
        public Vector2 SacredMantleCoords
        {
            get { return elementMantle.Coords; }
        }
        public float Harmony
        {
            get { return harmonyLevel; }
            // Only clamps upward, so 100000 becomes 99999. Negative values pass through, and the
            // callers that subtract clamp them to 0 themselves.
            private set
            {
                if (value > MAX_HARMONY)
                    value = MAX_HARMONY;
                harmonyLevel = value;
            }
        }
        /// <summary>
        /// Harmony as it stood when the current level began, or the initial value after Hide and
        /// Reset.
        /// </summary>
        public float GetStartingHarmony
        {
            get { return startingHarmony; }
        }
        /// <summary>
        /// The per-frame element loss last computed or set.
        /// </summary>
        public float GetLossRate
        {
            get { return harmonyLossRate; }
        }
        public GameScreen GameScreen
        {
            get { return gameScreen; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The mantle must be built first, because the glass sprites, the elements and the harmony
        /// text position all derive from its Coords. The constructor leaves the decay timer, the
        /// curves and the particles paused or frozen until Show, FinalizeScore or GiveBonus starts
        /// them.
        /// </summary>
        public ElementManager(GameScreen gameScreen)
        {
            this.gameScreen = gameScreen;
            sound = SoundManager.GetSoundManager();
            input = InputManager.GetInputManager();


            Harmony = INITIAL_HARMONY;
            startingHarmony = Harmony;
            baseDecreaseRate = INITIAL_INFLATION_RATE;
            taxCeil = DEFAULT_TAX_CEIL;
            lossElementRate = INITIAL_LOSS_ELEMENT_RATE;
            multiplier = 1;
            chain = new List<Card>(20);


            ContentManager content = Game.Content;
            SpriteSheet sheet = content.Load<SpriteSheet>("GameSpriteSheet");

            elementMantle = new Sprite();
            elementMantle.Texture = sheet.Texture;
            elementMantle.SourceRectangle = sheet["ElementMantle3"];
            elementMantle.Origin = new Vector2(
                elementMantle.SourceRectangle.Value.Width / 2,
                elementMantle.SourceRectangle.Value.Height / 2
                );

            // Places the mantle at 82% of the width and 25% of the height of the desired
            // resolution.
            elementMantle.Coords = WorldProperties.DesiredResolution * new Vector2(0.82f, 0.25f);

            norSprite = new Sprite();
            norSprite.LoadTexture("NorMaps//ElementMantle3_Nor");
            norSprite.CenterOrigin();

            lightMap = new NorMapSprite(elementMantle, norSprite);


            rotatingBackground = new Sprite();
            rotatingBackground.Texture = sheet.Texture;
            rotatingBackground.SourceRectangle = sheet["ElementMantle2_Background"];
            // Centres the origin using the sheet's size for the frame.
            rotatingBackground.Origin = sheet.GetSize("ElementMantle2_Background") / 2;
            rotatingBackground.Coords = elementMantle.Coords;

            harmonyGlassBottom = new Sprite();
            harmonyGlassBottom.Texture = sheet.Texture;
            harmonyGlassBottom.SourceRectangle = sheet["GlassBase"];
            harmonyGlassBottom.Origin = new Vector2(
                harmonyGlassBottom.SourceRectangle.Value.Width / 2,
                harmonyGlassBottom.SourceRectangle.Value.Height / 2
                );
            harmonyGlassBottom.Coords = elementMantle.Coords;
            // The glass scales of 0.84 here and 1.1 below are base values. The appear animation
            // adds the mantle's scale change on top of them.
            harmonyGlassBottom.Scale = new Vector2(0.84f);

            harmonyGlassTop = new Sprite();
            harmonyGlassTop.Texture = sheet.Texture;
            harmonyGlassTop.SourceRectangle = sheet["GlassTop"];
            harmonyGlassTop.Origin = new Vector2(
                harmonyGlassTop.SourceRectangle.Value.Width / 2,
                harmonyGlassTop.SourceRectangle.Value.Height / 2
                );
            harmonyGlassTop.Coords = harmonyGlassBottom.Coords;
            harmonyGlassTop.Scale = new Vector2(1.1f);

            mantleGlow = new Sprite();
            mantleGlow.Texture = sheet.Texture;
            mantleGlow.SourceRectangle = sheet["ElementMantleBrighten"];
            mantleGlow.Origin = new Vector2(
                mantleGlow.SourceRectangle.Value.Width / 2,
                mantleGlow.SourceRectangle.Value.Height / 2
                );
            mantleGlow.Coords = WorldProperties.DesiredResolution * new Vector2(0.82f, 0.25f);
            // Starts fully transparent. UpdateDesiredGlowColor raises its alpha when cards are
            // chained.
            mantleGlow.Color = Color.TransparentWhite;
            mantleGlowSpring = new Spring(0, 2.95f);

            // Elements sit about 80 pixels from the mantle centre: heart below (+y), spade to the
            // left, diamond above and club to the right.
            float particlesOffset = 80;
            heart = new Element(this, Element.ElementType.Heart, elementMantle.Coords + new Vector2(1, particlesOffset + 2), elementMantle.Coords);
            spade = new Element(this, Element.ElementType.Spade, elementMantle.Coords - new Vector2(particlesOffset, 0), elementMantle.Coords);
            diamond = new Element(this, Element.ElementType.Diamond, elementMantle.Coords - new Vector2(0, particlesOffset - 2), elementMantle.Coords);
            club = new Element(this, Element.ElementType.Club, elementMantle.Coords + new Vector2(particlesOffset, 0), elementMantle.Coords);
            // All four elements feed the same handlers, so the manager keeps totals across
            // elements rather than per suit.
            heart.BrokenEvent += BrokenEvent;
            heart.RestoredEvent += RestoredEvent;
            heart.InDangerEvent += InDangerEvent;
            heart.OutOfDangerEvent += OutOfDangerEvent;
            heart.PerfectHarmonyGainedEvent += ReachedPerfectHarmony;
            heart.PerfectHarmonyLostEvent += LostPerfectHarmony;

            spade.BrokenEvent += BrokenEvent;
            spade.RestoredEvent += RestoredEvent;
            spade.InDangerEvent += InDangerEvent;
            spade.OutOfDangerEvent += OutOfDangerEvent;
            spade.PerfectHarmonyGainedEvent += ReachedPerfectHarmony;
            spade.PerfectHarmonyLostEvent += LostPerfectHarmony;

            diamond.BrokenEvent += BrokenEvent;
            diamond.RestoredEvent += RestoredEvent;
            diamond.InDangerEvent += InDangerEvent;
            diamond.OutOfDangerEvent += OutOfDangerEvent;
            diamond.PerfectHarmonyGainedEvent += ReachedPerfectHarmony;
            diamond.PerfectHarmonyLostEvent += LostPerfectHarmony;

            club.BrokenEvent += BrokenEvent;
            club.RestoredEvent += RestoredEvent;
            club.InDangerEvent += InDangerEvent;
            club.OutOfDangerEvent += OutOfDangerEvent;
            club.PerfectHarmonyGainedEvent += ReachedPerfectHarmony;
            club.PerfectHarmonyLostEvent += LostPerfectHarmony;

            SpriteFont font = GameFonts.GetFont("UnsteadyOversteer");
            // Starts empty and transparent. UpdateText drives its colour and alpha, and
            // RecalculateHarmony fills its text.
            harmonyText = new Text("", font, Vector2.Zero, Vector2.One, 0, Color.TransparentBlack);
            harmonyText.AutoCenterOrigin = true;


            warningScreen = new WarningScreen(gameScreen);
            harmonyManager = new HarmonyManager(this);
            summonPreparer = new DidgerySummonPreparer(this);

            // Once running, the timer calls ReduceMultiplier each period. It stays paused and out
            // of the world until FinalizeScore resumes it and adds it to the level.
            reduceMultiplierTimer = new Timer(MULTIPLIER_REDUCTION_TIME, ReduceMultiplier);
            reduceMultiplierTimer.Pause();
            reduceMultiplierTimer.RemoveFromWorld();

            #region Particle System
            SpriteSheet particleSheet = Game.Content.Load<SpriteSheet>("ExplosionParticleSpriteSheet");
            ParticleParameters pp = new ParticleParameters();
            pp.startScale = new Vector2(1f);
            pp.scaleVariance = new Vector2(0.2f);
            pp.endScale = Vector2.Zero;
            pp.lifeTime = 1550;
            pp.lifetimeVariance = 800f;
            pp.rotationAmt = 3;
            pp.rotationVariance = 5;
            pp.Blending = ParticleParameters.BlendType.Sparkle;
            pp.Texture = particleSheet.Texture;
            pp.useAsSpriteSheet = true;
            pp.SourceRectangle = particleSheet["SolarParticleSparkle"];
            pp.speed = 0.75f;
            pp.speedVariance = 0.15f;
            pp.startColor = new Color(Color.LightBlue, 255);
            pp.endColor = new Color(Color.Purple, 0);

            // Frozen until GiveBonus unfreezes it and bursts its full particle count at the glass.
            bonusParticles = new DynamicParticleSystem(225, Vector2.Zero, 0, 360, 0, ref pp, DynamicParticleSystem.Priority.Priority_6);
            Rectangle rect = harmonyGlassTop.SourceRectangle.Value;
            rect.X -= (int)harmonyGlassTop.Origin.X;
            rect.Y -= (int)harmonyGlassTop.Origin.Y;
            bonusParticles.SetParticleBounds(rect);
            bonusParticles.FreezeSystem();
            #endregion

            // The last entry removes the scheduler from the world after the element reveals.
            elementDisplaySchedular = new EventSchedular();
            elementDisplaySchedular.Schedule(() => heart.Show(), 850);
            elementDisplaySchedular.Schedule(() => diamond.Show(), 850);
            elementDisplaySchedular.Schedule(() => spade.Show(), 850);
            elementDisplaySchedular.Schedule(() => club.Show(), 850);
            elementDisplaySchedular.Schedule(() => elementDisplaySchedular.RemoveFromWorld(), 2250);

            SetUpCurves();
        }
        #endregion

        /// <summary>
        /// Builds five players, and each is left paused until Show, Hide or GiveBonus starts it.
        /// fadeIn goes from transparent to white over 1000 units and fadeOut from white to
        /// transparent over 500. appearPlayer scales from 1.15 to 1 over 1000, hidePlayer rotates
        /// to -45 degrees over 500, and bonusCurve pops the text scale 1 → 1.15 → 1 over 150.
        /// </summary>
        private void SetUpCurves()
        {
            ColorCurve curve = new ColorCurve();
            curve.AddColorKey(Color.TransparentWhite, 0);
            curve.AddColorKey(Color.White, INITIAL_HARMONY);
            fadeIn = new ColorCurvePlayer(curve);
            fadeIn.Pause();
            // When the fade-in finishes, the mantle is forced to full white and the harmony text
            // starts fading in by targeting alpha 1.
            fadeIn.ScriptCompletedEvent += () =>
                {
                    elementMantle.Color = Color.White;
                    desiredTextAlpha = 1;
                };

            curve = new ColorCurve();
            curve.AddColorKey(Color.White, 0);
            curve.AddColorKey(Color.TransparentWhite, MULTIPLIER_REDUCTION_TIME);
            fadeOut = new ColorCurvePlayer(curve);
            fadeOut.Pause();

            // Shared by both motion players.
            Spring spring = new Spring(0.0f, 1.85f);
            // Output buffer for the colour spring in UpdateText. Index 0 holds the value applied
            // to currentColor.
            springVecs = new Vector3[2];


            MotionScript scalePlayscript = new MotionScript();
            scalePlayscript.AddKey(
                0,
                Vector2.Zero,
                0,
                new Vector2(1.15f)
                );
            scalePlayscript.AddKey(
                1000,
                Vector2.Zero,
                0,
                new Vector2(1)
                );

            appearPlayer = new MotionScriptPlayer(scalePlayscript, spring);

            appearPlayer.Pause();

            // Applies only the change in mantle scale to the glass sprites, so they keep their own
            // base scales of 0.84 and 1.1. If the mantle goes from 1 to 1.15, the top glass goes
            // from 1.1 to 1.25. When the mantle ends where it began, the glass returns to 1.1.
            appearPlayer.EvaluateAction = () =>
                {
                    Vector2 scaleBefore = elementMantle.Scale;
                    elementMantle.Rotation = appearPlayer.GetRotation();
                    elementMantle.Scale = appearPlayer.GetScale();
                    Vector2 diff = elementMantle.Scale - scaleBefore;

                    harmonyGlassTop.Scale += diff;
                    harmonyGlassTop.Rotation = elementMantle.Rotation;
                    harmonyGlassBottom.Scale += diff;
                    harmonyGlassBottom.Rotation = elementMantle.Rotation;
                };

            // Removes itself on completion so it stops updating until Show adds it back.
            appearPlayer.ScriptCompletedEvent += () =>
                {
                    appearPlayer.RemoveFromWorld();
                };

            scalePlayscript = new MotionScript();
            scalePlayscript.AddKey(0,
                Vector2.Zero,
                0,
                Vector2.One
                );
            scalePlayscript.AddKey(
                MULTIPLIER_REDUCTION_TIME,
                Vector2.Zero,
                MathHelper.ToRadians(-45),
                new Vector2(1.05f)
                );
            hidePlayer = new MotionScriptPlayer(scalePlayscript, spring);

            hidePlayer.Pause();
            // Only rotation is applied here, so the script's 1.05 scale key has no effect on the
            // mantle.
            hidePlayer.EvaluateAction = () =>
            {
                elementMantle.Rotation = hidePlayer.GetRotation();
            };

            hidePlayer.ScriptCompletedEvent += () =>
                {
                    hidePlayer.RemoveFromWorld();
                };

            PBCurve scaleCurve = new PBCurve();
            scaleCurve.AddKey(new CurveKey(0, 1));
            scaleCurve.AddKey(new CurveKey(100, 1.15f));
            scaleCurve.AddKey(new CurveKey(150, 1));

            bonusCurve = new PBCurvePlayer(scaleCurve);
            // Drives only the harmony text's scale, giving the bonus pop.
            bonusCurve.EvaluateAction = () =>
                {
                    harmonyText.Scale = new Vector2(bonusCurve.Evaluate());
                };
            bonusCurve.ScriptCompletedEvent += () =>
                {
                    bonusCurve.RemoveFromWorld();
                };
            bonusCurve.Pause();
        }
        #region Events
        /// <summary>
        /// Broken and restored elements raise or lower the unbalance count kept by harmonyManager.
        /// </summary>
        private void BrokenEvent()
        {
            harmonyManager.IncrementUnbalance();
        }
        private void RestoredEvent()
        {
            harmonyManager.DecrementUnbalance();
        }
        /// <summary>
        /// Danger and recovery step the warning screen's level up and down.
        /// </summary>
        private void InDangerEvent()
        {
            warningScreen.IncrementWarningLevel();
        }
        private void OutOfDangerEvent()
        {
            warningScreen.DecrementWarningLevel();
        }
        /// <summary>
        /// Clears the warning level in one step rather than decrementing it.
        /// </summary>
        public void HideWarningScreen()
        {
            warningScreen.ResetWarningLevel();
        }


        /// <summary>
        /// Number of elements currently in perfect harmony, kept in 0..4. Show and LevelUp zero it.
        /// </summary>
        int perfectElements = 0;
        /// <summary>
        /// The summon notification appears when the count first reaches 4. Extra gains are clamped
        /// so the count stays at 4.
        /// </summary>
        private void ReachedPerfectHarmony()
        {
            perfectElements++;
            if (perfectElements == 4)
                summonPreparer.ShowNotification();
            if (perfectElements > 4)
                perfectElements = 4;
        }
        /// <summary>
        /// The notification hides when the count drops from 4 to 3. The count is clamped at 0.
        /// </summary>
        private void LostPerfectHarmony()
        {
            perfectElements--;
            if (perfectElements == 3)
                summonPreparer.HideNotification();
            if (perfectElements < 0)
                perfectElements = 0;
        }
        /// <summary>
        /// Uses the smallest loss ratio of the four elements, so the text reddens only when every
        /// element is losing. A minimum of 0.25 gives RGB (0.25, 0, 0) between black and red.
        /// </summary>
        private void FindFadeToColor()
        {
            float value = float.MaxValue;
            value = MathHelper.Min(value, heart.HarmonyLossRatio);
            value = MathHelper.Min(value, spade.HarmonyLossRatio);
            value = MathHelper.Min(value, diamond.HarmonyLossRatio);
            value = MathHelper.Min(value, club.HarmonyLossRatio);

            desiredColor = Vector3.Lerp(
                Color.Black.ToVector3(),
                Color.Red.ToVector3(),
                value
                );
        }
        /// <summary>
        /// Each tick lowers the timer's limit by 25 while it is above 50 (500, 475, …, 50) and
        /// lowers the multiplier by 1. When the multiplier drops below 1 it is clamped to 1, and
        /// the timer is paused, reset to 500 and removed. For example, 2.5 goes to 1.5, then to
        /// 0.5, which is clamped to 1 and stops the timer.
        /// </summary>
        private void ReduceMultiplier()
        {
            if (reduceMultiplierTimer.TimeLimit > 50)
                reduceMultiplierTimer.TimeLimit -= 25;
            multiplier--;

            if (multiplier < 1)
            {
                multiplier = 1;
                reduceMultiplierTimer.Pause();
                reduceMultiplierTimer.Reset();
                reduceMultiplierTimer.TimeLimit = MULTIPLIER_REDUCTION_TIME;
                reduceMultiplierTimer.RemoveFromWorld();
            }
        }
        #endregion
        #region User Interaction

        Bindings bindStatus;
        /// <summary>
        /// Assigns the whole flag set, replacing earlier bindings, whereas UnBind clears only the
        /// given bits.
        /// </summary>
        public void Bind(Bindings bindings)
        {
            bindStatus = bindings;
        }
        public void UnBind(Bindings bindings)
        {
            bindStatus &= ~bindings;
        }
        //flags state the actions that are bound
        public bool IsBound(Bindings bindings)
        {
            // True only when every requested bit is set. IsBound(Nothing) is always true.
            return ((bindStatus & bindings) == bindings);
        }
        /// <summary>
        /// Adds the bonus through the clamped setter, replays the text pop from the start, and
        /// bursts every particle at the glass top.
        /// </summary>
        public void GiveBonus(float bonusAmt)
        {
            Harmony += bonusAmt;
            bonusCurve.Reset();
            bonusCurve.Play();
            bonusCurve.AddToLevel();

            bonusParticles.UnFreeze();
            bonusParticles.Burst(harmonyGlassTop.Coords, bonusParticles.ParticleCount);
        }
        public void IncreaseChainMultiplier(float amtToAdd)
        {
            multiplier += amtToAdd;
        }
        /// <summary>
        /// The next unbound RecalculateHarmony overwrites this value.
        /// </summary>
        public void SetLossRate(float rate)
        {
            harmonyLossRate = rate;
        }
        /// <summary>
        /// Skipped entirely while BindElementGain is set. Suits other than the four element suits
        /// reach the default case and are ignored.
        /// </summary>
        private void AddCardToElement(int faceValue, Card.CardSuite suite)
        {
            if((bindStatus & Bindings.BindElementGain) != Bindings.BindElementGain)
            switch (suite)
            {
                case Card.CardSuite.Heart:
                    heart.IncreaseHarmony(faceValue, multiplier);
                    break;
                case Card.CardSuite.Diamond:
                    diamond.IncreaseHarmony(faceValue, multiplier);
                    break;
                case Card.CardSuite.Spade:
                    spade.IncreaseHarmony(faceValue, multiplier);
                    break;
                case Card.CardSuite.Club:
                    club.IncreaseHarmony(faceValue, multiplier);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Parchment cards are ignored entirely. Bridge and Portal cards join the chain but pay
        /// nothing. The remaining cards pay the move manager's worth times the multiplier, and the
        /// element of the last playable card receives the worth. The multiplier grows only after
        /// the payout, so each card pays at the previous value. For example, worth 5 at multiplier
        /// 1.5 pays 7.5, and with 2 cards in the chain the multiplier then becomes 2.0.
        /// </summary>
        public void SubtlyAddCardValueToHarmonyChain(Card card)
        {
            if (card is ParchmentCard)
                return;

            chain.Add(card);

            if (card.Suite == Card.CardSuite.Bridge || card.Suite == Card.CardSuite.Portal)
                return;

            if (chain.Count >= 2)
            {
                // A Guardian card just before this one releases a wing on the matching element.
                // Heart and club wings are mirrored horizontally.
                if (chain[chain.Count - 2].Suite == Card.CardSuite.Guardian)
                {
                    switch (card.Suite)
                    {
                        case Card.CardSuite.Heart:
                            heart.ReleaseGuardianWing(SpriteEffects.FlipHorizontally);
                            break;
                        case Card.CardSuite.Spade:
                            spade.ReleaseGuardianWing(SpriteEffects.None);
                            break;
                        case Card.CardSuite.Diamond:
                            diamond.ReleaseGuardianWing(SpriteEffects.None);
                            break;
                        case Card.CardSuite.Club:
                            club.ReleaseGuardianWing(SpriteEffects.FlipHorizontally);
                            break;
                        default:
                            break;
                    }
                }
            }

            // Values the newest card, at index Count - 1, against the whole chain.
            int worth = gameScreen.GetMoveManager.DiscoverWorthOfCard(chain.Count - 1, chain);
            Card lastCard = gameScreen.GetMoveManager.FindLastPlayableCard(chain);

            float payout = worth * multiplier;
            totalPayout += payout;
            // The increments are 0.25, 0.5, 0.75 and 1.0 for chain lengths 1 to 4, so a four-card
            // chain adds 2.5 in total.
            IncreaseChainMultiplier(chain.Count / 4.0f);
            Harmony += payout;

            // Each card brightens the glow by 25, up to 75.
            desiredGlow += 25;
            if (desiredGlow > 75)
                desiredGlow = 75;

            // Special cards still pay harmony but do not charge an element.
            if (card.IsSpecial)
                return;

            AddCardToElement(worth, lastCard.Suite);
        }
        /// <summary>
        /// Drops the chain without reporting totalPayout, which keeps accumulating until
        /// FinalizeScore.
        /// </summary>
        public void ClearPendingChain()
        {
            chain.Clear();
        }
        /// <summary>
        /// Resetting and pausing the decay timer holds the multiplier while the chain continues.
        /// FinalizeScore resumes the timer.
        /// </summary>
        public void AddCardValueToHarmonyChain(Card card)
        {
            SubtlyAddCardValueToHarmonyChain(card);
            sound.PlaySound("GainMoney");

            reduceMultiplierTimer.Reset();
            reduceMultiplierTimer.Pause();
        }
        /// <summary>
        /// Bypasses the chain and the elements and pays (face value + 1) times the multiplier. Face
        /// value 4 at multiplier 2 pays 10, and that amount also counts toward totalPayout.
        /// </summary>
        public void AddRawValue(Card card)
        {
            if (card.IsSpecial)
                return;

            float amt = (card.FaceValue + 1) * multiplier;
            totalPayout += amt;
            Harmony += amt;
        }
        /// <summary>
        /// Removes the raw face value without the multiplier and floors Harmony at 0.
        /// </summary>
        public void SubtractCardValueFromHarmonyChain(Card card)
        {
            if (card.IsSpecial)
                return;

            Harmony -= card.FaceValue;
            if (Harmony < 0)
                Harmony = 0;
        }
        public void AllowAllModifiers()
        {
            heart.AreStatusModifiersEnabled = true;
            spade.AreStatusModifiersEnabled = true;
            diamond.AreStatusModifiersEnabled = true;
            club.AreStatusModifiersEnabled = true;
        }
        public void DisableAllModifiers()
        {
            heart.AreStatusModifiersEnabled = false;
            spade.AreStatusModifiersEnabled = false;
            diamond.AreStatusModifiersEnabled = false;
            club.AreStatusModifiersEnabled = false;
        }
        /// <summary>
        /// Reports the chain's total as a candidate largest payout and then starts the multiplier
        /// decay. The multiplier itself is not reset here and falls one step per tick.
        /// </summary>
        public void FinalizeScore()
        {
            gameScreen.GetLocalStats.localStats.TrySetLargestPayout(totalPayout);
            chain.Clear();
            totalPayout = 0;
            reduceMultiplierTimer.Reset();
            reduceMultiplierTimer.Resume();
            reduceMultiplierTimer.AddToLevel();
        }
        #endregion


        #region Start / Stop
        /// <summary>
        /// Prepares the mantle to appear. It zeroes glow, text alpha, colour and perfect count,
        /// starts the appear and fade-in players, and registers the light map. It leaves Harmony
        /// alone, which Hide and Reset restore.
        /// </summary>
        public void Show()
        {
            glowAlpha = 0;
            desiredGlow = 0;

            elementDisplaySchedular.Reset();
            elementDisplaySchedular.IsPaused = false;
            elementDisplaySchedular.AddToLevel();


            currentTextAlpha = 0;
            desiredTextAlpha = 0;
            currentColor = Color.TransparentWhite.ToVector3();
            perfectElements = 0;
            warningScreen.AddToLevel();

            appearPlayer.Reset();
            appearPlayer.Play();
            appearPlayer.AddToLevel();

            fadeIn.Reset();
            fadeIn.Play();

            rotatingBackground.Color = Color.TransparentWhite;
            elementMantle.Color = Color.TransparentWhite;
            harmonyGlassBottom.Color = Color.TransparentWhite;
            harmonyGlassTop.Color = Color.TransparentWhite;
            // Half speed until the first unbound RecalculateHarmony derives the speed from the
            // average charge.
            currentMantleRotSpeed = MAX_MANTLE_ROT_SPEED / 2;


            // Hide removes the same sprite, so Show and Hide calls need to pair up.
            PostProcessEffects.GetEffect<NorMap2D>().AddSprite(lightMap);
        }
        /// <summary>
        /// Restores harmony and elements to their starting state and starts the hide rotation and
        /// fade-out. fadeIn is paused so its completion cannot later set desiredTextAlpha back to
        /// 1.
        /// </summary>
        public void Hide()
        {
            chain.Clear();

            startingHarmony = INITIAL_HARMONY;
            Harmony = INITIAL_HARMONY;
            harmonyText.TextString = "";
            desiredTextAlpha = 0;
            desiredGlow = 0;

            heart.Reset();
            spade.Reset();
            diamond.Reset();
            club.Reset();
            heart.Hide();
            spade.Hide();
            diamond.Hide();
            club.Hide();

            warningScreen.ResetWarningLevel();
            harmonyManager.SetUnbalance(0);
            warningScreen.RemoveFromWorld();


            hidePlayer.Reset();
            hidePlayer.Play();
            hidePlayer.AddToLevel();

            fadeIn.Pause();
            fadeOut.Reset();
            fadeOut.Play();


            mantleGlow.Color = Color.TransparentWhite;

            PostProcessEffects.GetEffect<NorMap2D>().RemoveSprite(lightMap);
        }
        /// <summary>
        /// Restores the starting harmony and rates, clears the summon binding and unbinds every
        /// element option. It does not touch the multiplier or the flags other than
        /// BindDidgerySummon.
        /// </summary>
        public void Reset()
        {
            Harmony = INITIAL_HARMONY;
            startingHarmony = Harmony;
            baseDecreaseRate = INITIAL_INFLATION_RATE;
            taxCeil = DEFAULT_TAX_CEIL;
            lossElementRate = INITIAL_LOSS_ELEMENT_RATE;

            summonPreparer.Reset();
            UnBind(Bindings.BindDidgerySummon);
            BulkSetElementBindings(Element.ElementOptions.BindNone);
        }
        /// <summary>
        /// Hides and disables the warning screen outright instead of resetting its level.
        /// </summary>
        public void StatScreenReset()
        {
            warningScreen.Visible = false;
            warningScreen.Enabled = false;
            heart.StatScreenReset();
            spade.StatScreenReset();
            diamond.StatScreenReset();
            club.StatScreenReset();
            summonPreparer.Reset();
            BulkSetElementBindings(Element.ElementOptions.BindNone);
        }
        public void BulkSetElementBindings(Element.ElementOptions elementOptions)
        {
            heart.Bind(elementOptions);
            spade.Bind(elementOptions);
            diamond.Bind(elementOptions);
            club.Bind(elementOptions);
        }
        public void BulkUnSetElementBindings(Element.ElementOptions elementOptions)
        {
            heart.UnBind(elementOptions);
            spade.UnBind(elementOptions);
            diamond.UnBind(elementOptions);
            club.UnBind(elementOptions);
        }
        #endregion
        #region LevelUp Information

        /// <summary>
        /// The four charges as fractions of MAX_CHARGE, averaged. Charges of MAX, MAX/2, 0 and 0
        /// give (1 + 0.5) / 4 = 0.375.
        /// </summary>
        public float CalculateAverageElementHarmony()
        {
            float hm = heart.Charge / Element.MAX_CHARGE;
            float sm = spade.Charge / Element.MAX_CHARGE;
            float dm = diamond.Charge / Element.MAX_CHARGE;
            float cm = club.Charge / Element.MAX_CHARGE;
            float combine = hm + sm + dm + cm;
            return combine / 4;
        }
        /// <summary>
        /// Returns a count from 0 to 4.
        /// </summary>
        public int GetBrokenElementCount()
        {
            int count = 0;
            if (heart.IsBroken)
                count++;
            if (spade.IsBroken)
                count++;
            if (diamond.IsBroken)
                count++;
            if (club.IsBroken)
                count++;
            return count;
        }
        /// <summary>
        /// The strict comparison means ties keep the earlier element in the order heart, spade,
        /// diamond, club.
        /// </summary>
        public Element FindWeakestElement()
        {
            float minValue = int.MaxValue;
            Element weakest = null;
            if(heart.Charge < minValue)
            {
                minValue = heart.Charge;
                weakest = heart;
            }
            if (spade.Charge < minValue)
            {
                minValue = spade.Charge;
                weakest = spade;
            }
            if (diamond.Charge < minValue)
            {
                minValue = diamond.Charge;
                weakest = diamond;
            }
            if (club.Charge < minValue)
            {
                minValue = club.Charge;
                weakest = club;
            }
            return weakest;
        }
        /// <summary>
        /// The weakening compounds, so two calls leave 0.95 × 0.95 = 0.9025 of each rate.
        /// </summary>
        public void WeakenCurse()
        {
            float weakenFactor = 0.95f;
            baseDecreaseRate *= weakenFactor;
            lossElementRate *= weakenFactor;
        }
        /// <summary>
        /// The base rate comes from the level, not from its old value. Level 2 gives 0.001 × (1 +
        /// 0.5 × 2.5) = 0.00225, and level 4 gives 0.0035. The element loss rate instead
        /// accumulates 3.5 per call up to the cap. With the multiplier at 0, the first chained card
        /// afterwards pays its worth times 0 before the chain adds 0.25.
        /// </summary>
        public void LevelUp()
        {
            baseDecreaseRate = INITIAL_INFLATION_RATE *
                (
                    1.0f + 
                    ((float)gameScreen.GetLevel / 4) *
                    2.5f
                );
            lossElementRate += 3.5f;
            if (lossElementRate > LOSS_ELEMENT_RATE_CAP)
                lossElementRate = LOSS_ELEMENT_RATE_CAP;
            startingHarmony = Harmony;
            perfectElements = 0;
            multiplier = 0;
        }
        /// <summary>
        /// Also zeroes the multiplier before clearing each element's perfect state.
        /// </summary>
        public void KillAllPerfectHarmony()
        {
            multiplier = 0;
            heart.KillPerfectHarmony();
            diamond.KillPerfectHarmony();
            spade.KillPerfectHarmony();
            club.KillPerfectHarmony();
        }
        #endregion

        #region Update
        /// <summary>
        /// The drain and loss-rate recompute run only while BindElementLoss is clear. The clamp and
        /// text refresh at the end run every frame.
        /// </summary>
        private void RecalculateHarmony(GameTime gameTime)
        {
            if ((bindStatus & Bindings.BindElementLoss) != Bindings.BindElementLoss)
            {
                int broken = GetBrokenElementCount();
                // frameSeconds is the frame time in seconds, since INITIAL_HARMONY is 1000 and ms() gives
                // milliseconds. Other per-second rates in this file are scaled the same way.
                float frameSeconds = (float)gameTime.ms() / INITIAL_HARMONY;
                float MAX_HARM = INITIAL_HARMONY;
                float avg = CalculateAverageElementHarmony();
                // The floor the drain cannot cross, from the average charge. An average of 0.375
                // gives ceil(375) = 375.
                float MIN_HARM = (float)Math.Ceiling(MAX_HARM * avg);

                // An average of 0.5 gives 7.5 degrees per second.
                currentMantleRotSpeed = MathHelper.Lerp(
                    0,
                    MAX_MANTLE_ROT_SPEED,
                    avg
                    );

                // The mean of the four loss ratios.
                float elementRatio = (
                heart.HarmonyLossRatio / 4f +
                spade.HarmonyLossRatio / 4f +
                diamond.HarmonyLossRatio / 4f +
                club.HarmonyLossRatio / 4f );

                // broken / 3 is integer division, so the factor steps rather than scales: 0–2
                // broken elements give 1, 3 or 4 broken give 2. With lossElementRate 8,
                // elementRatio 0.5 and a 16 ms frame (frameSeconds 0.016) the drain is 8 * 0.5 * 0.016 *
                // 1 = 0.064.
                float elementChargeLoss = lossElementRate * elementRatio * frameSeconds * (1 + broken / 3);
                // Multiplies by elementRatio a second time, so the ratio enters squared. The 0.064
                // example becomes 0.032.
                float harmonyDrain = elementRatio * elementChargeLoss;


                // The drain shrinks as Harmony nears the floor. At Harmony 750 with a floor of
                // 375, t is 0.5 and the drain is halved. At or below the floor, t ≥ 1 and the
                // clamp makes the drain 0.
                if (avg != 0)
                {
                    harmonyDrain = MathHelper.Clamp(
                    MathHelper.Lerp(
                    harmonyDrain,
                    0,
                    MIN_HARM / Harmony
                    ),
                    0,
                    harmonyDrain
                    );
                }

                // If the result would not stay above the floor, Harmony is left unchanged this
                // frame rather than set to the floor.
                float computed = Harmony - harmonyDrain;
                if (computed > MIN_HARM)
                    Harmony = computed;


                // Any broken element makes the tax weight 1 regardless of the average.
                float value = avg;
                if (broken > 0)
                    value = 1;

                // With the initial rates, an average of 0.5, no breaks and a 16 ms frame, the
                // result is (0.001 + 0.5 × 0.0075) × 1 × 0.016 = 0.000076. With two broken
                // elements it becomes (0.001 + 0.0075) × 3 × 0.016 = 0.000408.
                harmonyLossRate = (
                    baseDecreaseRate +
                    #region inflation rate
                    value * (taxCeil)
                    #endregion
                    ) * (broken + 1) * frameSeconds;
                // Runs on every unbound frame in which Harmony is below 1, including later frames
                // if it stays there. In each case Harmony is zeroed, the event is raised and the
                // warnings are cleared.
                if (Harmony < 1)
                {
                    Harmony = 0;

                    if (OutOfCashEvent != null)
                        OutOfCashEvent();
                    warningScreen.ResetWarningLevel();
                    warningScreen.RemoveFromWorld();
                }
            }
            if (Harmony < 0)
                Harmony = 0;

            // The text shows Harmony truncated toward zero, so 12.9 displays as 12.
            StringBuilderExtensions.FillWithInt(harmonyBuilder, (int)Harmony);
            harmonyText.SetStringBuilder(harmonyBuilder);
            harmonyText.Coords = elementMantle.Coords;

        }
        /// <summary>
        /// The drain uses the loss rate from the previous frame's RecalculateHarmony, because
        /// Update calls this method first. The elements still update when loss is bound.
        /// </summary>
        private void UpdateElements(GameTime gameTime)
        {
            if ((bindStatus & Bindings.BindElementLoss) != Bindings.BindElementLoss)
            {
                heart.ReduceHarmony(harmonyLossRate);
                spade.ReduceHarmony(harmonyLossRate);
                diamond.ReduceHarmony(harmonyLossRate);
                club.ReduceHarmony(harmonyLossRate);
            }

            heart.Update(gameTime);
            spade.Update(gameTime);
            diamond.Update(gameTime);
            club.Update(gameTime);
        }
        Vector3 desiredColor;
        Vector3 currentColor;
        float desiredTextAlpha;
        float currentTextAlpha;
        Vector3[] springVecs;

        /// <summary>
        /// The colour moves by the spring output times frame seconds toward red or black. The alpha
        /// instead adds the force's X divided by frame milliseconds.
        /// </summary>
        private void UpdateText(GameTime gameTime)
        {
            FindFadeToColor();
            mantleGlowSpring.CalculateForce(currentColor, desiredColor, ref springVecs);
            currentTextAlpha += mantleGlowSpring.CalculateForce(currentTextAlpha, desiredTextAlpha).X / gameTime.ms();
            currentColor += springVecs[0] * (gameTime.ms() / INITIAL_HARMONY);

            Vector4 color = new Vector4(
                currentColor,
                currentTextAlpha
                );
            harmonyText.Color = new Color(color);
        }

        //circle fadein fadeout
        private void UpdateCurves(GameTime gameTime)
        {
            fadeIn.Update(gameTime);
            fadeOut.Update(gameTime);

            if (!fadeIn.IsPaused)
            {
                elementMantle.Color = fadeIn.GetColor();
                rotatingBackground.Color = elementMantle.Color;
                harmonyGlassBottom.Color = elementMantle.Color;
                harmonyGlassTop.Color = harmonyGlassBottom.Color;
            }
            if (!fadeOut.IsPaused)
            {
                elementMantle.Color = fadeOut.GetColor();
                rotatingBackground.Color = elementMantle.Color;
                harmonyGlassBottom.Color = elementMantle.Color;
                harmonyGlassTop.Color = harmonyGlassBottom.Color;
            }
        }

        /// <summary>
        /// Reads each element's state directly rather than the perfectElements counter.
        /// </summary>
        public bool CanSummonDidgery()
        {
            if (heart.IsPerfectHarmony &&
            spade.IsPerfectHarmony &&
            diamond.IsPerfectHarmony &&
            club.IsPerfectHarmony)
                return true;
            return false;
        }

        /// <summary>
        /// Harmony of 9999.9 keeps the large font and 10000 switches to the small one. The font is
        /// loaded only when the threshold is crossed.
        /// </summary>
        private void UpdateTextSize()
        {
            if (Harmony < 10000)
            {
                if (usingSmallText)
                {
                    harmonyText.Font = GameFonts.GetFont("UnsteadyOversteer");
                    usingSmallText = false;
                }
            }
            else
            {
                if (!usingSmallText)
                {
                    harmonyText.Font = GameFonts.GetFont("UnsteadyOversteerSmall");
                    usingSmallText = true;
                }
            }
        }

        float glowAlpha;
        private void UpdateDesiredGlowColor(GameTime gameTime)
        {
            // Decays 25 per second, so a target of 75 falls to 50 after one second.
            desiredGlow -= 25 * gameTime.ms() / INITIAL_HARMONY;
            if (desiredGlow < 0)
                desiredGlow = 0;
            // Stops when the byte alpha already equals the truncated target. Otherwise glowAlpha
            // accumulates the spring force divided by frame milliseconds and is clamped to 0..255.
            if (mantleGlow.Color.A == (byte)desiredGlow)
                return;
            Color color = mantleGlow.Color;
            glowAlpha += mantleGlowSpring.CalculateForce(mantleGlow.Color.A, desiredGlow).X / gameTime.ms();
            color.A = (byte)MathHelper.Clamp(glowAlpha,0,255);
            mantleGlow.Color = color;
        }
        private void UpdateNorSprite()
        {
            // Keeps the normal map aligned with the mantle's current transform.
            norSprite.Coords = elementMantle.Coords;
            norSprite.Scale = elementMantle.Scale;
            norSprite.Rotation = elementMantle.Rotation;
        }

        /// <summary>
        /// Does nothing while the game is paused. Elements drain before harmony is recalculated,
        /// and the text and glow run after it so they show this frame's values.
        /// </summary>
        public sealed override void Update(GameTime gameTime)
        {
            if (gameScreen.GetGameState == GameScreen.GameState.Paused)
                return;
            UpdateTextSize();
            rotatingBackground.Rotation +=
                MathHelper.ToRadians(currentMantleRotSpeed) * (gameTime.ms() / INITIAL_HARMONY);

            UpdateElements(gameTime);
            RecalculateHarmony(gameTime);
            UpdateText(gameTime);
            UpdateCurves(gameTime);
            UpdateDesiredGlowColor(gameTime);
            UpdateNorSprite();

            summonPreparer.Update(gameTime);
            harmonyManager.Update(gameTime);
            warningScreen.Update(gameTime);
            bonusParticles.Update(gameTime);
            base.Update(gameTime);
        }

        void Test(GameTime gameTime)
        {
            // Player one's X button raises every element by 100000 at multiplier 1, and Y lowers
            // each by 100000.
            if (input.ButtonClicked(Buttons.X, PlayerIndex.One))
            {
                heart.IncreaseHarmony(100000, 1);
                spade.IncreaseHarmony(100000, 1);
                diamond.IncreaseHarmony(100000, 1);
                club.IncreaseHarmony(100000, 1);
            }
            if (input.ButtonClicked(Buttons.Y, PlayerIndex.One))
            {
                heart.ReduceHarmony(100000);
                spade.ReduceHarmony(100000);
                diamond.ReduceHarmony(100000);
                club.ReduceHarmony(100000);
            }
        }
        #endregion

        #region Draw
        /// <summary>
        /// Draws bases and warning backgrounds normally first. The element stencil shapes are then
        /// written to the stencil buffer with colour writes off, and the warning backgrounds are
        /// redrawn only where the stencil is 1, followed by the charges. The stencil is then
        /// cleared and disabled before the elements, glass, additive glow, particles and shields
        /// are drawn on top.
        /// </summary>
        private void DrawElements(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None,
            Camera.CameraPositionMatrix);
            heart.DrawBase(gameTime);
            spade.DrawBase(gameTime);
            diamond.DrawBase(gameTime);
            club.DrawBase(gameTime);

            heart.DrawWarningBackground(gameTime);
            spade.DrawWarningBackground(gameTime);
            diamond.DrawWarningBackground(gameTime);
            club.DrawWarningBackground(gameTime);
            
            spriteBatch.End();

            Game.GraphicsDevice.RenderState.StencilEnable = true;
            // With colour writes off, this pass changes only the stencil buffer. Each pixel the
            // stencil sprites draw is set to reference value 1.
            Game.GraphicsDevice.RenderState.ColorWriteChannels = ColorWriteChannels.None;
            Game.GraphicsDevice.RenderState.ReferenceStencil = 1;
            Game.GraphicsDevice.RenderState.StencilPass = StencilOperation.Replace;
            Game.GraphicsDevice.RenderState.StencilFunction = CompareFunction.Always;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None,
            Camera.CameraPositionMatrix);
            heart.DrawStencil(gameTime);
            spade.DrawStencil(gameTime);
            diamond.DrawStencil(gameTime);
            club.DrawStencil(gameTime);
            spriteBatch.End();

            // Colour writing returns, and only pixels whose stencil equals 1 pass.
            Game.GraphicsDevice.RenderState.ReferenceStencil = 1;
            Game.GraphicsDevice.RenderState.ColorWriteChannels = ColorWriteChannels.All;
            Game.GraphicsDevice.RenderState.StencilFunction = CompareFunction.Equal;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None,
            Camera.CameraPositionMatrix);

            heart.DrawWarningBackground(gameTime);
            spade.DrawWarningBackground(gameTime);
            diamond.DrawWarningBackground(gameTime);
            club.DrawWarningBackground(gameTime);


            spriteBatch.End();
            heart.DrawCharge(gameTime);
            spade.DrawCharge(gameTime);
            diamond.DrawCharge(gameTime);
            club.DrawCharge(gameTime);

            // Clears the stencil to 0 so later draws, and the next frame, start unmasked.
            Game.GraphicsDevice.Clear(ClearOptions.Stencil, Color.Black, 0, 0);
            Game.GraphicsDevice.RenderState.StencilEnable = false;




            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None,
            Camera.CameraPositionMatrix);
            heart.DrawElement(gameTime);
            spade.DrawElement(gameTime);
            diamond.DrawElement(gameTime);
            club.DrawElement(gameTime);

            heart.DrawGlass(gameTime);
            spade.DrawGlass(gameTime);
            diamond.DrawGlass(gameTime);
            club.DrawGlass(gameTime);
            spriteBatch.End();

            Set3D();
            spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None,
            Camera.CameraPositionMatrix);
            heart.DrawGlassGlow(gameTime);
            spade.DrawGlassGlow(gameTime);
            diamond.DrawGlassGlow(gameTime);
            club.DrawGlassGlow(gameTime);
            spriteBatch.End();

            heart.DrawParticleSystem(gameTime);
            spade.DrawParticleSystem(gameTime);
            diamond.DrawParticleSystem(gameTime);
            club.DrawParticleSystem(gameTime);

            Unset3D();

            heart.DrawShield(gameTime);
            spade.DrawShield(gameTime);
            diamond.DrawShield(gameTime);
            club.DrawShield(gameTime);
        }
        /// <summary>
        /// Layers back to front: background, mantle, lower glass, harmony text and upper glass, so
        /// the text sits between the two glass layers. The elements follow, and the additive glow
        /// is drawn only when its alpha is above 0.
        /// </summary>
        private void DrawMantle(GameTime gameTime)
        {
            Set3D();
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None,
            Camera.CameraPositionMatrix);
            rotatingBackground.Draw(gameTime);
            elementMantle.Draw(gameTime);
            harmonyGlassBottom.Draw(gameTime);
            harmonyText.Draw(gameTime);
            harmonyGlassTop.Draw(gameTime);
            spriteBatch.End();

            DrawElements(gameTime);

            if (mantleGlow.Color.A > 0)
            {
                spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None,
            Camera.CameraPositionMatrix);
                mantleGlow.Draw(gameTime);
                spriteBatch.End();
            }
            Unset3D();
        }

        /// <summary>
        /// The mantle and elements come first, then the bonus particles, the harmony manager and
        /// the warning screen on top.
        /// </summary>
        public sealed override void Draw(GameTime gameTime)
        {
            DrawMantle(gameTime);
            bonusParticles.Draw(gameTime);
            harmonyManager.Draw(gameTime);
            warningScreen.Draw(gameTime);
            base.Draw(gameTime);
        }
        #endregion
    }
}
