/*
 * Drives the flight and burst effect of a card that rockets away. The effect has a flame, smoke
 * and flare particle trail, a glow behind the card, and a point light in the NorMap2D post-process
 * effect. Show attaches the effect to a card, and each Update then updates that card and moves the
 * trail, glow and light to its position. Hide hides the card, fades the trail, plays an expanding
 * ring and starts a removal timer. When the timer fires, HideRocket clears the card and raises
 * HideCompletedEvent with this rocket.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using PixelBurst_Core;
using IntermediateStructs;

namespace CardGame
{
    public class Rocket : PBComponent
    {
        /// <summary>
        /// The base order rockets render at
        /// </summary>
        public const int INITIAL_DRAW_ORDER = 3500;
        /// <summary>
        /// Raised from HideRocket once the removal timer ends, after the card reference has been
        /// cleared.
        /// </summary>
        public delegate void HideCompleted(Rocket rocket);
        public event HideCompleted HideCompletedEvent;

        private SoundManager sound;

        /// <summary>
        /// Shared by all rockets: incremented in Show and decremented in HideRocket, so it counts
        /// rockets that have been shown and not yet fully removed.
        /// </summary>
        private static int activeRockets = 0;
        private Card parent;
        private ColorCurvePlayer fadeOutPlayer;
        /// <summary>
        /// Static, and every constructor rebuilds it, so ParticleParameterData returns the
        /// parameters from the most recently constructed rocket.
        /// </summary>
        private static ParticleParameters fireParticle;
        private DynamicParticleSystem rocketingCardParticleSystem;
        private DynamicParticleSystem brightFlareParticleSystem;
        private DynamicParticleSystem smokeParticleSystem;
        private ParticleSystemGroup rocketGroup;
        private Timer removeTimer;
        private Sprite explosionRing;
        private PBCurvePlayer scaleCurve;
        private ColorCurvePlayer ringFade;
        private Sprite shine;

        public static ParticleParameters ParticleParameterData { get { return fireParticle; } }
        /// <summary>
        /// Registered with the NorMap2D effect in Show and unregistered in Hide; Update keeps it on
        /// the card's position.
        /// </summary>
        public NorMap2D.PointLight Light { get; private set; }

        public Card Parent
        {
            get { return parent; }
        }

        /// <summary>
        /// Builds every resource up front; nothing is drawn at a card's position until Show
        /// supplies the card that Update and the draw methods use.
        /// </summary>
        public Rocket()
            : base()
        {
            Game g = PBComponent.Game;
            sound = SoundManager.GetSoundManager();

            shine = new Sprite();
            shine.Texture = g.Content.Load<Texture2D>("Game/LargeCardGlow");
            shine.Origin = new Vector2(shine.Texture.Width / 2, shine.Texture.Height / 2);
            shine.Color = Color.TransparentWhite;
            shine.Visible = false;
            shine.Enabled = false;

            /// <summary>
            /// Create the fire particle parameter data for the rockets
            /// </summary>
            fireParticle = new ParticleParameters();
            fireParticle.startScale = new Vector2(.7f);
            fireParticle.scaleVariance = new Vector2(.2f);
            fireParticle.endScale = Vector2.One;
            fireParticle.lifeTime = 300f;
            fireParticle.lifetimeVariance = 175f;
            fireParticle.rotationAmt = 3f;
            fireParticle.rotationVariance = 5f;
            fireParticle.Blending = ParticleParameters.BlendType.Additive;
            fireParticle.Texture = g.Content.Load<Texture2D>("Game//Flame");
            fireParticle.speed = 2f;
            fireParticle.acceleration = new Vector2(0, 328f);
            fireParticle.startColor = new Color(Color.White, (byte)150);
            fireParticle.endColor = Color.TransparentWhite;
            /// <summary>
            /// Create the fire particle system
            /// </summary>
            rocketingCardParticleSystem = new DynamicParticleSystem(125, Vector2.Zero, 0f, 360f, 0f, ref fireParticle, DynamicParticleSystem.Priority.High);
            // Set to emit endlessly; the shown code never stops the trail and instead fades it out
            // through the group color after Hide.
            rocketingCardParticleSystem.IsInfinite = true;
            rocketingCardParticleSystem.SaveState = false;
            rocketingCardParticleSystem.AutoSetRenderStates = false;

            /// <summary>
            /// Create the smoke particle parameter data for the rockets
            /// </summary>
            ParticleParameters smokeParticle;
            smokeParticle = new ParticleParameters();
            smokeParticle.startScale = new Vector2(.8f);
            smokeParticle.scaleVariance = new Vector2(.3f);
            smokeParticle.endScale = Vector2.One;
            smokeParticle.lifeTime = 500f;
            smokeParticle.lifetimeVariance = 175f;
            smokeParticle.rotationAmt = 3f;
            smokeParticle.rotationVariance = 5f;
            smokeParticle.Blending = ParticleParameters.BlendType.Additive;
            smokeParticle.Texture = g.Content.Load<Texture2D>("Game//Smoke");
            smokeParticle.speed = 2f;
            smokeParticle.acceleration = new Vector2(0, 328f);
            smokeParticle.startColor = new Color(Color.White, (byte)125);
            smokeParticle.endColor = Color.TransparentWhite;
            /// <summary>
            /// Create the smoke particle system for the rockets
            /// </summary>
            smokeParticleSystem = new DynamicParticleSystem(175, Vector2.Zero, 0f, 360f, 0f, ref smokeParticle, DynamicParticleSystem.Priority.High);
            smokeParticleSystem.IsInfinite = true;
            smokeParticleSystem.SaveState = false;
            smokeParticleSystem.AutoSetRenderStates = false;

            /// <summary>
            /// Create the bright flash particle parameter data for the rockets
            /// </summary>
            ParticleParameters brightFlareParticle;
            brightFlareParticle = new ParticleParameters();
            brightFlareParticle.startScale = new Vector2(.8f);
            brightFlareParticle.endScale = Vector2.One;
            brightFlareParticle.lifeTime = 125f;
            brightFlareParticle.lifetimeVariance = 175f;
            brightFlareParticle.rotationAmt = 3f;
            brightFlareParticle.rotationVariance = 5f;
            brightFlareParticle.Blending = ParticleParameters.BlendType.LinearDodge;
            brightFlareParticle.Texture = g.Content.Load<Texture2D>("Game//YellowFlare");
            brightFlareParticle.speed = 2f;
            brightFlareParticle.acceleration = new Vector2(0, 328f);
            brightFlareParticle.startColor = new Color(Color.White, (byte)165);
            brightFlareParticle.endColor = Color.TransparentWhite;
            /// <summary>
            /// Create the bright flash particle system for the rockets
            /// </summary>
            brightFlareParticleSystem = new DynamicParticleSystem(75, Vector2.Zero, 0f, 360, 0f, ref brightFlareParticle, DynamicParticleSystem.Priority.High);
            brightFlareParticleSystem.IsInfinite = true;
            brightFlareParticleSystem.SaveState = false;
            brightFlareParticleSystem.AutoSetRenderStates = false;

            /// <summary>
            /// Add the three particle systems to the rocket group
            /// </summary>
            rocketGroup = new ParticleSystemGroup();
            rocketGroup.AddSystem(rocketingCardParticleSystem);
            rocketGroup.AddSystem(smokeParticleSystem);
            rocketGroup.AddSystem(brightFlareParticleSystem);
            // From here on the three systems are positioned, colored, updated and drawn together
            // through this group.
            rocketGroup.SetRenderMethod(DynamicParticleSystem.RenderTechnique.Unified);

            explosionRing = new Sprite();
            explosionRing.Texture = g.Content.Load<Texture2D>("Game/BrightRing");
            explosionRing.Origin = new Vector2(explosionRing.Texture.Width / 2, explosionRing.Texture.Height / 2);
            explosionRing.Color = Color.White;
            PBCurve scaleCurveData = new PBCurve();
            // The ring scale grows from 0 at the start to 1 at 300, the same length as the removal
            // timer and the ring fade.
            scaleCurveData.AddKey(new CurveKey(0, 0));
            scaleCurveData.AddKey(new CurveKey(300, 1));
            scaleCurve = new PBCurvePlayer(scaleCurveData);
            // Stays paused until Hide, and Draw shows the ring only while this curve is not
            // paused.
            scaleCurve.Pause();

            /// <summary>
            /// Create the timer that removes the rockets from the world
            /// </summary>
            removeTimer = new Timer(300f, HideRocket);
            // The timer is paused and taken out of the world so it cannot run until Hide resets it
            // and adds it to the level.
            removeTimer.Pause();
            removeTimer.RemoveFromWorld();

            /// <summary>
            /// Create the fading curve player
            /// </summary>
            ColorCurve fadeOut = new ColorCurve();
            fadeOut.AddColorKey(Color.White, 0);
            // The trail color goes from white to transparent over 250, so it has faded out before
            // the 300 removal timer fires.
            fadeOut.AddColorKey(Color.TransparentWhite, 250);
            fadeOutPlayer = new ColorCurvePlayer(fadeOut);
            fadeOutPlayer.Pause();

            fadeOut = new ColorCurve();
            fadeOut.AddColorKey(Color.TransparentWhite, 0);
            // Ring color fades in over the first 50, holds white until 250 and fades out by 300;
            // for example, at 275 it is halfway between white and transparent.
            fadeOut.AddColorKey(Color.White, 50);
            fadeOut.AddColorKey(Color.White, 250);
            fadeOut.AddColorKey(Color.TransparentWhite, 300);
            ringFade = new ColorCurvePlayer(fadeOut);
            ringFade.Pause();

            Light = new NorMap2D.PointLight(Vector3.Zero, Color.TransparentWhite, Color.TransparentWhite, 550);
        }

        public void Show(Card parent)
        {
            // Example: with two rockets already active this rocket gets 3502, so rockets shown at
            // the same time have distinct draw orders.
            this.DrawOrder = INITIAL_DRAW_ORDER + activeRockets;
            this.parent = parent;
            this.shine.Color = Color.White;
            shine.Coords = parent.Coords;
            shine.Scale = parent.Scale;
            shine.Rotation = parent.Rotation;
            // The trail starts at the card and is moved with it each Update; its color is reset to
            // white in case an earlier Hide faded it.
            rocketGroup.Coords = parent.Coords;
            rocketGroup.SetColor(Color.White);
            this.sound.PlaySound("Rocket");
            scaleCurve.Reset();
            // Reset and paused so the explosion ring is not drawn during the flight.
            scaleCurve.Pause();
            activeRockets++;
            Light.DiffuseColor = Color.White;
            Light.SpecularColor = Color.TransparentWhite;
            // The light is added here and removed in Hide, so each Show is paired with one Hide to
            // keep the effect's light list balanced.
            World.PostProcessEffects.GetEffect<NorMap2D>().AddPointLight(Light);
        }

        public void Hide()
        {
            // Hiding the card makes DrawGlow and DrawCard skip drawing from this point on.
            this.parent.Visible = false;
            this.fadeOutPlayer.Reset();
            this.fadeOutPlayer.Play();
            this.removeTimer.Reset();
            this.removeTimer.Resume();
            // Adding the timer to the level starts it ticking; when its 300 runs out it calls
            // HideRocket.
            this.removeTimer.AddToLevel(0, 0);
            shine.Color = Color.TransparentWhite;
            sound.PlaySound("MoneyBagRocketGain");
            // The ring is placed where the card is at the moment of the burst; Update never moves
            // it afterwards.
            explosionRing.Coords = parent.Coords;
            scaleCurve.Reset();
            scaleCurve.Play();
            ringFade.Reset();
            ringFade.Play();
            World.PostProcessEffects.GetEffect<NorMap2D>().RemovePointLight(Light);
        }

        private void HideRocket()
        {
            // Resetting, pausing and removing the timer returns it to the state set in the
            // constructor, ready for the next Hide.
            this.removeTimer.Reset();
            this.removeTimer.Pause();
            this.removeTimer.RemoveFromWorld();
            // Balances the increment in Show, so later rockets get lower draw-order offsets again.
            activeRockets--;
            this.parent = null;
            HideCompletedEvent(this);
        }

        /// <summary>
        /// Updates the position of the shine on the card
        /// </summary>
        private void UpdateShine(GameTime gameTime)
        {
            shine.Coords = parent.Coords;
            shine.Rotation = parent.Rotation;
            shine.Scale = parent.Scale;
        }

        public override void Update(GameTime gameTime)
        {
            fadeOutPlayer.Update(gameTime);
            scaleCurve.Update(gameTime);
            ringFade.Update(gameTime);
            // The card is updated from here together with its effect.
            parent.Update(gameTime);
            if (parent != null)
            {
                // The trail emitter follows the card's current position before the particle
                // systems advance.
                rocketGroup.Coords = parent.Coords;
                rocketGroup.Update(gameTime);
            }

            // The trail color follows the fade only after Hide starts it; before that it keeps the
            // white set in Show.
            if (!fadeOutPlayer.IsPaused)
            {
                this.rocketGroup.SetColor(fadeOutPlayer.GetColor());
            }

            if (!scaleCurve.IsPaused)
            {
                explosionRing.Scale = new Vector2(scaleCurve.Evaluate());
            }

            // Assigned every frame, unlike the scale, but the ring is only drawn while the scale
            // curve is playing.
            explosionRing.Color = ringFade.GetColor();
            UpdateShine(gameTime);
            // Keeps the point light on the card's position each frame.
            Light.Pos = new Vector3(parent.Coords, 10f);
            base.Update(gameTime);
        }

        /// <summary>
        /// Lets the caller draw the glow in its own pass, apart from the card and trail; nothing is
        /// drawn once Hide has hidden the card.
        /// </summary>
        public void DrawGlow(GameTime gameTime)
        {
            if (!parent.Visible)
            {
                return;
            }

            shine.Draw(gameTime);
        }

        /// <summary>
        /// Draws the card separately from Draw, which renders only the trail and the explosion
        /// ring; it skips the card after Hide.
        /// </summary>
        public void DrawCard(GameTime gameTime)
        {
            if (!parent.Visible)
            {
                return;
            }

            parent.Draw(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Trail particles keep drawing after Hide while their color fades, until HideRocket
            // raises the completion event.
            this.rocketGroup.Draw(gameTime);
            if (!scaleCurve.IsPaused)
            {
                explosionRing.Draw(gameTime);
            }
            base.Draw(gameTime);
        }
    }
}
