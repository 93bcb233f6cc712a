/*
 * Runs the first-play tutorial over the game screen. Show only acts when PlayStatus reports a
 * first play: it puts the game screen in tutorial state, darkens the backdrop and arms a 2750
 * timer. When that timer fires, it captures the back buffer, shows a loading screen through hooks
 * registered on game1, and starts a thread that builds the chapter queue from content. The two
 * threads share isLoading, the button flags and the capture under lockObject. Once loading ends,
 * Update shows the first chapter and ManualUpdate takes the hooks out. Afterwards A advances
 * chapters, Back opens the exit screen, and the button alphas ease toward targets each frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PixelBurst_Core;
using IntermediateStructs;
using System.IO.Compression;
using System.Threading;
using CardGame.Screens;

namespace CardGame
{
    public class TutorialManager2 : PBComponent, IDisposable
    {
        private SoundManager sound;
        private GameScreen gameScreen;
        private InputManager input;

        private DesatDarkenAndBlur darken;

        /// <summary>
        /// Filled by the loading thread and consumed on the game thread; the first dequeue waits
        /// until isLoading has been cleared under lockObject.
        /// </summary>
        private Queue<Tutorial_Chapter> chapters;
        private Tutorial_Chapter currentChapter;

        private Thread loadingThread;
        /// <summary>
        /// Guards the state handed from the loading thread to the game thread: isLoading, the button
        /// flags, resolveTex and the draw hooks.
        /// </summary>
        private object lockObject;
        /// <summary>
        /// Set true in the constructor, before any thread exists, so Update never dequeues from a
        /// half-built queue.
        /// </summary>
        private bool isLoading;

        //Buttons
        private Sprite aButton;
        private Sprite backButton;

        /// <summary>
        /// Drives the A, continue and Back alphas in UpdateButtons.
        /// </summary>
        private Spring spring;

        private Sprite exitButtonBackground;
        private Sprite continueButtonBackground;
        private Sprite exitTutorialText;
        private Sprite continueText;

        /// <summary>
        /// Alpha targets and current values in the 0 to 1 range. The Enable and Disable methods set
        /// targets, and UpdateButtons moves the current values toward them.
        /// </summary>
        private float desiredAButtonColor;
        private float currentAButtonColor;

        private float desiredBackButtonColor;
        private float currentBackButtonColor;

        /// <summary>
        /// These flags gate input immediately, while the matching alpha only fades.
        /// </summary>
        private bool isBackEnabled;
        private bool isAButtonEnabled;

        /// <summary>
        /// Set once in Update when the first chapter is shown; until then no buttons update and no
        /// input is read.
        /// </summary>
        private bool hasTutStarted;

        /// <summary>
        /// This is null until Update dequeues the first chapter.
        /// </summary>
        public Tutorial_Chapter GetActiveChapter
        {
            get { return currentChapter; }
        }

        public TutorialManager2(GameScreen gameScreen)
        {
            sound=SoundManager.GetSoundManager();
            input = InputManager.GetInputManager();

            DrawOrder=35000;
            UpdateOrder = DrawOrder;

            this.game1 = Game.Services.GetService(typeof(Game1)) as Game1;

            this.IsLayerIndependent = true;

            this.darken = new DesatDarkenAndBlur(125);

            this.gameScreen = gameScreen;

            this.lockObject = new object();

            this.chapters = new Queue<Tutorial_Chapter>(10);

            loadingScreen = new LoadingScreen(LoadingScreen.DisplayLocation.BottomRight);
            // The callback grabs the current frame so ManualDraw can show it as a still backdrop
            // behind the loading screen while the thread loads. The timer then removes itself so
            // it fires once per Show.
            beginLoadingThread = new PixelBurst_Core.Timer(2750f, delegate()
            {
                //Prime our current screen for resolving
                this.resolveTex = new ResolveTexture2D(
                    Game.GraphicsDevice,
                    WorldProperties.ScreenWidth,
                    WorldProperties.ScreenHeight,
                    1,
                    SurfaceFormat.Color);

                Game.GraphicsDevice.ResolveBackBuffer(this.resolveTex);

                loadingScreen.Show();
                // Registered under the key "Tutorial"; ManualUpdate removes the same key once
                // loading ends.
                game1.AddDrawUpdateMethod("Tutorial", ManualDraw, ManualUpdate);

                loadingThread = new Thread(new ThreadStart(LoadTutScreens));
                loadingThread.Start();

                beginLoadingThread.RemoveFromWorld();
            });

            // The timer is taken out at once so it only counts down after Show resets it and adds
            // it back.
            beginLoadingThread.RemoveFromWorld();
            isLoading = true;

            //Button images..
            aButton = new Sprite();
            aButton.LoadTexture("Controller Images/xboxControllerButtonA");
            aButton.Origin = new Vector2(aButton.Texture.Width / 2, aButton.Texture.Height / 2);
            aButton.Scale = new Vector2(0.45f);

            aButton.Coords = WorldProperties.GetPixelCoord(0.88f, 0.88f);
            aButton.Color = Color.TransparentWhite;

            backButton = new Sprite();
            backButton.LoadTexture("Controller Images/xboxControllerBack");
            backButton.Origin = new Vector2(backButton.Texture.Width / 2, backButton.Texture.Height / 2);
            backButton.Scale = new Vector2(0.55f);

            backButton.Coords = WorldProperties.GetPixelCoord(0.12f, 0.88f);
            backButton.Color = Color.TransparentWhite;

            //Set our back button as not enabled
            this.isBackEnabled = false;

            exitButtonBackground = new Sprite();
            exitButtonBackground.LoadTexture("Menu//Tutorial//TutorialButtonBackground");
            exitButtonBackground.Coords = backButton.Coords + new Vector2(0, 5);
            // The origin sits 40 pixels in from the texture's right edge and is vertically
            // centered, and the background is placed 5 pixels below the Back button.
            exitButtonBackground.Origin = new Vector2(exitButtonBackground.Texture.Width-40, exitButtonBackground.Texture.Height/2f);
            exitButtonBackground.SpriteMirror = SpriteEffects.FlipHorizontally;
            exitButtonBackground.Color = Color.TransparentWhite;
            exitButtonBackground.Scale = new Vector2(0.8f, 1);

            continueButtonBackground = new Sprite();
            continueButtonBackground.LoadTexture("Menu//Tutorial//TutorialButtonBackground");
            continueButtonBackground.Coords = aButton.Coords;
            // This reads the exit background's height, which matches because both load the same
            // texture.
            continueButtonBackground.Origin = new Vector2(30, exitButtonBackground.Texture.Height / 2f);
            continueButtonBackground.Color = Color.TransparentWhite;
            continueButtonBackground.Scale = new Vector2(1.05f, 1);

            exitTutorialText = new Sprite();
            exitTutorialText.LoadTexture("Menu//Tutorial//ExitText");
            exitTutorialText.CenterOrigin();
            exitTutorialText.Coords = WorldProperties.GetPixelCoord(0.085f, 0.883f);
            exitTutorialText.Color = Color.TransparentWhite;

            continueText = new Sprite();
            continueText.LoadTexture("Menu//Tutorial//ContinueText");
            continueText.CenterOrigin();
            continueText.Coords = WorldProperties.GetPixelCoord(0.925f, 0.876f);
            continueText.Color = Color.TransparentWhite;

            exitScreen = new ExitTutorialScreen();

            spring = new Spring(0, 2.75f);

            currentBackButtonColor=0f;
            currentAButtonColor=0f;
            desiredAButtonColor = 0f;
            desiredBackButtonColor = 0f;
        }

        /// <summary>
        /// Registers one name-to-instance pair per tutorial component, each built with this
        /// manager. It runs on the loading thread before the master sheet is loaded.
        /// </summary>
        private void CreateComponentMapper()
        {
            TutorialComponentMapper.DefineMapping("ElementsComponent", new Elements(this));
            TutorialComponentMapper.DefineMapping("Mantle1Component", new Mantle1Component(this));
            TutorialComponentMapper.DefineMapping("Mantle2Component", new Mantle2Component(this));
            TutorialComponentMapper.DefineMapping("Mantle3Component", new Mantle3Component(this));
            TutorialComponentMapper.DefineMapping("Mantle4Component", new Mantle4Component(this));
            TutorialComponentMapper.DefineMapping("CardsComponent", new CardsComponent(this));
            TutorialComponentMapper.DefineMapping("InstructionsScreenComponent", new InstructionsScreenComponent(this));
            TutorialComponentMapper.DefineMapping("MovementComponent", new MovementComponent(this));
            TutorialComponentMapper.DefineMapping("Movement1Component", new Movement1Component(this));
            TutorialComponentMapper.DefineMapping("Movement2Component", new Movement2Component(this));
            TutorialComponentMapper.DefineMapping("Movement3Component", new Movement3Component(this));
            TutorialComponentMapper.DefineMapping("PracticeComponent", new PracticeComponent(this));
            TutorialComponentMapper.DefineMapping("PlayDidgeryComponent", new PlayDidgeryComponent(this));
        }

        /// <summary>
        /// Runs on the loading thread. Everything it hands to the game thread is written inside
        /// lockObject, and isLoading is cleared last.
        /// </summary>
        private void LoadTutScreens()
        {
            lock (this)
            {
                //Affinitize this thread to hardware thread 4.
                Thread.CurrentThread.SetProcessorAffinity(new int[] { 4 });

                //Create component mapper!
                CreateComponentMapper();

                // The master sheet holds one intermediate struct per chapter, and they are queued
                // in array order.
                Struct_Intermediate_Tutorial_Chapter[] tutChapters = Game.Content.Load<Struct_Intermediate_Tutorial_Chapter[]>("TutorialDta//MasterSheet");

                for (int i = 0; i < tutChapters.Length; i++)
                {
                    // The second argument steps by 25 per chapter, so chapter 0 gets 25000 and
                    // chapter 2 gets 25050. Draw and update orders are 50000 plus the index.
                    Tutorial_Chapter chapter = Tutorial_Chapter.ConvertIntoChapter(tutChapters[i], (i*25) + 25000);
                    this.chapters.Enqueue(chapter);

                    chapter.DrawOrder = 50000 + i;
                    chapter.UpdateOrder= 50000 + i;
                }

                lock (lockObject)
                {
                    // Loading is over; ManualUpdate then takes the backdrop hooks out and releases
                    // the captured frame on the game thread, so no hook is removed while the game
                    // runs them and no draw finds a disposed texture.
                    desiredBackButtonColor = 1f;
                    // The A target is not set here because UpdateButtons recomputes it from
                    // CanAdvance once isAButtonEnabled is true.
                    currentAButtonColor = 0f;
                    isBackEnabled = true;
                    isAButtonEnabled = true;
                    isLoading = false;
                }
            }
        }

        public void DisableBackButton()
        {
            desiredBackButtonColor = 0;
            isBackEnabled = false;
        }

        public void EnableBackButton()
        {
            desiredBackButtonColor = 1;
            isBackEnabled = true;
        }

        private float delayTime = 0;

        public void DisableAButton()
        {
            isAButtonEnabled = false;
            desiredAButtonColor = 0;
            // Hiding A also hides the continue label and its background.
            desiredContinueColor = 0;
        }

        public void EnableAButton()
        {
            desiredContinueColor = 1f;
            desiredAButtonColor = 1f;
            isAButtonEnabled = true;
        }

        /// <summary>
        /// The delay applies to the next chapter switch only, because AdvanceNext sets it back to 0
        /// after passing it to Show.
        /// </summary>
        public void DelayNext(float time)
        {
            this.delayTime = time;
        }

        public void AdvanceNext()
        {
            // The chapter advances its own steps first; the manager moves on only when the chapter
            // reports EOC.
            currentChapter.AdvanceNext();

            Tutorial_Chapter.AdvanceFlags currentFlags = currentChapter.GetFlags();
            if (currentFlags == Tutorial_Chapter.AdvanceFlags.EOC)
            {
                currentChapter.Hide();

                // When no chapters remain, the end of the last chapter plays a sound and closes
                // the tutorial.
                if (chapters.Count > 0)
                {
                    currentChapter = chapters.Dequeue();
                    currentChapter.Show(delayTime);

                    this.delayTime = 0;
                }
                else
                {
                    sound.PlaySound("TutNextFire");
                    Hide();
                }
            }
        }

        internal void DarkenBackground()
        {
            this.darken.Show();
        }

        internal void UndarkenBackground()
        {
            // The guard keeps Hide from being called on a darken effect that is not in the world.
            if (this.darken.IsInWorld)
            {
                this.darken.Hide();
            }
        }

        public void Show()
        {
            // Nothing happens unless this is a first play. Hide records play status through
            // PlayStatus.WritePlayStatusAsTrue.
            if (PlayStatus.IsFirstTimePlaying)
            {
                SoundManager.GetSoundManager().PlaySound("Game Music");

                gameScreen.SetTutorialState();
                gameScreen.RequestHold();

                DarkenBackground();

                this.AddToWorld();

                //Set our loading thread to begin shortly after the scene loads.
                this.beginLoadingThread.Reset();
                this.beginLoadingThread.AddToWorld();
            }
        }

        private void Hide()
        {
            gameScreen.UnsetTutorialState();
            gameScreen.ReleaseHold();

            UndarkenBackground();

            this.RemoveFromWorld();

            // Only the current alphas are reset; the targets keep whatever values they had.
            currentBackButtonColor = 0;
            currentAButtonColor = 0;

            PlayStatus.WritePlayStatusAsTrue();
        }

        private float desiredContinueColor;
        private float currentContinueColor;

        public override void Update(GameTime gameTime)
        {
            lock (lockObject)
            {
                // This runs once, on the first frame after the loading thread clears isLoading.
                // Queue.Dequeue throws InvalidOperationException if the master sheet produced no
                // chapters.
                if (!hasTutStarted && !isLoading)
                {
                    hasTutStarted = true;

                    loadingScreen.RemoveFromWorld();

                    //Bootstrap our tutorial with our first chapter.
                    currentChapter = chapters.Dequeue();
                    currentChapter.Show(0);
                }
            }

            if (hasTutStarted)
            {
                UpdateButtons(gameTime);

                // Both buttons are checked every frame, so A and Back pressed together can both
                // act in one update.
                if (isAButtonEnabled && input.ButtonClicked(Buttons.A, PlayerIndex.One))
                {
                    AdvanceNext();
                }

                if (isBackEnabled && input.ButtonClicked(Buttons.Back, PlayerIndex.One))
                {
                    ShowExitScreen();
                }

                // The exit screen's state is polled every frame, whether or not it is showing.
                HandleExitScreen();
            }

            base.Update(gameTime);
        }

        private void ShowExitScreen()
        {
            DisableAButton();
            DisableBackButton();

            this.exitScreen.Show();
        }

        private void PrematureExit()
        {
            // The current chapter and the darkening go away now. The rest of the teardown is
            // handed to exitScreen.Hide as the FinishPrematureExit callback.
            currentChapter.Hide();
            UndarkenBackground();
            
            exitScreen.Hide(FinishPrematureExit);
        }

        private void FinishPrematureExit()
        {
            Hide();
            gameScreen.DisplayPauseAndInstructions();
        }

        private void ReturnToTutorial()
        {
            // This undoes the two Disable calls made in ShowExitScreen.
            EnableBackButton();
            EnableAButton();
        }

        private ExitTutorialScreen exitScreen;
        private ResolveTexture2D resolveTex;

        private void HandleExitScreen()
        {
            ExitTutorialScreen.ExitState state = exitScreen.GetExitState();
            if (state == ExitTutorialScreen.ExitState.ExitTutorial)
            {
                PrematureExit();
            }
            else if (state == ExitTutorialScreen.ExitState.ReturnToTutorial)
            {
                exitScreen.Hide(delegate(){ ReturnToTutorial(); });
            }
        }

        private void UpdateButtons(GameTime gameTime)
        {
            if (isAButtonEnabled)
            {
                // While A is enabled, its target follows CanAdvance every frame, so the 1 set by
                // EnableAButton is overridden when the chapter cannot advance.
                if (currentChapter.CanAdvance())
                {
                    desiredAButtonColor = 1;
                    desiredContinueColor = 1f;
                }
                else
                {
                    desiredAButtonColor = 0;
                    desiredContinueColor = 0;
                }
            }

            // With no chapters left in the queue the continue label stays hidden, but the A button
            // still follows CanAdvance.
            if (this.chapters.Count == 0)
            {
                desiredContinueColor = 0;
            }

            // The force is scaled by elapsed seconds; for example, a force of 2 over 16 ms adds
            // 0.032. Only the upper end is clamped, and the continue alpha is not clamped.
            currentAButtonColor += spring.CalculateForce(currentAButtonColor, desiredAButtonColor).X * (gameTime.ms() / 1000f);
            if (currentAButtonColor > 1f)
                currentAButtonColor = 1f;

            aButton.Color = new Color(aButton.Color, currentAButtonColor);

            currentContinueColor += spring.CalculateForce(currentContinueColor, desiredContinueColor).X * (gameTime.ms() / 1000f);
            continueText.Color = new Color(continueText.Color, currentContinueColor);
            // The background takes continueText's RGB with the continue alpha, so the two fade
            // together.
            continueButtonBackground.Color = new Color(continueText.Color, this.currentContinueColor);

            currentBackButtonColor += spring.CalculateForce(currentBackButtonColor, desiredBackButtonColor).X * (gameTime.ms() / 1000f);
            if (currentBackButtonColor > 1f)
                currentBackButtonColor = 1f;

            backButton.Color = new Color(backButton.Color, currentBackButtonColor);

            // The exit label and background copy the Back button's color so all three fade as one.
            exitTutorialText.Color = backButton.Color;
            exitButtonBackground.Color = backButton.Color;
        }

        public override void Draw(GameTime gameTime)
        {
            // Backgrounds draw first, then the labels, then the button icons on top.
            exitButtonBackground.Draw(gameTime);
            continueButtonBackground.Draw(gameTime);

            exitTutorialText.Draw(gameTime);
            continueText.Draw(gameTime);

            backButton.Draw(gameTime);
            aButton.Draw(gameTime);
        }

        public void ManualDraw(GameTime gameTime)
        {
            lock (lockObject)
            {
                // The captured frame is drawn with blending off so it fully covers the screen. The
                // loading screen is then alpha-blended over it, all under the lock that also
                // guards disposal.
                spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
                spriteBatch.Draw(this.resolveTex, Vector2.Zero, Color.White);
                spriteBatch.End();

                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
                loadingScreen.Draw(gameTime);
                spriteBatch.End();
            }
        }

        private volatile LoadingScreen loadingScreen;
        private PixelBurst_Core.Timer beginLoadingThread;

        private Game1 game1;

        public void ManualUpdate(GameTime gameTime)
        {
            lock (lockObject)
            {
                // The loading screen's animation advances here while the hooks are registered.
                loadingScreen.Update(gameTime);

                if (!isLoading)
                {
                    this.game1.RemoveDrawUpdateMethod("Tutorial");
                    resolveTex.Dispose();
                }
            }
        }

        //If we're still running, clean up and close the thread.
        void IDisposable.Dispose()
        {
            // The thread exists only after the timer callback has run, so a Dispose before then
            // does nothing.
            if(loadingThread!=null)
                loadingThread.Abort();
        }
    }
}
