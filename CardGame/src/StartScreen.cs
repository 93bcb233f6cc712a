/*
 * Runs the title screen that waits for the Start button. Four sparkle sprites follow paths toward
 * the screen centre while the button fades in. Each sparkle carries a trail particle system pulled
 * toward the centre and an endless flame system. When the bottom-left sparkle arrives, a flare and
 * the idle particles start, and input opens 450 ms later. Pressing Start on player one plays the
 * click effects, requests storage, hooks the save loader and fades everything out. Storage
 * readiness shows the main menu after 1 s; 3.5 s after the press the screen removes itself and
 * disposes its particle systems 3.5 s after that.
 */
namespace CardGame
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Storage;
    using PixelBurst_Core;
    using SpriteSheetRuntime;
    using Microsoft.Xna.Framework.Input;

    public partial class StartScreen : PBComponent
    {
        /// <summary>
        /// Both managers come from static getters in the constructor and are shared with the rest
        /// of the game.
        /// </summary>
        private InputManager input;
        private SoundManager sound;

        private BackgroundScreen backgroundScreen;

        private Sprite startButton;

        private DynamicParticleSystem particleSystemIdle;

        /// <summary>
        /// Both players write startButton.Color in UpdateCurves, and the one assigned later there
        /// wins while both run.
        /// </summary>
        private ColorCurvePlayer buttonColorScript, fadeInPlayer;

        /// <summary>
        /// Gates UpdateInput; it is false until enableInputTimer fires and is cleared again by the
        /// first Start press.
        /// </summary>
        private bool isInputReady;
        /// <summary>
        /// Created paused and resumed only by BottomLeftSparkleArrived, so input opens 450 ms after
        /// that sparkle lands.
        /// </summary>
        private Timer enableInputTimer;
        private Timer cleanUpTimer;
        private Timer showMenuTimer;

        private Sprite startClickedBrighten;
        private ColorCurvePlayer startClickedColorCurve;
        private PBCurvePlayer startClickedScaleCurve;

        private Sprite flare;
        private ColorCurvePlayer flareColorCurve;

        private ColorCurvePlayer fadeOutPlayer;

        private PathPlayer topLeftPath, topRightPath, bottomLeftPath, bottomRightPath;

        private Sprite topLeftSparkle, topRightSparkle, bottomLeftSparkle, bottomRightSparkle;
        private DynamicParticleSystem topLeftSystem, topRightSystem, bottomLeftSystem, bottomRightSystem,
            topLeftFlameSystem, topRightFlameSystem, bottomLeftFlameSystem, bottomRightFlameSystem;

        /// <summary>
        /// Switched on by the Start press; UpdateCurves tests it as a bool to choose between curve
        /// colours and the lerp fade.
        /// </summary>
        private StateManager.State fadeOutState;

        /// <summary>
        /// Milliseconds since the fade-out began; it only grows inside the fade branch of
        /// UpdateCurves.
        /// </summary>
        private float colorTime;
        /// <summary>
        /// Milliseconds accumulated by UpdateSparkles from the first update; it drives both sparkle
        /// rotation and flare growth.
        /// </summary>
        private float totalTime;

        /// <summary>
        /// Builds every sprite, particle system and timer up front, and attaches none of them to
        /// the level; Show does that.
        /// </summary>
        public StartScreen(BackgroundScreen background)
        {
            Game game = Game;
            // The screen's order of 3500 sits above the trail systems (550) and below the flame
            // systems (4000).
            DrawOrder = 3500;
            UpdateOrder = 3500;

            input = InputManager.GetInputManager();
            sound = SoundManager.GetSoundManager();

            isInputReady = false;

            backgroundScreen = background;

            // Half the desired resolution; a 1280x720 target gives (640, 360), where the button,
            // brighten sprite, flare and attractors sit.
            Vector2 center = World.WorldProperties.DesiredResolution / 2f;

            //
            //  Start Button
            //

            startButton = new Sprite();
            startButton.Texture = game.Content.Load<Texture2D>("Controller Images/xboxControllerStart");
            // The origin is set to the texture centre so that Coords places the button's middle on
            // the screen centre.
            startButton.Origin = new Vector2(startButton.Texture.Width / 2, startButton.Texture.Height / 2);
            startButton.Coords = center;
            // The button starts fully transparent and only becomes visible through the fade-in
            // curve.
            startButton.Color = Color.TransparentWhite;

            //
            //  Start Button Clicked Brighten
            //

            startClickedBrighten = new Sprite();
            startClickedBrighten.Texture = game.Content.Load<Texture2D>("Menu/Start Screen/StartClickedBrighten");
            startClickedBrighten.Origin = new Vector2(startClickedBrighten.Texture.Width / 2, startClickedBrighten.Texture.Height / 2);
            startClickedBrighten.Coords = center;
            startClickedBrighten.Color = Color.TransparentWhite;

            //
            //  Sparkles
            //

            SpriteSheet spriteSheet = PBComponent.Game.Content.Load<SpriteSheet>("ExplosionParticleSpriteSheet");

            // flare for sparkles arriving, and starting the game
            flare = new Sprite();
            flare.Texture = spriteSheet.Texture;
            flare.SourceRectangle = spriteSheet["Flare"];
            flare.CenterSourceRectOrigin();
            flare.Coords = center;
            flare.Color = Color.TransparentWhite;

            bottomLeftSparkle = new Sprite();
            bottomLeftSparkle.Texture = spriteSheet.Texture;
            bottomLeftSparkle.SourceRectangle = spriteSheet["LargeSparkle"];
            bottomLeftSparkle.CenterSourceRectOrigin();
            // The sparkle is parked far off screen until the path players move it each frame.
            bottomLeftSparkle.Coords = new Vector2(-1000);

            // The clones share the texture, source rectangle and centred origin just set on the
            // bottom-left sparkle.
            bottomRightSparkle = (Sprite)bottomLeftSparkle.Clone();
            topLeftSparkle = (Sprite)bottomLeftSparkle.Clone();
            topRightSparkle = (Sprite)bottomLeftSparkle.Clone();

            // These trail settings feed the four corner systems; the purple particles last about
            // 3.6 s and fade toward transparent powder blue.
            ParticleParameters sparkleParams = new ParticleParameters();
            sparkleParams.startScale = new Vector2(1.75f);
            sparkleParams.scaleVariance = new Vector2(5.5f);
            sparkleParams.endScale = Vector2.Zero;
            sparkleParams.lifeTime = 3600;
            sparkleParams.lifetimeVariance = 250;
            sparkleParams.rotationAmt = 3f;
            sparkleParams.rotationVariance = 10f;
            sparkleParams.Blending = ParticleParameters.BlendType.Additive;
            sparkleParams.Texture = spriteSheet.Texture;
            sparkleParams.useAsSpriteSheet = true;
            sparkleParams.SourceRectangle = spriteSheet["PurpleParticle"];
            sparkleParams.speed = 0.5f;
            sparkleParams.speedVariance = 1f;
            sparkleParams.startColor = new Color(Color.White, 255);
            sparkleParams.endColor = new Color(Color.PowderBlue, 0);

            // Each trail system gets an attractor at the centre so its particles are pulled toward
            // the point the sparkles travel to.
            bottomLeftSystem = new DynamicParticleSystem(3725, Vector2.Zero, 0, 360, 0, ref sparkleParams, DynamicParticleSystem.Priority.LOW);
            bottomLeftSystem.AddAttractor(center, 550, 125);
            bottomLeftSystem.DrawOrder = 550;

            bottomRightSystem = new DynamicParticleSystem(3725, Vector2.Zero, 0, 360, 0, ref sparkleParams, DynamicParticleSystem.Priority.LOW);
            bottomRightSystem.AddAttractor(center, 550, 125);
            bottomRightSystem.DrawOrder = 550;

            topLeftSystem = new DynamicParticleSystem(3725, Vector2.Zero, 0, 360, 0, ref sparkleParams, DynamicParticleSystem.Priority.LOW);
            topLeftSystem.AddAttractor(center, 550, 125);
            topLeftSystem.DrawOrder = 550;

            topRightSystem = new DynamicParticleSystem(3725, Vector2.Zero, 0, 360, 0, ref sparkleParams, DynamicParticleSystem.Priority.LOW);
            topRightSystem.AddAttractor(center, 550, 125);
            topRightSystem.DrawOrder = 550;

            // A fresh instance is used instead of editing the old one, so no trail value carries
            // over into the idle system's settings.
            sparkleParams = new ParticleParameters();
            sparkleParams.startScale = new Vector2(1.75f);
            sparkleParams.scaleVariance = new Vector2(5.5f);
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

            // The idle system emits small sparkles around the centre once the bottom-left sparkle
            // arrives.
            particleSystemIdle = new DynamicParticleSystem(725, Vector2.Zero, 0, 360, 0, ref sparkleParams, DynamicParticleSystem.Priority.LOW);
            particleSystemIdle.DrawOrder = 550;

            #region Flame

            SpriteSheet sheet2 = PBComponent.Game.Content.Load<SpriteSheet>("ExplosionParticleSpriteSheet");

            ParticleParameters flame = new ParticleParameters();
            flame.useAsSpriteSheet = true;
            flame.Texture = sheet2.Texture;
            flame.SourceRectangle = sheet2["SpiritualFlame"];
            flame.startColor = Color.Cyan;
            flame.endColor = Color.TransparentWhite;
            flame.startScale = new Vector2(0.35f);
            flame.endScale = Vector2.Zero;
            flame.scaleVariance = new Vector2(0.15f);
            flame.lifeTime = 1500;
            flame.speed = 0;
            flame.speedVariance = 1.0f;
            flame.startPosVariance = new Vector2(40);
            flame.rotationAmt = 5;
            flame.rotationVariance = 2;
            flame.acceleration = new Vector2(0, 0);
            flame.Blending = ParticleParameters.BlendType.Additive;

            // Flames are infinite, so they keep burning on a sparkle until its arrival handler
            // freezes them.
            topLeftFlameSystem = new DynamicParticleSystem(500, Vector2.Zero, 80, 100, 5000, ref flame, DynamicParticleSystem.Priority.LOW);
            topLeftFlameSystem.IsInfinite = true;
            topLeftFlameSystem.DrawOrder = 4000;

            topRightFlameSystem = new DynamicParticleSystem(500, Vector2.Zero, 80, 100, 5000, ref flame, DynamicParticleSystem.Priority.LOW);
            topRightFlameSystem.IsInfinite = true;
            topRightFlameSystem.DrawOrder = 4000;

            bottomLeftFlameSystem = new DynamicParticleSystem(500, Vector2.Zero, 80, 100, 5000, ref flame, DynamicParticleSystem.Priority.LOW);
            bottomLeftFlameSystem.IsInfinite = true;
            bottomLeftFlameSystem.DrawOrder = 4000;

            bottomRightFlameSystem = new DynamicParticleSystem(500, Vector2.Zero, 80, 100, 5000, ref flame, DynamicParticleSystem.Priority.LOW);
            bottomRightFlameSystem.IsInfinite = true;
            bottomRightFlameSystem.DrawOrder = 4000;

            #endregion

            // Confines idle particles to a 20 by 20 box on the centre; for (640, 360) that is x
            // 630, y 350.
            particleSystemIdle.SetParticleBounds(new Rectangle((int)(center.X - 10), (int)(center.Y - 10), 20, 20));

            // When it fires, it enables input, rewinds and pauses itself, and turns on player
            // index mappings for the first Start press.
            enableInputTimer = new Timer(450, () =>
            {
                isInputReady = true;
                enableInputTimer.Reset();
                enableInputTimer.Pause();

                // Set flag to use player index mappings
                InputManager.GetInputManager().UsePlayerIndexMappings = true;
            }, 1);
            enableInputTimer.Pause();
            enableInputTimer.DieWhenDone = true;

            // Resumed by StorageInited, so the main menu appears 1 s after storage setup reports
            // back.
            showMenuTimer = new Timer(1000, ShowMenu);
            showMenuTimer.Pause();
            showMenuTimer.DieWhenDone = true;

            // Disposes every particle system the screen created; Hide starts it after the screen
            // has left the world.
            cleanUpTimer = new Timer(3500, () =>
            {
                particleSystemIdle.Dispose();
                topLeftSystem.Dispose();
                topRightSystem.Dispose();
                bottomRightSystem.Dispose();
                bottomLeftSystem.Dispose();

                topLeftFlameSystem.Dispose();
                topRightFlameSystem.Dispose();
                bottomLeftFlameSystem.Dispose();
                bottomRightFlameSystem.Dispose();
            });
            cleanUpTimer.Pause();
            cleanUpTimer.DieWhenDone = true;

            // The state is created switched off, so UpdateCurves uses the curve-driven button
            // colour until Start is pressed.
            fadeOutState = new StateManager.State("FadeOutState", false);

            // Setup all curves
            SetUpCurves();
        }

        /// <summary>
        /// Puts the screen in the level, starts the button fade-in and sound, and launches all four
        /// sparkles with their trails and flames. It relies on the curve and path players already
        /// existing.
        /// </summary>
        public void Show()
        {
            AddToLevel(0, 0);

            fadeInPlayer.Reset();
            fadeInPlayer.Play();

            sound.PlaySound("StartButtonShow");

            bottomLeftSystem.AddToLevel(0, 0);
            bottomLeftPath.Play();

            topLeftSystem.AddToLevel(0, 0);
            topLeftPath.Play();

            topRightSystem.AddToLevel(0, 0);
            topRightPath.Play();

            bottomRightSystem.AddToLevel(0, 0);
            bottomRightPath.Play();

            topLeftFlameSystem.AddToLevel(0, 0);
            topRightFlameSystem.AddToLevel(0, 0);
            bottomLeftFlameSystem.AddToLevel(0, 0);
            bottomRightFlameSystem.AddToLevel(0, 0);
        }

        /// <summary>
        /// The cleanup timer is added to the level before the screen removes itself, so it keeps
        /// ticking and can dispose the systems later.
        /// </summary>
        private void Hide()
        {
            cleanUpTimer.Reset();
            cleanUpTimer.Resume();
            cleanUpTimer.AddToLevel(0, 0);

            // Remove the start screen
            RemoveFromWorld();
        }

        /// <summary>
        /// Opens the main menu and shows the background hand at the same moment the start screen's
        /// fade-out is finishing.
        /// </summary>
        private void ShowMenu()
        {
            MenuManager.Show(typeof(MainMenuScreen));

            backgroundScreen.GetHand.Show();
        }

        /// <summary>
        /// Callback handed to CreateStorage: it fades the trail systems through fadeOutPlayer and
        /// starts the 1 s countdown to the menu.
        /// </summary>
        private void StorageInited(PlayerIndex? player, StorageManager.StorageSelectStatus storageStatus)
        {
            fadeOutPlayer.Reset();
            fadeOutPlayer.Play();

            showMenuTimer.Resume();
        }

        /// <summary>
        /// Subscribed to DeviceChangedEvent on the Start press; each device change reloads every
        /// saved data set inside one bulk operation.
        /// </summary>
        private void StorageChanged(PlayerIndex? player)
        {
            // Start bulk operation so that nothing touches [global] settings while we're loading stuff
            StorageManager.BeginBulkOperation(null, "Didgery_TheAncientTableOfSaves");

            // Highscores and the game screen are fetched from the game's service container, so
            // both must be registered before a device change fires.
            HighscoreBoard highscores = (HighscoreBoard)Game.Services.GetService(typeof(HighscoreBoard));
            highscores.LoadHighscores();

            StatsManager.LoadStatsFromDisk();

            GameScreen gameScreen = (GameScreen)Game.Services.GetService(typeof(GameScreen));
            // Unlocked cards load into the game screen's deck, so that deck must exist before
            // storage reports a device.
            UnlockedCardManager.LoadUnlockedCards(gameScreen.GetDeck);

            PlayStatus.LoadStatusFromDisk();

            VolumeManager.LoadVolumeConfigFromDisk();

            StoryLineManager.LoadManagerFromDisk();

            // Closes the bulk operation opened at the top; the loads between the two calls must
            // all finish for it to be reached.
            StorageManager.EndBulkOperation();
        }

        /// <summary>
        /// Polls only while the window is active and input is enabled. On a frame with no Start
        /// click it clears the index mappings, so only player one's Start press gets through.
        /// </summary>
        private void UpdateInput(GameTime gameTime)
        {
            if (Game.IsActive && isInputReady)
            {
                if (input.ButtonClicked(Buttons.Start, PlayerIndex.One))
                {
                    // The press marks the game as past the start screen, stops the button colour
                    // loop and plays the brighten effect.
                    Game1.IsPastStart = true;

                    buttonColorScript.PlayCount = 0;
                    startClickedScaleCurve.Play();
                    startClickedColorCurve.Play();

                    // Storage is requested with device 0 picked on disconnect; StorageInited runs
                    // when it completes.
                    StorageManager.CreateStorage(null, StorageManager.DeviceDisconnectedResolution.AUTO_PICK_DEVICE_0, StorageInited);

                    StorageManager.DeviceChangedEvent += StorageChanged;

                    // Clearing the flag keeps this branch, and its event subscription, from
                    // running again on later frames.
                    isInputReady = false;

                    fadeOutState.ToggleOn();

                    // Freezing stops the idle sparkles while the button fades.
                    particleSystemIdle.FreezeSystem();

                    sound.PlaySound("StartClicked");

                    // After 3.5 s, the same span the button fade uses, Hide removes the screen;
                    // the timer lives on its own and is not kept in a field.
                    Timer spin = new Timer(3500, Hide, 1);
                    spin.DieWhenDone = true;
                }
                else input.ClearIndexMappings();
            }
        }

        /// <summary>
        /// Every player advances each frame, and the results are then copied onto the button, the
        /// brighten sprite and the trail systems.
        /// </summary>
        private void UpdateCurves(GameTime gameTime)
        {
            buttonColorScript.Update(gameTime);
            fadeInPlayer.Update(gameTime);

            startClickedColorCurve.Update(gameTime);
            startClickedScaleCurve.Update(gameTime);

            fadeOutPlayer.Update(gameTime);

            if (!fadeOutState)
            {
                if (!fadeInPlayer.IsPaused)
                {
                    startButton.Color = fadeInPlayer.GetColor();
                }
                // Checked after the fade-in so that, while both play, the looping colour script
                // decides the button colour.
                if (!buttonColorScript.IsPaused)
                {
                    startButton.Color = buttonColorScript.GetColor();
                }
            }
            else
            {
                // Lerps from the current colour, not the start colour, so the fade compounds. At
                // 1750 ms the step is 0.5, and by 3500 ms it reaches 1 and the button is fully
                // transparent.
                colorTime += gameTime.ElapsedGameTime.Milliseconds;
                startButton.Color = Color.Lerp(startButton.Color, Color.TransparentWhite, colorTime / 3500);
            }

            // The scale is applied only while the colour curve runs, so the brighten sprite keeps
            // its last scale once that curve pauses.
            if (!startClickedColorCurve.IsPaused)
            {
                startClickedBrighten.Color = startClickedColorCurve.GetColor();
                startClickedBrighten.Scale = new Vector2(startClickedScaleCurve.Evaluate());
            }

            // One fade colour tints all four trail systems at once.
            if (!fadeOutPlayer.IsPaused)
            {
                Color curColor = fadeOutPlayer.GetColor();

                topLeftSystem.Color = curColor;
                topRightSystem.Color = curColor;
                bottomLeftSystem.Color = curColor;
                bottomRightSystem.Color = curColor;
            }
        }

        /// <summary>
        /// Moves each sparkle along its path and makes its trail and flame follow it, using a 64 by
        /// 64 particle box centred on the sparkle.
        /// </summary>
        private void UpdateSparkles(GameTime gameTime)
        {
            totalTime += gameTime.ElapsedGameTime.Milliseconds;

            bottomLeftPath.Update(gameTime);
            topLeftPath.Update(gameTime);
            topRightPath.Update(gameTime);
            bottomRightPath.Update(gameTime);

            // collision rect for the system
            Rectangle sparkleColRect = new Rectangle();
            // The rectangle is reused for all four sparkles; only X and Y change between them.
            sparkleColRect.Width = 64;
            sparkleColRect.Height = 64;

            //
            // Bottom left sparkle
            float rot = (totalTime * 10) / 1000f;
            // The angle grows 0.01 per elapsed millisecond; at totalTime 2000 the value passed is
            // 20.
            bottomLeftSparkle.Coords = bottomLeftPath.Evaluate();
            bottomLeftSparkle.Rotate(rot);
            bottomLeftSystem.Coords = bottomLeftSparkle.Coords;

            // Offsetting by half the size centres the box; a sparkle at (400, 300) gives a box at
            // (368, 268).
            sparkleColRect.X = (int)(bottomLeftSparkle.Coords.X - 32);
            sparkleColRect.Y = (int)(bottomLeftSparkle.Coords.Y - 32);
            bottomLeftSystem.SetParticleBounds(sparkleColRect);

            bottomLeftFlameSystem.Coords = bottomLeftSparkle.Coords;

            //
            // Top left sparkle
            topLeftSparkle.Coords = topLeftPath.Evaluate();
            topLeftSparkle.Rotate(rot);
            topLeftSystem.Coords = topLeftSparkle.Coords;

            sparkleColRect.X = (int)(topLeftSparkle.Coords.X - 32);
            sparkleColRect.Y = (int)(topLeftSparkle.Coords.Y - 32);
            sparkleColRect.Width = 64;
            topLeftSystem.SetParticleBounds(sparkleColRect);

            topLeftFlameSystem.Coords = topLeftSparkle.Coords;

            //
            // Top right sparkle
            topRightSparkle.Coords = topRightPath.Evaluate();
            topRightSparkle.Rotate(rot);
            topRightSystem.Coords = topRightSparkle.Coords;

            sparkleColRect.X = (int)(topRightSparkle.Coords.X - 32);
            sparkleColRect.Y = (int)(topRightSparkle.Coords.Y - 32);
            topRightSystem.SetParticleBounds(sparkleColRect);

            topRightFlameSystem.Coords = topRightSparkle.Coords;

            //
            // Bottom right sparkle
            bottomRightSparkle.Coords = bottomRightPath.Evaluate();
            bottomRightSparkle.Rotate(rot);
            bottomRightSystem.Coords = bottomRightSparkle.Coords;

            sparkleColRect.X = (int)(bottomRightSparkle.Coords.X - 32);
            sparkleColRect.Y = (int)(bottomRightSparkle.Coords.Y - 32);
            bottomRightSystem.SetParticleBounds(sparkleColRect);

            bottomRightFlameSystem.Coords = bottomRightSparkle.Coords;

            // Handle flare update
            if (!flareColorCurve.IsPaused)
            {
                // Growth per frame uses totalTime, so it speeds up with time; at 5000 ms the scale
                // gains 5 on each update while the flare curve plays.
                flare.Scale += new Vector2(totalTime * 1 / 1000f);
            }
            flare.Update(gameTime);
        }

        /// <summary>
        /// Input runs first so that a Start press changes fadeOutState before UpdateCurves picks a
        /// colour in the same frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            UpdateInput(gameTime);
            UpdateCurves(gameTime);
            UpdateSparkles(gameTime);

            startButton.Update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// The arrival handlers clear Visible, so each sparkle stops drawing once it reaches the
        /// centre.
        /// </summary>
        private void DrawSparkles(GameTime gameTime)
        {
            if (bottomLeftSparkle.Visible)
            {
                bottomLeftSparkle.Draw(gameTime);
            }

            if (topLeftSparkle.Visible)
            {
                topLeftSparkle.Draw(gameTime);
            }

            if (topRightSparkle.Visible)
            {
                topRightSparkle.Draw(gameTime);
            }

            if (bottomRightSparkle.Visible)
            {
                bottomRightSparkle.Draw(gameTime);
            }
        }

        /// <summary>
        /// The button draws first and the sparkles on top; the flare draws last in its own additive
        /// batch.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            startButton.Draw(gameTime);

            DrawSparkles(gameTime);

            // The flare is skipped while fully transparent, which also avoids an extra batch
            // Begin/End pair on most frames.
            if (flare.Color.A > 0)
            {
                Set3D();
                spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteBlendMode.Additive);
                flare.Draw(gameTime);
                spriteBatch.End();
                Unset3D();
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Rewinds buttonColorScript to its start and plays it again.
        /// </summary>
        private void RestartButtonColor()
        {
            buttonColorScript.Reset();
            buttonColorScript.Play();
        }

        /// <summary>
        /// Copies the flare curve's current colour onto the flare; Draw only renders it while that
        /// colour's alpha is above zero.
        /// </summary>
        private void UpdateFlareColor()
        {
            flare.Color = flareColorCurve.GetColor();
        }

        /// <summary>
        /// Only the bottom-left arrival starts the idle particles and the flare and opens input.
        /// The other three handlers just freeze their systems and hide their sparkles.
        /// </summary>
        private void BottomLeftSparkleArrived()
        {
            particleSystemIdle.AddToLevel(0, 0);

            flareColorCurve.Reset();
            flareColorCurve.Play();
            flareColorCurve.AddToLevel(0, 0);

            bottomLeftSystem.FreezeSystem();
            bottomLeftFlameSystem.FreezeSystem();
            bottomLeftSparkle.Visible = false;

            // From here enableInputTimer needs 450 ms before Start presses are read.
            enableInputTimer.Resume();
        }

        private void TopLeftSparkleArrived()
        {
            topLeftSystem.FreezeSystem();
            topLeftFlameSystem.FreezeSystem();
            topLeftSparkle.Visible = false;
        }

        private void TopRightSparkleArrived()
        {
            topRightSystem.FreezeSystem();
            topRightFlameSystem.FreezeSystem();
            topRightSparkle.Visible = false;
        }

        private void BottomRightSparkleArrived()
        {
            bottomRightSystem.FreezeSystem();
            bottomRightFlameSystem.FreezeSystem();
            bottomRightSparkle.Visible = false;
        }
    }
}
