/*
 * Shows an end-of-level stats screen, reveals its figures one row at a time, waits for the player,
 * then fades out and saves. Show stores the level's stats and starts a one-second timer, whose
 * callback FinishShowing adds the screen to the level. FinishShowing then fades in a background
 * that springs from half to full scale, starts four edge sparkle systems and plays a fading level
 * title. When the title fade completes, a 325 ms timer reveals one StatusBar per tick, each 55
 * units below the last, with letter ratings and new-best flags checked against StatsManager. After
 * the last bar, A on controller one calls Hide, which fades everything out, freezes the sparkles
 * and writes stats to disk; the end of the fade removes the screen and raises
 * StatsScreenHiddenEvent.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using PixelBurst_Core;

using SpriteSheetRuntime;
using System.Globalization;

namespace CardGame
{
    /// <summary>
    /// Runs as a layer-independent component: Update advances every curve, the scale spring and the
    /// bars, and Draw paints the background, bars, title and continue button.
    /// </summary>
    public class StatsScreen : PBComponent
    {
        #region Input

        /// <summary>
        /// Both managers are fetched once in the constructor through their static getters.
        /// </summary>
        private InputManager input;
        private SoundManager sound;

        /// <summary>
        /// Becomes true only after every bar is visible; it gates the A-button check in UpdateInput
        /// and the button fade-in in Update.
        /// </summary>
        private bool inputEnabled = false;

        #endregion

        /// <summary>
        /// Assigned by Show and read by FinishShowing, the rating methods and Hide, so Show must
        /// run before the delayed timer fires.
        /// </summary>
        private LevelStats levelStats;

        /// <summary>
        /// Used only for the total harmony shown in the final bar.
        /// </summary>
        private GameScreen gameScreen;

        #region Scale and Camera

        private Sprite background;
        /// <summary>
        /// fadeInPlayer brings the background's alpha up; fadeOutPlayer takes it down, and its
        /// completion calls HideScreen.
        /// </summary>
        private ColorCurvePlayer fadeInPlayer, fadeOutPlayer;

        /// <summary>
        /// CalculateForce fills this array, but Update only reads element 0.
        /// </summary>
        private Vector2[] springForces = new Vector2[2];
        private Spring spring = new Spring(0f, 2.75f);

        /// <summary>
        /// desiredScale is the target the spring pulls background.Scale toward; each show starts at
        /// startScale and aims at showScale.
        /// </summary>
        private Vector2 desiredScale, startScale, endScale, showScale;

        /// <summary>
        /// Centre of the back buffer, halved in integer arithmetic before becoming a float, so a
        /// width of 1281 gives 640.
        /// </summary>
        private Vector2 screenCenter;

        private DesatAndBlur desatAndBlur = new DesatAndBlur();

        #endregion

        #region Sparkles

        DynamicParticleSystem sparklesLeftSystem;
        DynamicParticleSystem sparklesTopSystem;
        DynamicParticleSystem sparklesRightSystem;
        DynamicParticleSystem sparklesBottomSystem;

        /// <summary>
        /// Started by Hide and fires after 1000 ms to remove the four sparkle systems from the
        /// world.
        /// </summary>
        Timer cleanUp;
        #endregion

        #region Stats

        /// <summary>
        /// Revealed in the order ShowNextStat checks them, which differs from this declaration
        /// order.
        /// </summary>
        StatusBar startingCashStat, endingCashStat, cashEarnedOrLostStat, levelTimeStat,
            longestChainStat, largestPayoutStat, totalChainsCreatedStat, orphanedCardsStat, bankAccountStat;

        /// <summary>
        /// Running position of the next bar; reset near the top of the background for the first bar
        /// and moved down 55 for each later one.
        /// </summary>
        Vector2 statPos;

        /// <summary>
        /// Paused until introFadeCurve completes, then fires every 325 ms to reveal the next bar.
        /// </summary>
        Timer showNextStatTimer;
        /// <summary>
        /// Puts one second between a call to Show and the screen appearing.
        /// </summary>
        Timer finishShowingScreenTimer;

        #endregion

        #region Level Information

        /// <summary>
        /// Title line, empty until FinishShowing builds it from the level number.
        /// </summary>
        private Text introText;
        private SpriteFont font;
        private ColorCurvePlayer introFadeCurve;

        #endregion

        #region Buttons

        /// <summary>
        /// The A-button image sits centred on its background plate near the lower-right corner.
        /// </summary>
        private Sprite button, buttonBackground;
        private ColorCurvePlayer fadeInButtonCurve;

        #endregion

        public StatsScreen(GameScreen gameScreen)
        {
            // Sparkle systems use DrawOrder 550, a larger value than this screen's 350.
            IsLayerIndependent = true;
            DrawOrder = 350;

            this.input = InputManager.GetInputManager();
            this.sound = SoundManager.GetSoundManager();
            this.gameScreen = gameScreen;

            screenCenter = new Vector2();
            screenCenter.X = PBComponent.Game.GraphicsDevice.PresentationParameters.BackBufferWidth / 2;
            screenCenter.Y = PBComponent.Game.GraphicsDevice.PresentationParameters.BackBufferHeight / 2;

            statPos = screenCenter;

            inputEnabled = false;

            // Both are half size, and desiredScale is set to showScale (full size) on show, so the
            // spring grows the background from 0.5 to 1.
            startScale = new Vector2(.5f, .5f);
            endScale = new Vector2(.5f, .5f);
            showScale = new Vector2(1f, 1f);
            
            this.background = new Sprite();
            background.LoadTexture("Menu/Stats Screen/StatsScreen3");
            // With the origin at the texture centre, placing Coords at the screen centre centres
            // the image, and scaling grows it about its middle.
            background.Origin = new Vector2(background.Texture.Width / 2, background.Texture.Height / 2);
            // Starts invisible; Update replaces Color with the fade-in curve's value.
            background.Color = Color.TransparentWhite;
            background.Scale = startScale;
            background.Coords = screenCenter;

            buttonBackground = new Sprite();
            buttonBackground.Texture = Game.Content.Load<Texture2D>("Menu/Stats Screen/ContinueBackground");
            buttonBackground.Origin = new Vector2(66f, 67f);
            Vector2 temp = new Vector2();
            // At 88% of each dimension, a 1280x720 buffer puts the plate at (1126.4, 633.6).
            temp.X = Game.GraphicsDevice.PresentationParameters.BackBufferWidth * .88f;
            temp.Y = Game.GraphicsDevice.PresentationParameters.BackBufferHeight * .88f;
            buttonBackground.Coords = temp;
            buttonBackground.Color = Color.TransparentWhite;

            button = new Sprite();
            button.Texture = Game.Content.Load<Texture2D>("Controller Images/xboxControllerButtonA");
            button.Origin = new Vector2(button.Texture.Width / 2, button.Texture.Height / 2);
            // Shares the plate's coordinates so the button is drawn centred over it.
            button.Coords = buttonBackground.Coords;
            button.Color = Color.TransparentWhite;
            button.Scale = new Vector2(.65f, .65f);

            this.startingCashStat = new StatusBar();
            this.endingCashStat = new StatusBar();
            this.cashEarnedOrLostStat = new StatusBar();
            this.levelTimeStat = new StatusBar();
            this.totalChainsCreatedStat = new StatusBar();
            this.longestChainStat = new StatusBar();
            this.largestPayoutStat = new StatusBar();
            this.orphanedCardsStat = new StatusBar();
            this.bankAccountStat = new StatusBar();

            this.font = GameFonts.GetFont("PrimerPrint_Regular");
            introText = new Text("", font, screenCenter, Vector2.One, 0, Color.Black);

            // One parameter set, passed by ref, is used by all four edge systems; they differ only
            // in the two numbers after the position and in their bounds.
            SpriteSheet spriteSheet = Game.Content.Load<SpriteSheet>("ExplosionParticleSpriteSheet");

            ParticleParameters particle = new ParticleParameters();
            particle.startScale = new Vector2(1.75f, 1.75f);
            particle.scaleVariance = new Vector2(2.5f, 2.5f);
            particle.endScale = Vector2.Zero;
            particle.lifeTime = 300f;
            particle.lifetimeVariance = 600f;
            particle.rotationAmt = 3f;
            particle.rotationVariance = 5f;
            particle.Blending = ParticleParameters.BlendType.Additive;
            particle.Texture = spriteSheet.Texture;
            particle.useAsSpriteSheet = true;
            particle.SourceRectangle = spriteSheet["SmallSparkleParticle"];
            particle.speed = 1f;
            particle.speedVariance = 2f;
            particle.acceleration = new Vector2(0f, 10f);
            particle.startColor = new Color(Color.OrangeRed, 255);
            particle.endColor = new Color(Color.Orange, 0);

            // The background's origin is half its texture size, so Coords minus Origin is the
            // top-left corner of the unscaled texture centred on screen; this strip is 40 wide
            // down its left side.
            sparklesLeftSystem = new DynamicParticleSystem(825, Vector2.Zero, 160f, 210f, 0f, ref particle, DynamicParticleSystem.Priority.High);
            sparklesLeftSystem.DrawOrder = 550;
            sparklesLeftSystem.IsLayerIndependent = true;
            sparklesLeftSystem.SaveState = false;
            Rectangle coords = new Rectangle();
            coords.X = (int)(background.Coords.X - background.Origin.X);
            coords.Y = (int)(background.Coords.Y - background.Origin.Y);
            coords.Width = 40;
            coords.Height = background.RectangleCoords.Height;
            sparklesLeftSystem.SetParticleBounds(coords);

            // Uses the same particle settings as the left strip, with a range of -20 to 20 where
            // the left strip uses 160 to 210.
            sparklesRightSystem = new DynamicParticleSystem(825, Vector2.Zero, -20f, 20f, 0f, ref particle, DynamicParticleSystem.Priority.High);
            sparklesRightSystem.DrawOrder = 550;
            sparklesRightSystem.IsLayerIndependent = true;
            sparklesRightSystem.SaveState = false;

            coords = new Rectangle();
            coords.X = (int)(background.RectangleCoords.Left + background.Origin.X - 40);
            coords.Y = (int)(background.Coords.Y - background.Origin.Y);
            coords.Width = 40;
            coords.Height = background.RectangleCoords.Height;
            sparklesRightSystem.SetParticleBounds(coords);

            sparklesTopSystem = new DynamicParticleSystem(825, Vector2.Zero, 250f, 290f, 0f, ref particle, DynamicParticleSystem.Priority.High);
            sparklesTopSystem.DrawOrder = 550;
            sparklesTopSystem.IsLayerIndependent = true;
            sparklesTopSystem.SaveState = false;

            // Top strip: full background width, 40 tall, starting at the same top-left corner.
            coords = new Rectangle();
            coords.X = (int)(background.Coords.X - background.Origin.X);
            coords.Y = (int)(background.Coords.Y - background.Origin.Y);
            coords.Width = background.RectangleCoords.Width;
            coords.Height = 40;
            sparklesTopSystem.SetParticleBounds(coords);

            sparklesBottomSystem = new DynamicParticleSystem(825, Vector2.Zero, 70f, 110f, 0f, ref particle, DynamicParticleSystem.Priority.High);
            sparklesBottomSystem.DrawOrder = 550;
            sparklesBottomSystem.IsLayerIndependent = true;
            sparklesBottomSystem.SaveState = false;

            coords = new Rectangle();
            coords.X = (int)(background.Coords.X - background.Origin.X);
            coords.Y = background.RectangleCoords.Height - 40;
            coords.Width = background.RectangleCoords.Width;
            coords.Height = 40;
            sparklesBottomSystem.SetParticleBounds(coords);

            // All timers start paused and are resumed at the right stage of the show/hide
            // sequence.
            this.showNextStatTimer = new Timer(325, ShowNextStat);
            this.showNextStatTimer.Pause();

            this.cleanUp = new Timer(1000, CleanUp);
            this.cleanUp.Pause();

            this.finishShowingScreenTimer = new Timer(1000, FinishShowing);
            this.finishShowingScreenTimer.Pause();
            // This timer is also kept out of the world until Show adds it back.
            this.finishShowingScreenTimer.RemoveFromWorld();

            // Must follow the timer construction above, because SetUpCurves subscribes
            // showNextStatTimer.Resume to the title fade.
            SetUpCurves();
        }

        /// <summary>
        /// Fade-in and fade-out are advanced with elapsed milliseconds in Update, so their key
        /// times are in milliseconds.
        /// </summary>
        private void SetUpCurves()
        {
            ColorCurve curve = new ColorCurve();
            curve.AddColorKey(Color.TransparentWhite, 0);
            curve.AddColorKey(Color.White, 350);
            fadeInPlayer = new ColorCurvePlayer(curve);
            fadeInPlayer.Pause();

            curve = new ColorCurve();
            curve.AddColorKey(Color.White, 0);
            // 700 ms fade to transparent; its completion event calls HideScreen to tear the screen
            // down.
            curve.AddColorKey(Color.TransparentWhite, 700);
            fadeOutPlayer = new ColorCurvePlayer(curve);
            fadeOutPlayer.Pause();
            fadeOutPlayer.ScriptCompletedEvent += HideScreen;

            curve = new ColorCurve();
            // The title fades in over 475, holds until 1675 and is gone by 1950; completing
            // resumes the stat timer, so the first bar appears 325 ms later.
            curve.AddColorKey(Color.TransparentBlack, 0);
            curve.AddColorKey(Color.Black, 475);
            curve.AddColorKey(Color.Black, 1675);
            curve.AddColorKey(Color.TransparentBlack, 1950);
            introFadeCurve = new ColorCurvePlayer(curve);
            introFadeCurve.Pause();
            introFadeCurve.ScriptCompletedEvent += showNextStatTimer.Resume;

            curve = new ColorCurve();
            curve.AddColorKey(Color.TransparentWhite, 0);
            // The continue button fades in over 1500 once every bar is shown.
            curve.AddColorKey(Color.White, 1500);
            fadeInButtonCurve = new ColorCurvePlayer(curve);
            fadeInButtonCurve.Pause();
        }

        /// <summary>
        /// Does not display anything immediately; it stores the stats and arms the one-second delay
        /// that leads to FinishShowing.
        /// </summary>
        public void Show(LevelStats levelStats)
        {
            this.levelStats = levelStats;

            GC.Collect();

            // Reset before Resume so a repeated call restarts the full second.
            finishShowingScreenTimer.Reset();
            finishShowingScreenTimer.Resume();
            finishShowingScreenTimer.AddToLevel();
        }

        /// <summary>
        /// Callback of finishShowingScreenTimer; sets every piece of the screen to its starting
        /// state and starts the intro.
        /// </summary>
        private void FinishShowing()
        {
            // Reset and removed so the timer fires only once per Show.
            finishShowingScreenTimer.Reset();
            finishShowingScreenTimer.RemoveFromWorld();

            // For level 3 this reads "Level 3 Stats"; an origin of half the measured size centres
            // it on screenCenter.
            introText.TextString = "Level " + levelStats.localStats.level + " Stats";
            introText.Origin = font.MeasureString(introText.TextString) / 2;
            // Matches the first key of introFadeCurve so the title cannot flash before the first
            // Update.
            introText.Color = Color.TransparentBlack;

            desatAndBlur.Show();
            inputEnabled = false;

            // Registers this component so its Update and Draw start running.
            AddToLevel();

            background.Scale = startScale;
            desiredScale = showScale;

            // Update lets fadeOutPlayer overwrite the background colour whenever it is not paused,
            // so it must be paused for the fade-in to show.
            fadeOutPlayer.Pause();
            fadeInPlayer.Reset();
            fadeInPlayer.Play();
            fadeInPlayer.Reset();
            fadeInPlayer.Play();

            introFadeCurve.Reset();
            introFadeCurve.Play();

            // Hide froze these systems and CleanUp removed them, so each show re-adds and
            // unfreezes them.
            sparklesLeftSystem.AddToLevel();
            sparklesTopSystem.AddToLevel();
            sparklesRightSystem.AddToLevel();
            sparklesBottomSystem.AddToLevel();

            sparklesBottomSystem.UnFreeze();
            sparklesLeftSystem.UnFreeze();
            sparklesRightSystem.UnFreeze();
            sparklesTopSystem.UnFreeze();
        }

        #region Show Stats

        /// <summary>
        /// Each tick shows the first bar that is not yet visible; Visible is the only progress
        /// marker, and HideScreen hides them all so the next show starts at the top.
        /// </summary>
        private void ShowNextStat()
        {
            // Restarts the 325 ms countdown for the following bar.
            showNextStatTimer.Reset();
            if (!startingCashStat.Visible)
            {
                statPos = screenCenter;
                // For a 600-high texture on a 720-high buffer: 360 − (300 − 105) = 165.
                statPos.Y -= background.Origin.Y - 105f;
                startingCashStat.Show(statPos, "Start Harmony", ((int)levelStats.StartingHarmony).ToString(CultureInfo.InvariantCulture), "");
            }
            else if (!endingCashStat.Visible)
            {
                statPos.Y += 55;
                endingCashStat.Show(statPos, "End Harmony", ((int)levelStats.EndingHarmony).ToString(CultureInfo.InvariantCulture), "");
            }
            else if (!cashEarnedOrLostStat.Visible)
            {
                statPos.Y += 55;
                string cashStr = "";

                // A change of exactly zero is labelled as lost.
                if (levelStats.localStats.levelHarmony > 0)
                    cashStr = "Har. Gained";
                else
                    cashStr = "Har. Lost";

                string rating = CalculateCashEarnedRating();
                // Compared with the stored best before Hide calls StatsManager.UpdateFields, so
                // the flag reflects the previous record.
                bool newBest = levelStats.localStats.levelHarmony > StatsManager.GetBestLevelCash;

                // The label already says gained or lost, so the absolute value is shown.
                cashEarnedOrLostStat.Show(statPos, cashStr, Math.Abs((int)levelStats.localStats.levelHarmony).ToString(CultureInfo.InvariantCulture), rating, newBest);
            }
            else if (!levelTimeStat.Visible)
            {
                statPos.Y += 55;
                // Only the Minute and Second parts are used: 2 min 5 s reads "2m 5s", and exactly
                // 3 min reads "3m " with an empty seconds part.
                string minuteString = levelStats.localStats.levelTime.Minute + "m";
                string secondString = "";
                int seconds = 0;

                seconds = levelStats.localStats.levelTime.Second;

                if (seconds != 0)
                    secondString = seconds + "s";

                string rating = CalculateLevelTimeRating();
                // For time a smaller value is the better one, so the comparison is reversed.
                bool newBest = levelStats.localStats.levelTime < StatsManager.GetBestLevelTime;

                levelTimeStat.Show(statPos, "Level Time", minuteString + " " + secondString, rating, newBest);
            }
            else if (!totalChainsCreatedStat.Visible)
            {
                statPos.Y += 55;

                // Taken from StatsManager's running total rather than from this level's stats.
                totalChainsCreatedStat.Show(statPos, "Total Chains", StatsManager.GetTotalChainsCount.ToString(), "");
            }
            else if (!longestChainStat.Visible)
            {
                statPos.Y += 55f;
                string cardString = " cards";
                // Singular wording only for a chain of exactly one card.
                if (levelStats.localStats.longestChain == 1)
                    cardString = " card";

                string rating = CalculateLongestChainRating();
                bool newBest = levelStats.localStats.longestChain > StatsManager.GetLongestChain;

                longestChainStat.Show(statPos, "Longest Chain", levelStats.localStats.longestChain.ToString() + cardString, rating, newBest);
            }
            else if (!largestPayoutStat.Visible)
            {
                statPos.Y += 55;
                string rating = CalculateLargestPayoutRating();
                bool newBest = levelStats.localStats.largestPayout > StatsManager.GetHighestPayout;

                largestPayoutStat.Show(statPos, "Largest Payout", ((int)levelStats.localStats.largestPayout).ToString(CultureInfo.InvariantCulture), rating, newBest);
            }
            else if (!orphanedCardsStat.Visible)
            {
                statPos.Y += 55;
                string rating = CalculateOrphanRating();

                orphanedCardsStat.Show(statPos, "Orphaned", levelStats.OrphanCount.ToString(), rating);
            }
            else if (!bankAccountStat.Visible)
            {
                statPos.Y += 55;

                bankAccountStat.Show(statPos, "Har. Earned", ((int)gameScreen.GetTotalHarmony).ToString(CultureInfo.InvariantCulture), "");
            }
            else
            {
                // All nine bars are visible: accept input, fade in the continue button and stop
                // the timer.
                inputEnabled = true;
                fadeInButtonCurve.Reset();
                fadeInButtonCurve.Play();
                showNextStatTimer.Pause();
            }
        }

        #region Ratings

        /// <summary>
        /// 0–1 orphans rate A, 2–3 rate B, 4 or more rate C.
        /// </summary>
        private string CalculateOrphanRating()
        {
            int amt = levelStats.OrphanCount;
            if (amt < 2)
                return "A";
            else if (amt < 4)
                return "B";
            else return "C";
        }

        /// <summary>
        /// Chains of 6 or more rate A, exactly 5 rates B, anything shorter rates C.
        /// </summary>
        private string CalculateLongestChainRating()
        {
            int num = levelStats.localStats.longestChain;
            if (num >= 6)
                return "A";
            else if (num >= 5)
                return "B";
            else
                return "C";
        }

        /// <summary>
        /// Strictly above 300 rates A and above 200 rates B, so a payout of exactly 300 is a B.
        /// </summary>
        private string CalculateLargestPayoutRating()
        {
            float num = levelStats.localStats.largestPayout;
            if (num > 300)
                return "A";
            else if (num > 200)
                return "B";
            else
                return "C";
        }

        private string CalculateLevelTimeRating()
        {
            DateTime time = levelStats.localStats.levelTime;
            // Both parts must be low for an A: 0:20 and 1:20 rate A, 1:45 rates B, 2:10 rates C.
            if (time.Minute < 2 && time.Second < 30)
                return "A";
            else if (time.Minute < 2)
                return "B";
            return "C";
        }

        private string CalculateCashEarnedRating()
        {
            float num = levelStats.localStats.levelHarmony;
            // Above 2500 rates A, above 1350 rates B; losses and zero rate C.
            if (num > 2500)
                return "A";
            else if (num > 1350)
                return "B";
            else
                return "C";
        }

        #endregion

        #endregion

        /// <summary>
        /// One-shot callback: resetting and pausing keeps it from firing again until Hide resumes
        /// it.
        /// </summary>
        private void CleanUp()
        {
            cleanUp.Reset();
            cleanUp.Pause();

            sparklesBottomSystem.RemoveFromWorld();
            sparklesLeftSystem.RemoveFromWorld();
            sparklesRightSystem.RemoveFromWorld();
            sparklesTopSystem.RemoveFromWorld();
        }

        /// <summary>
        /// Starts the fade-out and persists the level's stats; the screen is removed later, when
        /// fadeOutPlayer completes.
        /// </summary>
        public void Hide()
        {
            sound.PlaySound("Game Music");

            // Stops any further reveals if the screen is hidden partway through.
            showNextStatTimer.Reset();
            showNextStatTimer.Pause();

            desatAndBlur.Hide();

            // Update applies the fade-in colour first and then the fade-out colour, so pausing
            // fade-in leaves fade-out in control.
            fadeInPlayer.Pause();
            fadeOutPlayer.Reset();
            fadeOutPlayer.Play();

            cleanUp.Resume();

            sparklesBottomSystem.FreezeSystem();
            sparklesLeftSystem.FreezeSystem();
            sparklesRightSystem.FreezeSystem();
            sparklesTopSystem.FreezeSystem();

            // Merges this level's figures into StatsManager and saves them, after every new-best
            // comparison has already been made.
            StatsManager.UpdateFields(levelStats.localStats);
            StatsManager.WriteStatsToDisk();

            inputEnabled = false;
        }

        /// <summary>
        /// Handler for fadeOutPlayer's completion; hiding every bar here is what lets ShowNextStat
        /// start from the first one next time.
        /// </summary>
        private void HideScreen()
        {
            RemoveFromWorld();

            startingCashStat.Hide();
            endingCashStat.Hide();
            cashEarnedOrLostStat.Hide();
            levelTimeStat.Hide();
            totalChainsCreatedStat.Hide();
            longestChainStat.Hide();
            largestPayoutStat.Hide();
            orphanedCardsStat.Hide();
            bankAccountStat.Hide();

            // Raised only when something has subscribed.
            if (StatsScreenHiddenEvent != null)
                StatsScreenHiddenEvent();
        }

        #region Updating

        /// <summary>
        /// A single A press on controller one closes the screen; clearing inputEnabled blocks
        /// further presses from calling Hide again.
        /// </summary>
        private void UpdateInput(GameTime gameTime)
        {
            if (inputEnabled)
            {
                if (input.ButtonClicked(Buttons.A, PlayerIndex.One))
                {
                    Hide();
                    inputEnabled = false;

                    sound.PlaySound("TutorialButton");
                }
            }
        }

        private void UpdateStats(GameTime gameTime)
        {
            startingCashStat.Update(gameTime);
            endingCashStat.Update(gameTime);
            cashEarnedOrLostStat.Update(gameTime);
            levelTimeStat.Update(gameTime);
            totalChainsCreatedStat.Update(gameTime);
            longestChainStat.Update(gameTime);
            largestPayoutStat.Update(gameTime);
            orphanedCardsStat.Update(gameTime);
            bankAccountStat.Update(gameTime);

            // While fading out, every bar copies the background colour so the whole panel fades
            // together.
            if (!fadeOutPlayer.IsPaused)
            {
                startingCashStat.Color = background.Color;
                endingCashStat.Color = background.Color;
                cashEarnedOrLostStat.Color = background.Color;
                levelTimeStat.Color = background.Color;
                totalChainsCreatedStat.Color = background.Color;
                longestChainStat.Color = background.Color;
                largestPayoutStat.Color = background.Color;
                orphanedCardsStat.Color = background.Color;
                bankAccountStat.Color = background.Color;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // The two fade players take elapsed milliseconds as an int; the title and button
            // curves take the GameTime itself.
            fadeInPlayer.Update(gameTime.ElapsedGameTime.Milliseconds);
            fadeOutPlayer.Update(gameTime.ElapsedGameTime.Milliseconds);
            introFadeCurve.Update(gameTime);
            fadeInButtonCurve.Update(gameTime);

            if (!fadeInPlayer.IsPaused)
                background.Color = fadeInPlayer.GetColor();

            // The button follows its own fade-in only until fade-out starts; after that it copies
            // the background colour below.
            if (inputEnabled && fadeOutPlayer.IsPaused)
            {
                Color temp = fadeInButtonCurve.GetColor();
                buttonBackground.Color = temp;
                button.Color = temp;
            }

            if (!fadeOutPlayer.IsPaused)
            {
                background.Color = fadeOutPlayer.GetColor();

                buttonBackground.Color = background.Color;
                button.Color = buttonBackground.Color;
            }

            // The spring's first force component is divided by the frame's elapsed milliseconds,
            // so a 16 ms frame applies one sixteenth of it.
            spring.CalculateForce(background.Scale, desiredScale, ref springForces);
            background.Scale += springForces[0] / gameTime.ElapsedGameTime.Milliseconds;

            // Set every frame, so the title follows introFadeCurve even after the stats appear.
            this.introText.Color = introFadeCurve.GetColor();

            background.Update(gameTime);
            UpdateInput(gameTime);
            UpdateStats(gameTime);
            desatAndBlur.Update(gameTime);
            base.Update(gameTime);
        }
        #endregion

        #region Drawing

        private void DrawStats(GameTime gameTime)
        {
            startingCashStat.Draw(gameTime);
            endingCashStat.Draw(gameTime);
            cashEarnedOrLostStat.Draw(gameTime);
            levelTimeStat.Draw(gameTime);
            totalChainsCreatedStat.Draw(gameTime);
            longestChainStat.Draw(gameTime);
            largestPayoutStat.Draw(gameTime);
            orphanedCardsStat.Draw(gameTime);
            bankAccountStat.Draw(gameTime);
        }

        /// <summary>
        /// Later calls paint over earlier ones, so the title and continue button sit on top of the
        /// background and bars.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            background.Draw(gameTime);
            DrawStats(gameTime);
            introText.Draw(gameTime);
            buttonBackground.Draw(gameTime);
            button.Draw(gameTime);

            base.Draw(gameTime);
        }

        #endregion

        /// <summary>
        /// Raised at the end of HideScreen, once the fade-out has finished and the screen has left
        /// the world.
        /// </summary>
        public event StatsScreenHidden StatsScreenHiddenEvent;

        public delegate void StatsScreenHidden();
    }
}
