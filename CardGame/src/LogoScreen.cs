/*
 * Shows a centred studio logo as a timed intro and lets the player skip it. The constructor loads
 * the logo, sets up the script players and queues three steps on an EventSchedular; Show()
 * restarts that schedule. The steps switch bloom on and start its player, then start the fade-in
 * and motion scripts after 450, then start the fade-out and drop the scheduler. The
 * On..._ExecuteOnMember handlers copy each player's current values onto the logo or the bloom
 * effect. The screen closes through Hide() plus HideScreen(), either from EarlyExit on Start or A,
 * or from OnBloomRemove_ExecuteOnClass; Hide raises ScreenExpiredEvent.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PixelBurst_Core;

namespace CardGame
{
    /// <summary>
    /// Displays the studio logo at the beginning of
    /// the game.
    /// </summary>
    public partial class LogoScreen : PBComponent
    {
        /// <summary>
        /// Total span of the intro; the fade-out step is queued at (int)(5500 - 450 - 450) = 4600.
        /// </summary>
        private static readonly float DURATION_LENGTH = 5500f;

        public delegate void ScreenExpired();

        private event ScreenExpired screenExpired;

        /// <summary>
        /// Subscribers are added and removed under a lock on this instance; Hide() invokes them.
        /// </summary>
        public event ScreenExpired ScreenExpiredEvent { add { lock (this) { screenExpired += value; } } remove { lock (this) { screenExpired -= value; } } }

        PixelBurst_Core.SoundManager sound;

        PixelBurst_Core.InputManager input;

        PixelBurst_Core.Bloom bloom;

        PixelBurst_Core.Sprite logo;

        PixelBurst_Core.MotionScriptPlayer motionScript;

        PixelBurst_Core.PBCurvePlayer fadeInCurve;
        PixelBurst_Core.PBCurvePlayer fadeOutCurve;

        PixelBurst_Core.GenericScriptPlayer bloomPlayer;

        PixelBurst_Core.EventSchedular schedular;

        /// <summary>
        /// Set by EarlyExit so OnBloomRemove_ExecuteOnClass does not call Hide() again and raise
        /// ScreenExpiredEvent a second time.
        /// </summary>
        bool hasEarlyExited;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogoScreen"/> class.
        /// </summary>
        public LogoScreen()
        {
            Microsoft.Xna.Framework.Game game = PixelBurst_Core.PBComponent.Game;

            sound = PixelBurst_Core.SoundManager.GetSoundManager();

            input = PixelBurst_Core.InputManager.GetInputManager();

            bloom = PixelBurst_Core.World.PostProcessEffects.GetEffect<PixelBurst_Core.Bloom>();

            logo = new PixelBurst_Core.Sprite();
            logo.LoadTexture("Menu//Logo Screen//logo_studio_Artist_Revised");
            logo.CenterOrigin();
            logo.Coords = PixelBurst_Core.World.WorldProperties.DesiredResolution / 2f;
            // The logo starts fully transparent, so nothing shows until the fade-in curve raises
            // its alpha.
            logo.Color = Color.TransparentWhite;

            SetUpScripts();

            schedular = new EventSchedular();
            // This step has no delay argument, so bloom comes up first, ahead of the logo fade-in
            // queued with 450.
            schedular.Schedule(() =>
            {
                bloom.Visible = true;

                bloomPlayer.Reset();
                bloomPlayer.Play();
                bloomPlayer.AddToLevel();
            });

            schedular.Schedule(() =>
            {
                fadeInCurve.Reset();
                fadeInCurve.Play();
                fadeInCurve.AddToLevel();

                motionScript.Reset();
                motionScript.Play();
                motionScript.AddToLevel();
            }, 450);

            schedular.Schedule(() =>
            {
                fadeOutCurve.Reset();
                fadeOutCurve.Play();
                fadeOutCurve.AddToLevel();

                // The scheduler drops itself after its last step, so the sequence does not repeat
                // until Show() resets it and adds it back.
                schedular.RemoveFromWorld();
            }, (int)(DURATION_LENGTH - 450f - 450f));

            DrawOrder = 100;

            AddToLevel();
        }

        public void Show()
        {
            Visible = true;

            // Resetting before unpausing makes a second Show() replay the whole sequence from its
            // first step.
            schedular.Reset();
            schedular.IsPaused = false;
            schedular.AddToLevel();
        }

        public void Hide()
        {
            Visible = false;

            // Subscribers are only notified if at least one has attached.
            if (screenExpired != null)
                screenExpired();
        }

        private void HideScreen()
        {
            RemoveFromWorld();
        }

        public override void Update(GameTime gameTime)
        {
            logo.Update(gameTime);

            UpdateInput();
        }

        private void EarlyExit()
        {
            hasEarlyExited = true;

            Hide();
            HideScreen();

            // The scheduler is paused and removed so the fade-out step cannot fire after the
            // screen has closed.
            schedular.Reset();
            schedular.IsPaused = true;
            schedular.RemoveFromWorld();

            motionScript.Reset();
            motionScript.Pause();
            motionScript.RemoveFromWorld();
        }

        private void UpdateInput()
        {
            // Skipping is ignored while the screen is hidden or the game window is not active.
            if (Visible && PBComponent.Game.IsActive)
            {
                // A non-null result from ButtonClicked counts as a press; either Start or A skips
                // the logo.
                if (input.ButtonClicked(Buttons.Start) != null ||
                    input.ButtonClicked(Buttons.A) != null)
                {
                    sound.PlaySound("SkipLogoChime");

                    EarlyExit();
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
                return;

            logo.Draw(gameTime);
        }

        private void OnMotionScriptPlay_ExecuteOnMember()
        {
            logo.Scale = motionScript.GetScale();
            logo.Rotation = motionScript.GetRotation();
        }

        private void OnMotionScriptEnd_ExecuteOnClass()
        {
            motionScript.RemoveFromWorld();
        }

        private void OnFadeInPlay_ExecuteOnMember()
        {
            // Keeps the logo's RGB and replaces only its alpha with the curve's current value.
            logo.Color = new Color(logo.Color, fadeInCurve.Evaluate());
        }

        private void OnFadeOutPlay_ExecuteOnMember()
        {
            logo.Color = new Color(logo.Color, fadeOutCurve.Evaluate());
        }

        private void OnBloomPlay_ExecuteOnMember()
        {
            bloom.ExtractIntensity = bloomPlayer.Evaluate("ExtractIntensity")[0];
            bloom.BloomIntensity = bloomPlayer.Evaluate("BloomIntensity")[0];
        }

        private void OnBloomRemove_ExecuteOnClass()
        {
            // On a normal run this is where the screen closes once the bloom player is removed.
            if (!hasEarlyExited)
            {
                // Ugly way to hide and then remove
                Hide();
                HideScreen();
            }

            bloomPlayer.RemoveFromWorld();
            bloom.Visible = false;
        }
    }
}
