/*
 * Models one card-suit orb whose charge (0 to MAX_CHARGE) rises through IncreaseHarmony and falls
 * through ReduceHarmony. Crossing thresholds switches the danger, broken and perfect-harmony
 * states, which raise events, play sounds, start or stop the warning blinks and show or hide the
 * shield. The constructor builds every sprite and particle system, and SetUpCurves builds paused
 * color and motion players that Show and Hide reset, play and add to the level. Update smooths
 * alphas with a spring and advances the particle systems, while the owner calls the separate Draw*
 * methods in its own layer order. InDangerEvent, BrokenEvent, RestoredEvent,
 * PerfectHarmonyGainedEvent and PerfectHarmonyLostEvent are invoked without a null check, so each
 * needs a subscriber before charge can cross its threshold.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;
using SpriteSheetRuntime;

namespace CardGame
{
    public class Element : PBComponent
    {
        /// <summary>
        /// Divides amt*multiplier in IncreaseHarmony, e.g. amt 10 at multiplier 1 adds 10/2.5 = 4
        /// charge.
        /// </summary>
        public const float CARD_VALUE_SCALE = 2.5f;
        /// <summary>
        /// Also the value restored by Resurrect, ResetPerfectHarmony and Show, and the pivot in
        /// ReduceHarmony between proportional loss and fixed loss.
        /// </summary>
        public const float DEFAULT_CHARGE = 50f; // starting charge
        /// <summary>
        /// Upper clamp for chargeLevel; reaching it is what can release the shield.
        /// </summary>
        public const float MAX_CHARGE = 100f;
        /// <summary>
        /// Used twice: charge at or below it puts the element in danger, and restoringCharge must
        /// reach it before a broken element is restored.
        /// </summary>
        public const float MIN_RESTORING_CHARGE = 15f; // defines when the element is "out of danger" in donim verss
        /// <summary>
        /// Replaced as a whole by Bind and cleared bit by bit by UnBind; read by IsGuarded and
        /// ReleaseShield.
        /// </summary>
        private ElementOptions elementBindings;
        private ElementManager elementManager;
        private SoundManager sound;
        private ElementType elementType;
        /// <summary>
        /// Kept in 0..MAX_CHARGE by the clamps in IncreaseHarmony and ReduceHarmony.
        /// </summary>
        private float chargeLevel; // determines the amt of "big" effects
        private bool isPerfectHarmony;
        private bool isInDanger;
        private bool isBroken;
        /// <summary>
        /// Set true only when the fadeIn script completes; until then UpdateColors keeps its alpha
        /// targets and DrawParticleSystem draws nothing.
        /// </summary>
        private bool isPrepared; // determines if the header can show the proper colors
        /// <summary>
        /// Point the element particles are attracted to and the direction the hide motion pulls
        /// away from.
        /// </summary>
        private Vector2 parentCoords;
        /// <summary>
        /// Resting position; Show snaps the sprites back here after the hide motion has moved them.
        /// </summary>
        private Vector2 defaultPos;
        // children
        private Shield shield;
        /// <summary>
        /// While Enabled it blocks ReduceHarmony and KillPerfectHarmony.
        /// </summary>
        private Wing guardianWing;
        private Sprite warningBackground;
        private Text warningText;
        private ColorCurvePlayer warningTextBlink;
        private ColorCurvePlayer warningBackgroundBlink;

        private Sprite elementGraphic;
        private Sprite orbBackground;
        private Sprite orbGlass;
        private Sprite orbGlassBroken;
        private Sprite orbGlassGlow;
        /// <summary>
        /// Four systems of 5, 15, 25 and 35 particles; DetermineEffects picks one by charge.
        /// </summary>
        private DynamicParticleSystem[] elementSystem;
        /// <summary>
        /// The only element system that is updated and drawn.
        /// </summary>
        private DynamicParticleSystem currentEleSystem;
        private DynamicParticleSystem brokenSystemRefract;
        private DynamicParticleSystem brokenSystem;
        private DynamicParticleSystem chargeSystem;
        private DynamicParticleSystem sparkleChargeSystem;
        /// <summary>
        /// After Hide resumes it, removes the element and broken particle systems and itself once
        /// 2500 ms have passed.
        /// </summary>
        private Timer cleanUp;
        private Sprite stencil;

        private ColorCurvePlayer fadeIn;
        private ColorCurvePlayer fadeOut;
        private ColorCurvePlayer orbGlassFadeIn;
        private ColorCurvePlayer orbGlassFadeOut;
        private MotionScriptPlayer hidePlayer;
        private Sprite appearShine;
        private ColorCurvePlayer appearShineScript;
        private MotionScriptPlayer showPlayer;
        /// <summary>
        /// Shared by both smoothed values in UpdateColors.
        /// </summary>
        private Spring spring;
        /// <summary>
        /// Accumulates card value only while broken; reset to 0 on restore or resurrect.
        /// </summary>
        private float restoringCharge;
        /// <summary>
        /// Targets computed in UpdateColors (or zeroed by Hide); the tmp fields below are the
        /// spring-smoothed values actually applied.
        /// </summary>
        private float desiredOrbGlassGlow;
        private float desiredAlpha;
        private float tmpDesiredAlpha;
        private float tmpDesiredOrbGlassGlow;
        // -------------------
        [Flags]
        public enum ElementOptions
        {
            BindNone = 0,
            /// <summary>
            /// Makes ReleaseShield return before perfect harmony can be gained.
            /// </summary>
            BindShield = 1,
            /// <summary>
            /// Read only by IsGuarded, where it makes the element count as guarded.
            /// </summary>
            PauseShieldTimers = 2
        }

        /// <summary>
        /// Chooses which symbol rectangle the constructor loads for elementGraphic.
        /// </summary>
        public enum ElementType
        {
            Heart = 0,
            Spade,
            Diamond,
            Club
        }

        /// <summary>
        /// All parameterless; they are raised on the state changes described in the overview.
        /// </summary>
        public delegate void InDanger();
        public delegate void OutOfDanger();
        public delegate void Broken();
        public delegate void Restored();
        public delegate void ReachedPerfectHarmony();
        public delegate void LostPerfectParmony();

        public StatusModifiedData CurrentStatusModifier { get; set; }

        /// <summary>
        /// Gates ReleaseGuardianWing; Show sets it true, Reset and StatScreenReset set it false.
        /// </summary>
        public bool AreStatusModifiersEnabled { get; set; }


        /// <summary>
        /// OutOfDangerEvent is the only one of these checked for null before it is raised.
        /// </summary>
        public event InDanger InDangerEvent; //delegate for managers
        public event OutOfDanger OutOfDangerEvent; //delegate for managers
        public event Broken BrokenEvent; //delegate for managers
        public event Restored RestoredEvent; //delegate for managers
        public event ReachedPerfectHarmony PerfectHarmonyGainedEvent; //delegate for managers
        public event LostPerfectParmony PerfectHarmonyLostEvent; //delegate for managers

        /// <summary>
        /// Static, so shared by all elements; used for the broken glass's random rotation.
        /// </summary>
        static readonly Random random = new Random();

        // Getters
        public ElementType ElementAssociation
        {
            get { return elementType; }
        }

        public bool IsPerfectHarmony
        {
            get { return isPerfectHarmony; }
        }

        public bool IsInDanger
        {
            get { return isInDanger; }
        }

        public bool IsBroken
        {
            get { return isBroken; }
        }

        /// <summary>
        /// Nonlinear loss from 0 at full charge to 1 at empty, e.g. charge 50 gives 0.5^1.75 ≈
        /// 0.297, charge 75 gives 0.25^1.75 ≈ 0.088.
        /// </summary>
        public float HarmonyLossRatio
        {
            get
            {
                float ratio = (MAX_CHARGE - chargeLevel)/MAX_CHARGE;
                float finalRatio = (float) Math.Pow(ratio, 1.75);
                return finalRatio;
            }
        }

        public float Charge
        {
            get { return chargeLevel; }
        }

        /// <summary>
        /// Returns the resting position even while the hide motion has moved the sprites.
        /// </summary>
        public override Vector2 Coords
        {
            get { return defaultPos; }
        }

        /// <summary>
        /// True when PauseShieldTimers is bound or the wing is Visible; note other members test the
        /// wing's Enabled instead.
        /// </summary>
        public bool IsGuarded
        {
            get
            {
                return (elementBindings & ElementOptions.PauseShieldTimers) == ElementOptions.PauseShieldTimers
                       || guardianWing.Visible;
            }
        }

        /// <summary>
        /// All sprites and systems are centred on coords; parentCoords must differ from coords
        /// because SetUpCurves normalizes the vector between them.
        /// </summary>
        public Element(ElementManager elementManager, ElementType elementType, Vector2 coords, Vector2 parentCoords)
        {
            Game game = Game;
            this.elementManager = elementManager;
            sound = SoundManager.GetSoundManager();
            // Charge starts at 50, so HarmonyLossRatio is about 0.297 when the first effects are
            // chosen.
            chargeLevel = DEFAULT_CHARGE;
            isPerfectHarmony = false;
            isInDanger = false;
            this.parentCoords = parentCoords;
            defaultPos = coords;
            // warning display
            SpriteSheet gameSS = game.Content.Load<SpriteSheet>("GameSpriteSheet");
            // stencil
            stencil = new Sprite();
            stencil.Texture = gameSS.Texture;
            stencil.SourceRectangle = gameSS["EnergyPulse"];
            // Centred origin makes Coords the sprite's centre, the same convention used for every
            // sprite below.
            stencil.Origin = new Vector2(stencil.SourceRectangle.Value.Width/2,
                                         stencil.SourceRectangle.Value.Height/2);
            stencil.Scale = new Vector2(1.08f);
            stencil.Coords = coords;
            // warning display
            warningBackground = new Sprite();
            warningBackground.Texture = gameSS.Texture;
            warningBackground.SourceRectangle = gameSS["WarningBackground2"];
            warningBackground.Origin = new Vector2(warningBackground.SourceRectangle.Value.Width/2, warningBackground.SourceRectangle.Value.Height/2);
            // Invisible until warningBackgroundBlink drives its color in danger.
            warningBackground.Color = Color.TransparentWhite;
            warningBackground.Coords = coords;
            SpriteFont font = GameFonts.GetFont("Euphorigenic_Regular");
            // A single "!" centred by half its measured size and placed 5 pixels below the orb
            // centre; transparent until the text blink runs.
            warningText = new Text("!", font, Vector2.Zero, Vector2.One, 0f, Color.TransparentBlack);
            warningText.Origin = font.MeasureString(warningText.TextString)/2f;
            warningText.Coords = coords + new Vector2(0,5);
            // element graphic
            SpriteSheet menuSS = game.Content.Load<SpriteSheet>("MenuSymbolSpriteSheet");
            this.elementType = elementType;
            elementGraphic = new Sprite();
            elementGraphic.Texture = menuSS.Texture;
            // Each defined ElementType has a case; the origin calculation below reads
            // SourceRectangle.Value and relies on one having been set.
            switch (elementType)
            {
                case ElementType.Heart:
                    elementGraphic.SourceRectangle = menuSS["Heart"];
                    break;
                case ElementType.Spade:
                    elementGraphic.SourceRectangle = menuSS["Spade"];
                    break;
                case ElementType.Diamond:
                    elementGraphic.SourceRectangle = menuSS["Diamond"];
                    break;
                case ElementType.Club:
                    elementGraphic.SourceRectangle = menuSS["Club"];
                    break;
            }
            elementGraphic.Origin = new Vector2(elementGraphic.SourceRectangle.Value.Width/2,
                                                elementGraphic.SourceRectangle.Value.Height/2);
            elementGraphic.Coords = coords;
            elementGraphic.Color = Color.TransparentWhite;
            // orb background
            orbBackground = new Sprite();
            orbBackground.Texture = gameSS.Texture;
            orbBackground.SourceRectangle = gameSS["GlassBase"];
            orbBackground.Origin = new Vector2(orbBackground.SourceRectangle.Value.Width/2,
                                               orbBackground.SourceRectangle.Value.Height/2);
            orbBackground.Coords = coords;
            orbBackground.Scale = new Vector2(0.68f);
            // orb
            orbGlass = new Sprite();
            orbGlass.Texture = gameSS.Texture;
            orbGlass.SourceRectangle = gameSS["GlassTop"];
            orbGlass.Origin = new Vector2(orbGlass.SourceRectangle.Value.Width/2,
                                          orbGlass.SourceRectangle.Value.Height/2);
            orbGlass.Coords = coords;
            orbGlass.Scale = new Vector2(0.68f);
            // Alpha 0 so the glass stays hidden until orbGlassFadeIn raises it.
            orbGlass.Color = new Color(255, 255, 255, 0);
            // broken orb
            orbGlassBroken = (Sprite)orbGlass.Clone();
            orbGlassBroken.SourceRectangle = gameSS["GlassTop_Broken"];
            orbGlassBroken.Rotate(random.Next(360));
            // glow
            orbGlassGlow = (Sprite) orbGlass.Clone();
            orbGlassGlow.SourceRectangle = gameSS["GlassTop_Glow"];
            orbGlassGlow.Origin = new Vector2(orbGlassGlow.SourceRectangle.Value.Width/2,
                                              orbGlassGlow.SourceRectangle.Value.Height/2);
            // element graphic shine
            appearShine = new Sprite();
            appearShine.Texture = gameSS.Texture;
            appearShine.SourceRectangle = gameSS["AppearShine"];
            appearShine.CenterSourceRectOrigin();
            appearShine.Coords = defaultPos;
            appearShine.Color = Color.TransparentWhite;
            appearShine.Scale = new Vector2(0.6f);
            // Shield receives ResetPerfectHarmony as a callback.
            shield = new Shield(this, ResetPerfectHarmony);
            guardianWing = new Wing();
            // The callback removes all four element systems, both broken systems and the timer
            // itself.
            cleanUp = new Timer(2500, () =>
                                          {
                                              for (int i = 0; i < elementSystem.Length; i++)
                                              {
                                                  elementSystem[i].RemoveFromWorld();
                                              }
                                              brokenSystemRefract.RemoveFromWorld();
                                              brokenSystem.RemoveFromWorld();
                                              cleanUp.RemoveFromWorld();
                                          }, 1);
            // Element Explosion Particles
            cleanUp.Pause();
            cleanUp.RemoveFromWorld();
            SpriteSheet explodeSS = game.Content.Load<SpriteSheet>("ExplosionParticleSpriteSheet");
            ParticleParameters explodeParams = new ParticleParameters
                                                       {
                                                           startScale = new Vector2(0.15f),
                                                           scaleVariance = new Vector2(0.3f),
                                                           endScale = Vector2.Zero,
                                                           lifeTime = 1000f,
                                                           rotationAmt = 3f,
                                                           rotationVariance = 5f,
                                                           speed = 1f,
                                                           speedVariance = 1f,
                                                           Blending = ParticleParameters.BlendType.Additive,
                                                           Texture = explodeSS.Texture,
                                                           SourceRectangle = explodeSS["FlareParticle"],
                                                           useAsSpriteSheet = true,
                                                           startColor = Color.White,
                                                           endColor = Color.TransparentWhite
                                                       };
            // System i gets 5*(2i+1) particles, so counts are 5, 15, 25, 35; DetermineEffects
            // tells the current one apart by that count.
            elementSystem = new DynamicParticleSystem[4];
            // Bounds start at the element graphic's top-left corner and span 35 by 35 pixels.
            Rectangle sys2Bounds = new Rectangle();
            sys2Bounds.X = (int) (elementGraphic.Coords.X - elementGraphic.Origin.X);
            sys2Bounds.Y = (int) (elementGraphic.Coords.Y - elementGraphic.Origin.Y);
            sys2Bounds.Width = 35;
            sys2Bounds.Height = 35;
            for (int i = 0; i < elementSystem.Length; i++)
            {
                Vector2 attractorCoords;
                attractorCoords = parentCoords;
                elementSystem[i] = new DynamicParticleSystem(5 * (i * 2 + 1), coords, 180f, 180f, 0f, ref explodeParams,
                                                             DynamicParticleSystem.Priority.Normal);
                // Each system is rotated to the angle from parent to element, and an attractor
                // within radius 185 pulls particles toward the parent.
                elementSystem[i].Rotation = Line.CalculateAngle(parentCoords, coords);
                elementSystem[i].AddAttractor(attractorCoords, particleRadius: 185, magnitude: 5);
                elementSystem[i].SetParticleBounds(sys2Bounds);
                elementSystem[i].DrawOrder = 2500;
                elementSystem[i].UpdateOrder = 2500;
                elementSystem[i].SaveState = false;
            }
            // Starts on the smallest system; DetermineEffects can switch it later.
            currentEleSystem = elementSystem[0];
            //
            // Base Charge
            explodeParams = new ParticleParameters
                                   {
                                       startScale = new Vector2(2.55f),
                                       scaleVariance = new Vector2(0.3f),
                                       endScale = Vector2.Zero,
                                       lifeTime = 1500f,
                                       rotationAmt = 3f,
                                       rotationVariance = 5f,
                                       speed = 0f,
                                       speedVariance = 0f,
                                       Blending = ParticleParameters.BlendType.AlphaBlend,
                                       Texture = game.Content.Load<Texture2D>("Game/BrightDotParticle"),
                                       startColor = new Color(Color.BlueViolet, 255),
                                       endColor = new Color(255, 255, 255, 255)
                                   };
            // Placed at zero here; CalculatePulseSize positions it by charge. Frozen until fadeIn
            // completes.
            chargeSystem = new DynamicParticleSystem(1500, Vector2.Zero, 0f, 360f, 0f, ref explodeParams,
                                                     DynamicParticleSystem.Priority.Normal);
            chargeSystem.FreezeSystem();
            chargeSystem.SaveState = false;
            //
            // Sparkle Charge
            explodeParams = new ParticleParameters
                                   {
                                       startScale = new Vector2(0.15f),
                                       scaleVariance = new Vector2(0.3f),
                                       endScale = Vector2.Zero,
                                       lifeTime = 1000f,
                                       rotationAmt = 3f,
                                       rotationVariance = 5f,
                                       Blending = ParticleParameters.BlendType.Additive,
                                       Texture = game.Content.Load<Texture2D>("Menu/Hand/FlareParticle"),
                                       startColor = Color.Red,
                                       endColor = Color.TransparentWhite
                                   };
            // CalculatePulseSize, run at the end of the constructor and on each charge change,
            // sets new bounds on this system.
            Rectangle ParticleBounds = new Rectangle();
            ParticleBounds.X = (int)(orbBackground.Coords.X - orbBackground.Origin.X);
            ParticleBounds.Y = (int)(orbBackground.Coords.Y - orbBackground.Origin.Y);
            ParticleBounds.Width = 64;
            ParticleBounds.Height = 64;
            sparkleChargeSystem = new DynamicParticleSystem(600, Vector2.Zero, 0f, 360f, 0f, ref explodeParams,
                                                            DynamicParticleSystem.Priority.Normal);
            sparkleChargeSystem.SetParticleBounds(ParticleBounds);
            sparkleChargeSystem.FreezeSystem();
            sparkleChargeSystem.SaveState = false;
            //
            // Broken refraction particles
            explodeParams = new ParticleParameters
                                   {
                                       startScale = new Vector2(0.25f),
                                       scaleVariance = new Vector2(0.15f),
                                       endScale = Vector2.Zero,
                                       lifeTime = 300f,
                                       lifetimeVariance = 500f,
                                       rotationAmt = 3f,
                                       rotationVariance = 5f,
                                       speed = 1f,
                                       speedVariance = 1f,
                                       Blending = ParticleParameters.BlendType.AlphaBlend,
                                       Texture = explodeSS.Texture,
                                       useAsSpriteSheet = true,
                                       SourceRectangle = explodeSS["BrokenElementEvilParticle"],
                                       startColor = new Color(Color.TransparentWhite, 75),
                                       endColor = new Color(Color.Black, 0)
                                   };
            // Runs without end, bounded to a 100 by 100 box centred on coords and pulled toward
            // the centre within radius 300; Update and DrawParticleSystem only use it while
            // broken.
            brokenSystemRefract = new DynamicParticleSystem(425, coords, 0f, 360f, 0f, ref explodeParams,
                                                            DynamicParticleSystem.Priority.Normal);
            brokenSystemRefract.IsInfinite = true;
            brokenSystemRefract.DrawOrder = 2500;
            brokenSystemRefract.UpdateOrder = 2500;
            brokenSystemRefract.RenderMethod = DynamicParticleSystem.RenderTechnique.DrawSystem;
            Rectangle sys1Bounds = new Rectangle();
            sys1Bounds.X = (int) coords.X - 50;
            sys1Bounds.Y = (int) coords.Y - 50;
            sys1Bounds.Width = 100;
            sys1Bounds.Height = 100;
            brokenSystemRefract.SetParticleBounds(sys1Bounds);
            brokenSystemRefract.AddAttractor(coords, particleRadius: 300, magnitude: 100f);
            brokenSystemRefract.SaveState = false;
            //
            // Broken particles
            explodeParams = new ParticleParameters
                                   {
                                       startScale = new Vector2(0.15f),
                                       scaleVariance = new Vector2(0.35f),
                                       endScale = Vector2.Zero,
                                       lifeTime = 300f,
                                       lifetimeVariance = 500f,
                                       rotationAmt = 3f,
                                       rotationVariance = 5f,
                                       speed = 1f,
                                       speedVariance = 1f,
                                       Blending = ParticleParameters.BlendType.Additive,
                                       Texture = explodeSS.Texture,
                                       useAsSpriteSheet = true,
                                       SourceRectangle = explodeSS["BrokenElementEvilParticle"],
                                       startColor = new Color(Color.White, 75),
                                       endColor = new Color(Color.TransparentWhite, 0)
                                   };
            // Additive counterpart of the refraction system, with no bounds or attractor.
            brokenSystem = new DynamicParticleSystem(425, coords, 0f, 360f, 0f, ref explodeParams,
                                                     DynamicParticleSystem.Priority.Normal);
            brokenSystem.IsInfinite = true;
            brokenSystem.DrawOrder = 2500;
            brokenSystem.UpdateOrder = 2500;
            brokenSystem.RenderMethod = DynamicParticleSystem.RenderTechnique.DrawSystem;
            brokenSystem.SaveState = false;
            //
            SetElementColor(Color.TransparentWhite);
            spring = new Spring(0f, 1.95f);
            // calculate pulse size changes/add other curves
            CalculatePulseSize();
            SetUpCurves();

        }

        /// <summary>
        /// Replaces every flag rather than adding to them; UnBind clears only the given bits, e.g.
        /// Bind(BindShield | PauseShieldTimers) then UnBind(PauseShieldTimers) leaves BindShield.
        /// </summary>
        public void Bind(ElementOptions bindings)
        {
            elementBindings = bindings;
        }

        public void UnBind(ElementOptions bindings)
        {
            elementBindings &= ~bindings;
        }

        /// <summary>
        /// Drops charge back to 50 and raises the lost event but does not hide the shield; callers
        /// that own the shield hide it themselves.
        /// </summary>
        private void ResetPerfectHarmony()
        {
            isPerfectHarmony = false;
            chargeLevel = DEFAULT_CHARGE;
            PerfectHarmonyLostEvent();
        }

        /// <summary>
        /// No effect unless in perfect harmony and the guardian wing is not Enabled; ReduceHarmony
        /// asks the manager to KillAllPerfectHarmony when an element breaks.
        /// </summary>
        public void KillPerfectHarmony()
        {
            if (isPerfectHarmony && !guardianWing.Enabled)
            {
                shield.Hide();
                ResetPerfectHarmony(); // also triggers that perfect harmony was lost to events
            }
        }

        /// <summary>
        /// Ignored while status modifiers are disabled; a broken element is resurrected at 50
        /// charge instead of getting a wing.
        /// </summary>
        public void ReleaseGuardianWing(SpriteEffects flipType)
        {
            if (!AreStatusModifiersEnabled)
                return;

            if (isBroken)
            {
                Resurrect(DEFAULT_CHARGE);
                return;
            }
            guardianWing.Show(orbBackground.Coords, flipType);
        }

        /// <summary>
        /// Clears broken state and restoring charge, sets the charge, clears danger (stopping the
        /// blinks) and reselects effects; it raises no RestoredEvent.
        /// </summary>
        private void Resurrect(float charge)
        {
            isBroken = false;
            restoringCharge = 0f;
            chargeLevel = charge;
            SetOutOfDanger();
            DetermineEffects();
        }

        /// <summary>
        /// Only hides a wing that is Enabled.
        /// </summary>
        public void DismissGuardianWing()
        {
            if (guardianWing.Enabled)
            {
                guardianWing.Hide();
            }
        }

        /// <summary>
        /// Every player is created paused; Show and Hide reset, play and add them, and most
        /// completion handlers remove themselves so they are re-added each time.
        /// </summary>
        private void SetUpCurves()
        {
            // element color
            ColorCurve curve = new ColorCurve();
            curve = new ColorCurve();
            curve.AddColorKey(Color.TransparentWhite, 0f);
            curve.AddColorKey(Color.White, 550f);
            fadeIn = new ColorCurvePlayer(curve);
            fadeIn.Pause();
            fadeIn.EvaluateAction = () => orbBackground.Color = fadeIn.GetColor();
            // Only on completion do the charge and element particles unfreeze and isPrepared
            // become true, which turns on the charge-based alpha targets and particle drawing.
            fadeIn.ScriptCompletedEvent += () =>
                                             {
                                                 orbBackground.Color = Color.White;
                                                 sparkleChargeSystem.UnFreeze();
                                                 currentEleSystem.UnFreeze();
                                                 chargeSystem.UnFreeze();
                                                 fadeIn.RemoveFromWorld();
                                                 isPrepared = true;
                                             };
            // glow
            curve = new ColorCurve();
            curve.AddColorKey(Color.TransparentWhite, 0f);
            curve.AddColorKey(new Color(255, 255, 255, 155), 550f);
            orbGlassFadeIn = new ColorCurvePlayer(curve);
            orbGlassFadeIn.Pause();
            // Besides the glass, also sets the symbol's color and seeds tmpDesiredAlpha, so the
            // spring continues from the faded-in alpha (up to 155) rather than jumping.
            orbGlassFadeIn.EvaluateAction = () =>
                                              {
                                                  orbGlass.Color = orbGlassFadeIn.GetColor();
                                                  orbGlassBroken.Color = orbGlass.Color;
                                                  elementGraphic.Color = orbGlassBroken.Color;
                                                  tmpDesiredAlpha = orbGlassBroken.Color.A;
                                              };
            orbGlassFadeIn.ScriptCompletedEvent += () =>
                                                        {
                                                            orbGlassFadeIn.RemoveFromWorld();
                                                        };
            // element color off
            curve = new ColorCurve();
            // Background fade-out takes 750 ms, slower than the 550 ms fade-in.
            curve.AddColorKey(Color.White, 0f);
            curve.AddColorKey(Color.TransparentWhite, 750f);
            fadeOut = new ColorCurvePlayer(curve);
            fadeOut.Pause();
            fadeOut.EvaluateAction = () => orbBackground.Color = fadeOut.GetColor();
            fadeOut.ScriptCompletedEvent += () => fadeOut.RemoveFromWorld();
            // glow off
            curve = new ColorCurve();
            curve.AddColorKey(new Color(255, 255, 255, 155), 0f);
            curve.AddColorKey(Color.TransparentWhite, 750f);
            orbGlassFadeOut = new ColorCurvePlayer(curve);
            orbGlassFadeOut.Pause();
            // Only the glass layers fade here; the symbol fades through desiredAlpha being zeroed
            // in Hide and the spring in UpdateColors.
            orbGlassFadeOut.EvaluateAction = () =>
                                               {
                                                   orbGlass.Color = orbGlassFadeOut.GetColor();
                                                   orbGlassBroken.Color = orbGlass.Color;
                                               };
            orbGlassFadeOut.ScriptCompletedEvent += () =>
                                                         {

                                                             orbGlassFadeOut.RemoveFromWorld();
                                                         };
            //
            curve = new ColorCurve();
            // Text goes transparent, black, transparent over 150 ms, and the background below is
            // the inverse, so the "!" is darkest while the background is clearest.
            curve.AddColorKey(Color.TransparentBlack, 0f);
            curve.AddColorKey(Color.Black, 75f);
            curve.AddColorKey(Color.TransparentBlack, 150f);
            warningTextBlink = new ColorCurvePlayer(curve);
            warningTextBlink.Pause();
            warningTextBlink.PlayCount = -1;
            warningTextBlink.EvaluateAction = () => warningText.Color = warningTextBlink.GetColor();
            // 
            curve = new ColorCurve();
            curve.AddColorKey(Color.White, 0f);
            curve.AddColorKey(Color.TransparentWhite, 75f);
            curve.AddColorKey(Color.White, 150f);
            warningBackgroundBlink = new ColorCurvePlayer(curve);
            warningBackgroundBlink.Pause();
            warningBackgroundBlink.PlayCount = -1;
            warningBackgroundBlink.EvaluateAction =
                () => warningBackground.Color = warningBackgroundBlink.GetColor();
            // appear shine
            curve = new ColorCurve();
            curve.AddColorKey(Color.TransparentWhite, 0);
            curve.AddColorKey(Color.White, 550);
            curve.AddColorKey(Color.TransparentWhite, 2250);
            appearShineScript = new ColorCurvePlayer(curve);
            appearShineScript.Pause();
            appearShineScript.EvaluateAction = () => { appearShine.Color = appearShineScript.GetColor(); };
            appearShineScript.ScriptCompletedEvent += () => { appearShineScript.RemoveFromWorld(); };
            // scale up
            MotionScript motion = new MotionScript();
            motion.AddKey(0, Vector2.Zero, 0f, new Vector2(0.55f));
            motion.AddKey(500, Vector2.Zero, 0f, new Vector2(0.75f));
            motion.AddKey(1025, Vector2.Zero, 0f, new Vector2(0.68f));
            showPlayer = new MotionScriptPlayer(motion);
            showPlayer.Pause();
            // Applies the change in background scale to the other sprites and systems so they keep
            // their own base sizes, e.g. the first evaluation takes 0.68 to 0.55 and adds -0.13 to
            // each.
            showPlayer.EvaluateAction = () =>
            {
                Vector2 lastScale = orbBackground.Scale;
                orbBackground.Scale = showPlayer.GetScale();
                Vector2 diff = orbBackground.Scale - lastScale;
                elementGraphic.Scale += diff;
                orbGlass.Scale += diff;
                appearShine.Scale += diff;
                chargeSystem.Scale += diff;
                sparkleChargeSystem.Scale += diff;
            };
            showPlayer.ScriptCompletedEvent += () => { showPlayer.RemoveFromWorld(); };
            //
            Spring spr = new Spring(0f, 1.85f);
            Vector2 dirToAttractor =
                Vector2.Normalize(parentCoords - orbBackground.Coords);
            Vector2 preCoords = orbBackground.Coords - dirToAttractor * 20;
            motion = new MotionScript();
            motion.AddKey(0f, orbBackground.Coords, MathHelper.ToRadians(0f), new Vector2(1f));
            motion.AddKey(750f, preCoords, MathHelper.ToRadians(-15f), new Vector2(1.05f));
            hidePlayer = new MotionScriptPlayer(motion, spr);
            hidePlayer.Pause();
            hidePlayer.EvaluateAction = () => SetElementCoords(hidePlayer.GetPan());
            hidePlayer.ScriptCompletedEvent += () => hidePlayer.RemoveFromWorld();
        }

        /// <summary>
        /// Charge is reset to 50 but isBroken is left as it is; Reset or Resurrect clears it.
        /// </summary>
        public void Show()
        {
            AreStatusModifiersEnabled = true;
            //settings
            chargeLevel = DEFAULT_CHARGE;
            SetOutOfDanger();
            // Smoothed alpha and glow restart at 0 so the spring ramps them up.
            tmpDesiredAlpha = 0;
            tmpDesiredOrbGlassGlow = 0;
            isPrepared = false;
            appearShine.Visible = true;
            appearShine.Color = Color.TransparentWhite;
            //play element fade in script
            fadeOut.Pause();
            fadeIn.Reset();
            fadeIn.Play();
            fadeIn.AddToLevel();
            // determine effects
            DetermineEffects();
            // DetermineEffects may have unfrozen the chosen system; refreezing keeps it still
            // until fadeIn completes and unfreezes it.
            currentEleSystem.FreezeSystem();
            orbGlassFadeOut.Pause();
            orbGlassFadeIn.Reset();
            orbGlassFadeIn.Play();
            orbGlassFadeIn.AddToLevel();
            //run apear shine
            appearShineScript.Reset();
            appearShineScript.Play();
            appearShineScript.AddToLevel();
            // run small grow
            showPlayer.Reset();
            showPlayer.Play();
            showPlayer.AddToLevel();
            orbGlassGlow.Color = Color.TransparentWhite;
            // Puts the sprites back at rest after a previous hide motion moved them.
            SetElementCoords(defaultPos);
            SetElementColor(Color.TransparentWhite);
        }

        /// <summary>
        /// Charge and broken state are kept; perfect harmony is cleared directly and the shield
        /// hidden without raising PerfectHarmonyLostEvent.
        /// </summary>
        public void Hide()
        {
            isPrepared = false;
            isPerfectHarmony = false;
            desiredAlpha = 0f;
            desiredOrbGlassGlow = 0f;
            for (int i = 0; i < elementSystem.Length; i++)
            {
                elementSystem[i].FreezeSystem();
            }
            // The cleanup timer removes the frozen systems from the world 2500 ms after Hide.
            cleanUp.Reset();
            cleanUp.Resume();
            cleanUp.AddToLevel();
            fadeIn.Pause();
            fadeOut.Reset();
            fadeOut.Play();
            fadeOut.AddToLevel();
            hidePlayer.Reset();
            hidePlayer.Play();
            hidePlayer.AddToLevel();
            orbGlassFadeIn.Pause();
            orbGlassFadeOut.Reset();
            orbGlassFadeOut.Play();
            orbGlassFadeOut.AddToLevel();
            chargeSystem.FreezeSystem();
            sparkleChargeSystem.FreezeSystem();
            shield.Hide();
        }

        /// <summary>
        /// Ends with status modifiers disabled, so ReleaseGuardianWing is ignored until the next
        /// Show.
        /// </summary>
        public void Reset()
        {
            Resurrect(DEFAULT_CHARGE);
            DismissGuardianWing();
            isPerfectHarmony = false;
            isBroken = false;
            AreStatusModifiersEnabled = false;
        }

        /// <summary>
        /// Skipped at full charge (loss 0), keeping the current system; otherwise ratio 1 - loss
        /// picks a system, e.g. charge 20 gives loss ≈ 0.677, ratio ≈ 0.323, so system 1, while
        /// charge 50 gives ratio ≈ 0.703, so system 2.
        /// </summary>
        private void DetermineEffects()
        {
            if (HarmonyLossRatio > 0f)
            {
                float ratio = 1f - HarmonyLossRatio;
                bool needsUnfreeze = false;
                if (ratio < .15f)
                {
                    // Particle counts are distinct, so a differing count means a different system;
                    // the new one is unfrozen but the old one is not frozen here.
                    if (!elementSystem[0].ParticleCount.Equals(currentEleSystem.ParticleCount))
                    {
                        currentEleSystem = elementSystem[0];
                        needsUnfreeze = true;
                    }
                }
                else if (ratio < .55f)
                {
                    if (!elementSystem[1].ParticleCount.Equals(currentEleSystem.ParticleCount))
                    {
                        currentEleSystem = elementSystem[1];
                        needsUnfreeze = true;
                    }
                }
                else if (ratio < .75f)
                {
                    if (!elementSystem[2].ParticleCount.Equals(currentEleSystem.ParticleCount))
                    {
                        currentEleSystem = elementSystem[2];
                        needsUnfreeze = true;
                    }
                }
                else
                {
                    if (!elementSystem[3].ParticleCount.Equals(currentEleSystem.ParticleCount))
                    {
                        currentEleSystem = elementSystem[3];
                        needsUnfreeze = true;
                    }
                }
                if (needsUnfreeze)
                    currentEleSystem.UnFreeze();
                // Tint moves from translucent purple at empty toward white as charge rises.
                currentEleSystem.Color = Color.Lerp(new Color(Color.Purple, 155), Color.White, 1f - HarmonyLossRatio);
            }
            CalculatePulseSize();
        }

        /// <summary>
        /// Moves the charge systems from the glass bottom (empty) to 20 pixels below its top (full)
        /// in proportion to charge, e.g. with a scaled half-height of 40, charge 50 puts them 10
        /// pixels below the centre; both share a 64 by 45 box starting there.
        /// </summary>
        private void CalculatePulseSize()
        {
            chargeSystem.Coords = Vector2.Lerp(defaultPos + new Vector2(0, orbGlass.Origin.Y*orbGlass.Scale.Y), defaultPos - new Vector2(0, orbGlass.Origin.Y*orbGlass.Scale.Y - 20), chargeLevel/MAX_CHARGE);
            Rectangle particleBounds;
            particleBounds = new Rectangle();
            particleBounds.X = (int)(chargeSystem.Coords.X - 32f);
            particleBounds.Y = (int) chargeSystem.Coords.Y;
            particleBounds.Width = 64;
            particleBounds.Height = 45;
            chargeSystem.SetParticleBounds(particleBounds);
            sparkleChargeSystem.Coords = chargeSystem.Coords;
            sparkleChargeSystem.SetParticleBounds(particleBounds);
        }

        /// <summary>
        /// Charge below 50 is resurrected to 50; a visible shield is hidden and, after
        /// ResetPerfectHarmony sets 50 and raises the lost event, charge is set to 75.
        /// </summary>
        public void StatScreenReset()
        {
            if (chargeLevel < DEFAULT_CHARGE)
                Resurrect(DEFAULT_CHARGE);
            if (shield.Visible)
            {
                shield.Hide();
                ResetPerfectHarmony();
                chargeLevel = 75f;
            }
            if (guardianWing.Visible)
                DismissGuardianWing();
            AreStatusModifiersEnabled = false;
        }

        /// <summary>
        /// While broken, gain goes to restoringCharge and chargeLevel stays 0, e.g. 12 restoring
        /// plus 6 makes 18, which is at least 15, so the element is restored at charge 25 and
        /// leaves danger.
        /// </summary>
        public void IncreaseHarmony(float amt, float currentMultiplier)
        {
            float cardValue = (amt*currentMultiplier)/CARD_VALUE_SCALE;
            if (!isBroken)
                chargeLevel += cardValue;
            else
                restoringCharge += cardValue;
            // Clamped to 100; the shield is released only if no element is broken.
            if (chargeLevel >= MAX_CHARGE)
            {
                chargeLevel = MAX_CHARGE;
                if (!isPerfectHarmony && elementManager.GetBrokenElementCount() == 0)
                    ReleaseShield();
            }
            if (isBroken && restoringCharge >= MIN_RESTORING_CHARGE)
            {
                isBroken = false;
                RestoredEvent.Invoke();
                ShutOffBackgroundBlink();
                restoringCharge = 0f;
                chargeLevel = 25f;
            }
            // Any charge above 15 clears danger, including the 25 set just above.
            if (chargeLevel > MIN_RESTORING_CHARGE)
                SetOutOfDanger();
            DetermineEffects();
        }

        /// <summary>
        /// Blocked while BindShield is bound or during the tutorial state.
        /// </summary>
        private void ReleaseShield()
        {
            if ((elementBindings & ElementOptions.BindShield) == ElementOptions.BindShield)
                return;
            if (elementManager.GameScreen.GetGameState == GameScreen.GameState.Tutorial)
                return;
            isPerfectHarmony = true;
            shield.Show();
            PerfectHarmonyGainedEvent.Invoke();
        }

        /// <summary>
        /// Raises the event and stops the blinks only on the transition out of danger.
        /// </summary>
        private void SetOutOfDanger()
        {
            if (isInDanger)
            {
                if (OutOfDangerEvent != null)
                    OutOfDangerEvent();
                isInDanger = false;
                ShutOffBackgroundBlink();
            }
        }

        /// <summary>
        /// Resets and removes both blink players, then forces both warning colors transparent so no
        /// mid-blink frame stays on screen.
        /// </summary>
        private void ShutOffBackgroundBlink()
        {
            warningTextBlink.Reset();
            warningTextBlink.RemoveFromWorld();
            warningBackgroundBlink.Reset();
            warningBackgroundBlink.RemoveFromWorld();
            warningBackground.Color = Color.TransparentWhite;
            warningText.Color = Color.TransparentBlack;
        }

        /// <summary>
        /// At 50 or more, loss is a share of the current charge; below 50 it is a share of 50, e.g.
        /// scaleAmt 0.2 takes 80 to 64 but 40 to 30.
        /// </summary>
        public void ReduceHarmony(float scaleAmt)
        {
            // Exact comparison works because breaking sets charge to exactly 0, so later hits are
            // ignored.
            if (chargeLevel.Equals(0f))
                return;
            if (isPerfectHarmony)
                return;
            if (guardianWing.Enabled)
                return;
            if (chargeLevel >= DEFAULT_CHARGE)
                chargeLevel -= chargeLevel*scaleAmt;
            else
                chargeLevel -= DEFAULT_CHARGE*scaleAmt;
            // The break side effects run only on the first drop to zero; charge is then clamped to
            // 0.
            if (chargeLevel <= 0)
            {
                if (!isBroken)
                {
                    isBroken = true;
                    sound.PlaySound("GlassBreak");
                    sound.PlaySound("ElementBreak");
                    elementManager.KillAllPerfectHarmony();
                    BrokenEvent.Invoke();
                }
                chargeLevel = 0f;
            }
            // Danger starts once; Thunder is not restarted if it is already playing.
            if (chargeLevel <= MIN_RESTORING_CHARGE && !isInDanger)
            {
                if (!sound.IsPlaying("Thunder"))
                    sound.PlaySound("Thunder");
                InDangerEvent();
                isInDanger = true;
                warningTextBlink.Reset();
                warningTextBlink.Play();
                warningTextBlink.AddToLevel();
                warningBackgroundBlink.Reset();
                warningBackgroundBlink.Play();
                warningBackgroundBlink.AddToLevel();
            }
            DetermineEffects();
        }

        /// <summary>
        /// Targets follow charge only after isPrepared; each frame the spring force divided by
        /// elapsed milliseconds nudges the smoothed values, which are clamped to 0..255 before the
        /// byte cast.
        /// </summary>
        private void UpdateColors(GameTime gameTime)
        {
            if (isPrepared)
            {
                // At charge 50 the symbol alpha target is about 179 and the glow target 87.5.
                desiredAlpha = MathHelper.Lerp(255, 0, HarmonyLossRatio);
                desiredOrbGlassGlow = MathHelper.Lerp(0, 175, chargeLevel/MAX_CHARGE);
            }
            tmpDesiredAlpha += spring.CalculateForce(newValue: tmpDesiredAlpha, targetVal: desiredAlpha).X/
                               gameTime.ElapsedGameTime.Milliseconds;
            tmpDesiredAlpha = MathHelper.Clamp(tmpDesiredAlpha, 0f, 255f);
            elementGraphic.Color = new Color(elementGraphic.Color, (byte) tmpDesiredAlpha);
            tmpDesiredOrbGlassGlow +=
                spring.CalculateForce(newValue: tmpDesiredOrbGlassGlow, targetVal: desiredOrbGlassGlow).X/gameTime.ms();
            tmpDesiredOrbGlassGlow = MathHelper.Clamp(tmpDesiredOrbGlassGlow, 0f, 255f);
            orbGlassGlow.Color = new Color(orbGlassGlow.Color, (byte) tmpDesiredOrbGlassGlow);
            // Broken particles fade as restoring progresses, e.g. restoringCharge 0 gives alpha
            // 255 and 7.5 gives 127.
            if (isBroken)
            {
                Color color = brokenSystem.Color;
                color.A = (byte) ((MIN_RESTORING_CHARGE - restoringCharge)/MIN_RESTORING_CHARGE*255);
                brokenSystem.Color = color;
                color = brokenSystemRefract.Color;
                color.A = (byte) ((MIN_RESTORING_CHARGE - restoringCharge)/MIN_RESTORING_CHARGE*255);
                brokenSystemRefract.Color = color;
            }
        }

        /// <summary>
        /// Moves the orb layers, symbol and stencil, but not the glow, shine, warning sprites or
        /// particle systems.
        /// </summary>
        private void SetElementCoords(Vector2 coords)
        {
            orbBackground.Coords = coords;
            orbGlass.Coords = coords;
            orbGlassBroken.Coords = coords;
            elementGraphic.Coords = coords;
            stencil.Coords = coords;
        }

        /// <summary>
        /// Touches only the orb background and symbol.
        /// </summary>
        private void SetElementColor(Color color)
        {
            orbBackground.Color = color;
            elementGraphic.Color = color;
        }

        /// <summary>
        /// Broken systems advance only while broken; the charge system pauses while the shield is
        /// visible, and the wing only updates during the Playing state.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            UpdateColors(gameTime);
            if (isBroken)
            {
                brokenSystemRefract.Update(gameTime);
                brokenSystem.Update(gameTime);
            }
            currentEleSystem.Update(gameTime);
            if (!isBroken)
            {
                if (!shield.Visible)
                    chargeSystem.Update(gameTime);
                sparkleChargeSystem.Update(gameTime);
            }
            shield.Update(gameTime);
            if (elementManager.GameScreen.GetGameState == GameScreen.GameState.Playing)
                guardianWing.Update(gameTime);
        }

        internal void DrawBase(GameTime gameTime)
        {
            // The wing is drawn before the orb so it appears behind it.
            guardianWing.Draw(gameTime);
            orbBackground.Draw(gameTime);
        }

        internal void DrawStencil(GameTime gameTime)
        {
            stencil.Draw(gameTime);
        }

        internal void DrawWarningBackground(GameTime gameTime)
        {
            // The warning layers are drawn only in danger.
            if (isInDanger)
                warningBackground.Draw(gameTime);
        }

        internal void DrawCharge(GameTime gameTime)
        {
            if (!isBroken)
            {
                chargeSystem.Draw(gameTime);
                sparkleChargeSystem.Draw(gameTime);
            }
        }

        internal void DrawElement(GameTime gameTime)
        {
            // The shine is skipped once fully transparent.
            if (appearShine.Color.A > 0)
                appearShine.Draw(gameTime);
            elementGraphic.Draw(gameTime);
            if (isInDanger)
                warningText.Draw(gameTime);
        }

        /// <summary>
        /// Swaps to the shattered glass while broken.
        /// </summary>
        internal void DrawGlass(GameTime gameTime)
        {
            if (!isBroken)
            {
                orbGlass.Draw(gameTime);
            }
            else // broken, so show shattered stuff
            {
                orbGlassBroken.Draw(gameTime);
            }
        }

        internal void DrawGlassGlow(GameTime gameTime)
        {
            orbGlassGlow.Draw(gameTime);
        }

        internal void DrawShield(GameTime gameTime)
        {
            shield.Draw(gameTime);
        }

        /// <summary>
        /// No particles are drawn before fadeIn completes; broken swaps the element system for both
        /// broken systems.
        /// </summary>
        internal void DrawParticleSystem(GameTime gameTime)
        {
            if (!isPrepared)
                return;
            if (!isBroken)
                currentEleSystem.Draw(gameTime);
            else
            {
                brokenSystemRefract.Draw(gameTime);
                brokenSystem.Draw(gameTime);
            }
        }

        /// <summary>
        /// Removes the same systems as the cleanup timer's callback, plus the timer, at once
        /// instead of after the delay.
        /// </summary>
        private void KillParticleSystems()
        {
            for (int i = 0; i < elementSystem.Length; i++)
            {
                elementSystem[i].RemoveFromWorld();
            }
            brokenSystemRefract.RemoveFromWorld();
            brokenSystem.RemoveFromWorld();
            cleanUp.RemoveFromWorld();
        }
    }
}
