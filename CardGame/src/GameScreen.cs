/*
 * Runs one play session of the card game. It builds and owns the board, deck, cursor, managers and
 * overlay screens, updates and draws the core pieces each frame, and moves a GameState value
 * through a level cycle. When the board reports no moves, a cleared-board or no-moves message
 * plays. When that message finishes, or after the board's deduction, EndLevel records harmony and
 * shows the stats screen. Hiding the stats screen leads back to Play, sometimes through an unlock
 * screen. A counted hold binds cursor and element input during transitions, and leaving goes
 * through ExitToMainMenu to the highscore entry or the main menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using PixelBurst_Core;

namespace CardGame
{
    public class GameScreen : PBComponent
    {
        public delegate void GamePaused();
        public delegate void GameResumed();

        public enum GameState
        {
            Playing,
            Paused,
            DisplayingStatsScreen,
            DisplayingHighscoreScreen,
            Exiting,
            Tutorial,
            GameOver
        }

        public GameState GetGameState
        {
            get { return gameState; }
        }

        /// <summary>
        /// Explicit accessors route subscriptions into the private gamePaused event, so only this class can
        /// raise it from TogglePause.
        /// </summary>
        public event GamePaused GamePausedEvent
        {
            add { gamePaused += value; }
            remove { gamePaused -= value; }
        }

        /// <summary>
        /// Routes subscriptions into the private gameResumed event, raised only when TogglePause leaves the
        /// Paused state.
        /// </summary>
        public event GameResumed GameResumedEvent
        {
            add { gameResumed += value; }
            remove { gameResumed -= value; }
        }

        public GameBoard GetGameBoard
        {
            get { return gameBoard; }
        }

        public Deck GetDeck
        {
            get { return deck; }
        }

        public Cursor GetCursor
        {
            get { return cursor; }
        }

        public ChainManager GetChainManager
        {
            get { return chainManager; }
        }

        public RuleManager GetMoveManager
        {
            get { return moveManager; }
        }

        public ElementManager GetElementManager
        {
            get { return elementManager; }
        }

        public MessageQueue GetMessageQueue
        {
            get { return messageQueue; }
        }

        public HandManager GetHandManager
        {
            get { return handManager; }
        }

        public ArrowManager GetArrowManager
        {
            get { return arrowManager; }
        }

        public RocketManager GetRocketManager
        {
            get { return rocketManager; }
        }

        public ExplosionManager GetExplosionManager
        {
            get { return explosionManager; }
        }

        public HelpManager GetHelpManager
        {
            get { return helpManager; }
        }

        public LevelStats GetLocalStats
        {
            get { return levelStats; }
        }

        public TutorialManager2 GetTutorialScreen
        {
            get { return tutorialManager; }
        }

        /// <summary>
        /// Running sum of the positive per-level harmony gains in SetStatsData; InitGame and Reset
        /// set it back to 0.
        /// </summary>
        public float GetTotalHarmony
        {
            get { return totalHarmony; }
        }

        /// <summary>
        /// Number of levels started in this game. Play reads it before incrementing, so during the
        /// Nth level it holds N.
        /// </summary>
        public int GetLevel
        {
            get { return level; }
        }
        

        private GameBoard gameBoard;
        private Deck deck;
        private Cursor cursor;
        private ChainManager chainManager;
        private RuleManager moveManager;
        private ElementManager elementManager;
        private MessageQueue messageQueue;
        private HandManager handManager;
        private ArrowManager arrowManager;
        private RocketManager rocketManager;
        private ExplosionManager explosionManager;

        private GameLevelText gameLevelText;
        private NoMoreMovesText noMovesText;
        private PauseScreen pauseScreen;
        private StatsScreen statsScreen;
        private BoardClearedText boardClearedText;
        private HighscoreBoard highscoreDta;
        private HelpManager helpManager;
        private SaveHighscoreScreen saveHighscoreScreen;
        private InitialScreen initialScreen;
        private BackgroundScreen backgroundScreen;
        private UnlockedCardScreen2 unlockedCardScreen;
        private TutorialManager2 tutorialManager;
        private GameOverScreen gameOverScreen;

        /// <summary>
        /// Count of outstanding RequestHold calls. Cursor and element input stay bound while it is
        /// above zero, and ReleaseHold never lets it go below zero.
        /// </summary>
        private int holdsRequested;
        private GameState gameState;
        
        private LevelStats levelStats;

        private Timer fillBoardTimer;
        private Timer stopMusicTimer;
        private Timer delayToMainTimer;
        private Timer showCursorTimer;
        private Timer kickToHSTimer;
        /// <summary>
        /// When false, DisplayPauseScreen returns at once, whatever its other conditions say.
        /// </summary>
        private bool isPauseEnabled = true;

        private InputManager input;
        private SoundManager sound;

        /// <summary>
        /// Set when the no-moves message completes and cleared in EndLevel. While set, the pause
        /// screen cannot open during the orphan-card deduction.
        /// </summary>
        private bool isCalculatingCardPenalty = false;

        private int level;

        private float totalHarmony;

        /// <summary>
        /// Makes LevelComplete start the end-of-level sequence once per level even if NoMoves fires
        /// again. Play clears it.
        /// </summary>
        private bool hasCompleteBeenCalledForLevel;

        /// <summary>
        /// Backing events for the public accessors; TogglePause raises them after a null check, so
        /// having no subscribers is allowed.
        /// </summary>
        private event GamePaused gamePaused;
        private event GameResumed gameResumed;

        /// <summary>
        /// Creates each subsystem with a reference to this screen, so they can reach one another
        /// through the Get accessors. It then wires the events that drive the level cycle and
        /// creates the paused timers.
        /// </summary>
        public GameScreen()
        {
            Game game = PixelBurst_Core.PBComponent.Game;
            input = InputManager.GetInputManager();
            input.ControllerUnpluggedEvent += new InputManager.ControllerUnplugged(input_ControllerUnpluggedEvent);

            sound = SoundManager.GetSoundManager();
            this.gameState = GameState.Playing;

            System.Diagnostics.Trace.WriteLine("Loading GameBoard");
            gameBoard = new GameBoard(this);
            System.Diagnostics.Trace.WriteLine("Loading MoveManager");

            moveManager = new RuleManager(this);

            System.Diagnostics.Trace.WriteLine("Loading Deck");
            deck = new Deck(this);

            System.Diagnostics.Trace.WriteLine("Loading Cursor");
            cursor = new Cursor(this);

            System.Diagnostics.Trace.WriteLine("Loading ChainManager");
            chainManager = new ChainManager(this);

            System.Diagnostics.Trace.WriteLine("Loading ElementManager");
            elementManager = new ElementManager(this);

            this.messageQueue = new MessageQueue();

            System.Diagnostics.Trace.WriteLine("Loading HandManager");
            this.handManager = new HandManager(this);

            System.Diagnostics.Trace.WriteLine("Loading ArrowManager");
            this.arrowManager = new ArrowManager(this);

            System.Diagnostics.Trace.WriteLine("Loading RocketManager");
            this.rocketManager = new RocketManager(this);
            
            System.Diagnostics.Trace.WriteLine("Loading PauseScreen");
            this.pauseScreen = new PauseScreen(this);

            System.Diagnostics.Trace.WriteLine("Loading StatsScreen");
            this.statsScreen = new StatsScreen(this);

            System.Diagnostics.Trace.WriteLine("Loading NoMoreMovesText");
            this.noMovesText = new NoMoreMovesText(this);

            System.Diagnostics.Trace.WriteLine("Loading BoardClearedText");
            this.boardClearedText = new BoardClearedText(this);

            System.Diagnostics.Trace.WriteLine("Loading ExplosionManager");
            this.explosionManager = new ExplosionManager(this);
            
            // HighscoreBoard and BackgroundScreen come from the game's service container instead
            // of being created here, so later calls that use them need them registered by then.
            highscoreDta = (HighscoreBoard)game.Services.GetService(typeof(HighscoreBoard));

            backgroundScreen = (BackgroundScreen)game.Services.GetService(typeof(BackgroundScreen));
            
            System.Diagnostics.Trace.WriteLine("Loading UnlockedCardScreen");
            this.unlockedCardScreen = new UnlockedCardScreen2(this);

            System.Diagnostics.Trace.WriteLine("Loading HelpManager");
            this.helpManager = new HelpManager(this);

            System.Diagnostics.Trace.WriteLine("Loading TutorialManager");
            this.tutorialManager = new TutorialManager2(this);

            System.Diagnostics.Trace.WriteLine("Loading GameOverScreen");
            this.gameOverScreen = new GameOverScreen(this);

            System.Diagnostics.Trace.WriteLine("Loading SaveHighscoreScreen");
            this.saveHighscoreScreen = new SaveHighscoreScreen(this);

            System.Diagnostics.Trace.WriteLine("Loading InitialScreen");
            this.initialScreen = new InitialScreen(this);

            this.levelStats = new LevelStats();
            this.gameLevelText = new GameLevelText();


            gameBoard.NoMovesEvent += new GameBoard.NoMoves(LevelComplete);
            elementManager.OutOfCashEvent += new ElementManager.OutOfCash(EndGame);
            statsScreen.StatsScreenHiddenEvent += new StatsScreen.StatsScreenHidden(statsScreen_StatsScreenHiddenEvent);
            // After the no-moves message, leftover cards are collected and the penalty flag is
            // raised. EndLevel then waits for the board's DeductionCompletedEvent.
            noMovesText.CompletedEvent += delegate()
            {
                gameBoard.CollectOrphans();
                isCalculatingCardPenalty = true;
            };


            // Both ways of finishing a level end in EndLevel: the deduction after a no-moves end,
            // or the board-cleared message completing.
            gameBoard.DeductionCompletedEvent += new GameBoard.DeductionCompleted(EndLevel);
            boardClearedText.CompletedEvent += new BoardClearedText.Completed(EndLevel);

            unlockedCardScreen.ScreenHiddenEvent = new Action(unlockedCardScreen_ScreenHiddenEvent);

            // Every timer starts paused and is started later with Reset then Resume. The fill,
            // stop-music and delay-to-main callbacks reset and pause their own timer, so each
            // fires once per start.
            this.fillBoardTimer = new Timer(2250, new Timer.Action(FillBoardWithCards));
            this.fillBoardTimer.Pause();
            
            this.stopMusicTimer = new Timer(3000, new Timer.Action(StopMusic));
            this.stopMusicTimer.Pause();

            this.delayToMainTimer = new Timer(1000, new Timer.Action(KickBackToMain));
            this.delayToMainTimer.Pause();

            this.showCursorTimer = new Timer(4750, new Timer.Action(ShowCursor), 1);
            this.showCursorTimer.Pause();

            this.kickToHSTimer = new Timer(550, new Timer.Action(KickToHighscoreScreen), 1);
            this.kickToHSTimer.Pause();

            this.UpdateOrder = 300;
            this.DrawOrder = 300;

        }

        /// <summary>
        /// Timer callback that fills the board, then rewinds and pauses its own timer until the
        /// next Play or InitGame starts it again.
        /// </summary>
        private void FillBoardWithCards()
        {
            gameBoard.FillBoard();
            this.fillBoardTimer.Reset();
            this.fillBoardTimer.Pause();
        }



        /// <summary>
        /// Runs after the stats screen closes. The unlock check uses the running totalHarmony. If
        /// the unlock screen is shown, its hidden event calls Play; otherwise the next level starts
        /// here.
        /// </summary>
        private void statsScreen_StatsScreenHiddenEvent()
        {
            bool somethingUnlocked = UnlockedCardManager.UnlockCards(deck, totalHarmony);
            UnlockedCardManager.UnlockErrors ude = UnlockedCardManager.GrabErrors();

            // An unpurchased game still shows the unlock screen, locked (true to Show), even if no
            // card was unlocked.
            if (somethingUnlocked || ude == UnlockedCardManager.UnlockErrors.GameNotPurchased)
            {
                if (ude == UnlockedCardManager.UnlockErrors.GameNotPurchased)
                {
                    this.unlockedCardScreen.Show(true);
                }
                else
                {
                    this.unlockedCardScreen.Show(false);
                }

            }
            else
            {
                gameState = GameState.Playing;
                Play();
            }
        }

        private void unlockedCardScreen_ScreenHiddenEvent()
        {
            gameState = GameState.Playing;
            Play();
        }

        /// <summary>
        /// Handler for the board's NoMoves event. It is ignored in GameOver and Tutorial states and
        /// after the first call in a level. It takes a hold, hides cursor and help, and picks the
        /// message by whether the board is empty. That hold is released by ShowCursor after the
        /// next Play.
        /// </summary>
        public void LevelComplete()
        {
            if(gameState == GameState.GameOver)
                return;

            if (gameState != GameState.Tutorial)
            {
                if (!hasCompleteBeenCalledForLevel)
                {
                    hasCompleteBeenCalledForLevel = true;
                    RequestHold();
                    cursor.Hide();
                    helpManager.RemoveFromWorld();

                    if (gameBoard.IsBoardCleared())
                    {
                        boardClearedText.Show();
                    }
                    else
                    {
                        noMovesText.Show();
                    }
                }
            }
        }

        /// <summary>
        /// Only player one's controller being unplugged asks for the pause screen, and
        /// DisplayPauseScreen's own conditions still apply.
        /// </summary>
        private void input_ControllerUnpluggedEvent(ControllerUnpluggedEventArgs e)
        {
            if (e.Player == PlayerIndex.One)
            {
                DisplayPauseScreen();
            }
        }

        public void DisablePause()
        {
            this.isPauseEnabled = false;
        }

        public void EnablePause()
        {
            this.isPauseEnabled = true;
        }

        /// <summary>
        /// Holds nest: after two RequestHold calls, two ReleaseHold calls are needed before input
        /// is unbound. The bind is reapplied on every request.
        /// </summary>
        public void RequestHold()
        {
            this.holdsRequested++;
            this.cursor.Bind(Cursor.CursorBind.BindAll);
            this.elementManager.Bind(ElementManager.Bindings.BindAll);
        }

        /// <summary>
        /// A release at a count of zero skips the decrement but still reaches the unbind step,
        /// because the count is already 0.
        /// </summary>
        public void ReleaseHold()
        {
            if (holdsRequested > 0)
                this.holdsRequested--;

            if (holdsRequested == 0)
            {
                this.cursor.Unbind(Cursor.CursorBind.BindAll);
                this.elementManager.UnBind(ElementManager.Bindings.BindAll);
            }
        }

        public void SetTutorialState()
        {
            this.gameState = GameState.Tutorial;
        }

        public void UnsetTutorialState()
        {
            this.gameState = GameState.Playing;
        }

        /// <summary>
        /// Starts the next level, or a new game when level is 0. levelStats is replaced first, and
        /// its level field gets level+1, the number shown to the player. level is incremented only
        /// near the end, so on a new game InitGame sets it to 0 and it leaves here as 1. Both
        /// branches restart showCursorTimer, whose callback releases the hold.
        /// </summary>
        public void Play()
        {
            this.levelStats.localStats = new LocalStats();
            this.levelStats.EndingHarmony = 0;
            this.levelStats.StartingHarmony = 0;
            this.levelStats.OrphanCount = 0;
            this.levelStats.localStats.level = 1 + level;

            helpManager.Reset();

            hasCompleteBeenCalledForLevel = false;

            this.gameState = GameState.Playing;
            if (level == 0)
            {
                // Release then request returns the count to its earlier value but never below 1.
                // For example, 0 becomes 1 and 2 stays 2, so input stays bound until ShowCursor
                // runs.
                ReleaseHold();
                RequestHold();
                InitGame();
                this.backgroundScreen.GetHand.Hide();
            }
            else
            {
                // Later levels keep the running game: a new deck is dealt and the timed board fill
                // restarts, while music and totalHarmony are left as they are.
                fillBoardTimer.Resume();
                deck.GenerateCards();
                deck.ShowCards();

                fillBoardTimer.Reset();
                fillBoardTimer.Resume();
                helpManager.Reset();
                gameLevelText.Show(level + 1, null);
            }

            level++;

            showCursorTimer.Reset();
            showCursorTimer.Resume();

            elementManager.AllowAllModifiers();
        }

        /// <summary>
        /// SetStatsData runs first so it reads the element manager's harmony as the level left it,
        /// before the board and chain resets and LevelUp.
        /// </summary>
        public void EndLevel()
        {
            isCalculatingCardPenalty = false;
            
            SetStatsData();
            gameBoard.Reset();
            chainManager.Reset();
            elementManager.LevelUp();
            DisplayStatsScreen();
            messageQueue.Flush();
        }

        private void DisplayStatsScreen()
        {
            statsScreen.Show(levelStats);
            gameState = GameState.DisplayingStatsScreen;
        }

        /// <summary>
        /// Stops rockets, hand actions, pending chains and explosions, and makes the board ignore
        /// fill requests. Used by both EndGame and HideGame.
        /// </summary>
        private void ClearAllPendingActions()
        {
            this.rocketManager.ForceKillAll();
            this.gameBoard.IgnoreFillRequest = true;
            this.handManager.CancelAllPendingActions();
            this.elementManager.ClearPendingChain();
            this.chainManager.CancelExplosion();
            this.chainManager.CancelChain();
        }

        /// <summary>
        /// Handler for the element manager running out of cash. Setting GameOver first makes
        /// LevelComplete ignore any later NoMoves event.
        /// </summary>
        public void EndGame()
        {
            this.gameState = GameState.GameOver;

            ClearAllPendingActions();
            this.gameOverScreen.Show();
            this.cursor.Hide();
            this.helpManager.RemoveFromWorld();
        }

        /// <summary>
        /// levelHarmony is ending minus starting harmony, and only gains are added to the total.
        /// For example, 40 to 55 adds 15, while 40 to 30 records -10 for the level and leaves
        /// totalHarmony unchanged.
        /// </summary>
        private void SetStatsData()
        {
            this.levelStats.localStats.levelHarmony = (elementManager.Harmony - elementManager.GetStartingHarmony);
            this.levelStats.EndingHarmony = elementManager.Harmony;
            this.levelStats.StartingHarmony = elementManager.GetStartingHarmony;
            totalHarmony += levelStats.localStats.levelHarmony > 0 ? levelStats.localStats.levelHarmony: 0;
            StatsManager.TrySetBestTotalHarmony(totalHarmony);
        }

        /// <summary>
        /// New-game setup, reached from Play when level is 0. It cancels a music stop left pending
        /// by Reset and restarts game music unless this is the first play. It then deals and shows
        /// the deck, board and element manager, and zeroes level and totalHarmony.
        /// </summary>
        private void InitGame()
        {
            this.stopMusicTimer.Reset();
            this.stopMusicTimer.Pause();

            sound.StopSound("Heaven");
            sound.StopSound("QuoteMusic");
            sound.StopAllInstancesOf("DidgeryChant", AudioStopOptions.Immediate);
            sound.StopAllInstancesOf("Game Music", AudioStopOptions.Immediate);
            if (!PlayStatus.IsFirstTimePlaying)
                sound.PlaySound("Game Music");

            this.fillBoardTimer.Reset();
            this.fillBoardTimer.Resume();
            deck.GenerateCards();

            this.deck.Show();
            this.explosionManager.EnableExplosions();
            this.gameBoard.Show();

            elementManager.Reset();
            elementManager.Show();

            level = 0;
            totalHarmony = 0;

            gameLevelText.Show(level + 1, null);

            this.backgroundScreen.GetClouds.DownSampleAmt = 4.0f;

            this.gameState = GameState.Playing;
        }

        /// <summary>
        /// Compares totalHarmony with the highscore board. On a qualifying score it starts the
        /// short timer to the save screen and returns true; otherwise the caller is left to handle
        /// leaving.
        /// </summary>
        internal bool ShowHighscoreSegment()
        {
            HighscorePlayer hp = new HighscorePlayer();
            hp.score = totalHarmony;

            if (highscoreDta.IsHighScore(hp))
            {
                kickToHSTimer.Reset();
                kickToHSTimer.Resume();
                gameState = GameState.DisplayingHighscoreScreen;
                return true;
            }

            return false;
        }

        private void KickToHighscoreScreen()
        {
            saveHighscoreScreen.Show();
        }

        /// <summary>
        /// Timer callback that ends the start-of-level freeze. It releases the hold, shows cursor
        /// and help, pauses at once if player one has no controller, then shows the tutorial.
        /// </summary>
        private void ShowCursor()
        {
            ReleaseHold();
            cursor.Show();
            helpManager.AddToLevel(0, 0);

            if (!input.IsConnected(PlayerIndex.One))
            {
                DisplayPauseScreen();
            }

            tutorialManager.Show();
        }

        /// <summary>
        /// The state is read before it is overwritten, so calling this again while already Exiting
        /// or in the highscore flow skips HideGame and the extra hold. On every path the method
        /// leaves gameState as Exiting.
        /// </summary>
        public void ExitToMainMenu(bool ignoreHighscores)
        {
            helpManager.RemoveFromWorld();
            messageQueue.Flush();
            if (gameState != GameState.DisplayingHighscoreScreen && gameState != GameState.Exiting)
            {
                HideGame();
                RequestHold();
            }

            if (!ignoreHighscores)
            {
                if (!ShowHighscoreSegment())
                {
                    ExitToMain();
                }
            }
            else
            {
                ExitToMain();
            }

            gameState = GameState.Exiting;

            this.backgroundScreen.GetClouds.DownSampleAmt = 1.0f;
        }

        /// <summary>
        /// Clears the session, then opens the highscore menu directly without the delay timer.
        /// </summary>
        public void ExitToHighscoreMenu()
        {
            Reset();
            MenuManager.Show(typeof(HighscoreScreen));
        }

        /// <summary>
        /// Only resumes the timer; KickBackToMain does the actual reset and menu change.
        /// </summary>
        private void ExitToMain()
        {
            this.delayToMainTimer.Resume();
        }

        /// <summary>
        /// Callback of delayToMainTimer, started by ExitToMain. It stops its timer, clears the
        /// session and shows the main menu.
        /// </summary>
        private void KickBackToMain()
        {
            this.delayToMainTimer.Reset();
            this.delayToMainTimer.Pause();

            Reset();

            MenuManager.Show(typeof(MainMenuScreen));

            StorageManager.ForceHideStorageMessages = false;
        }

        /// <summary>
        /// Zeroes level and totalHarmony and fades Game Music volume to 0 over 3000. It then starts
        /// stopMusicTimer, whose StopMusic callback stops the sound; InitGame cancels that timer if
        /// a new game starts first. Finally it removes this screen from the world.
        /// </summary>
        private void Reset()
        {
            this.level = 0;
            totalHarmony = 0;

            this.stopMusicTimer.Reset();
            this.stopMusicTimer.Resume();
            sound.FadeVariable("Game Music", 0, 3000, "Volume");

            this.RemoveFromWorld();
            this.backgroundScreen.GetHand.Show();
        }

        private void StopMusic()
        {
            stopMusicTimer.Reset();
            stopMusicTimer.Pause();
            sound.StopSound("Game Music");
        }

        /// <summary>
        /// Sets DisplayingHighscoreScreen so a later ExitToMainMenu skips HideGame and the extra
        /// hold.
        /// </summary>
        public void ShowInitialSelectionScreen()
        {
            gameState = GameState.DisplayingHighscoreScreen;
            initialScreen.Show();
        }

        private void HideGame()
        {
            ClearAllPendingActions();
            cursor.Hide();
            deck.Hide();
            gameBoard.Hide();
            helpManager.ForceHide();
            elementManager.Hide();
            handManager.Hide();
            chainManager.Reset();
            arrowManager.CancelArrows();
            explosionManager.BreakExplosions();
            messageQueue.Flush();
        }

        public void DisplayPauseAndInstructions()
        {
            DisplayPauseScreen();
            pauseScreen.ForceSelectInstructions();
        }

        /// <summary>
        /// Switches between Playing and Paused; from any other state it sets Playing. gamePaused is
        /// raised on entering Paused and gameResumed in every other case.
        /// </summary>
        public void TogglePause()
        {
            this.gameState = (gameState == GameState.Playing ? GameState.Paused : GameState.Playing);
            if (gameState == GameState.Paused)
            {
                if (gamePaused != null)
                    gamePaused();
            }
            else
            {
                if (gameResumed != null)
                    gameResumed();
            }
        }

        /// <summary>
        /// Opens the pause screen only during live play. That means the cursor is visible, no
        /// pause, game-over, no-moves or stats overlay is up, no penalty is pending, this is not
        /// the first play, and the state is Playing. TogglePause then switches the state to Paused.
        /// </summary>
        private void DisplayPauseScreen()
        {
            if (!isPauseEnabled)
                return;

            if (cursor.Visible && !pauseScreen.Visible && gameState != GameState.Paused
                && !PlayStatus.IsFirstTimePlaying && !gameOverScreen.IsScreenShowing
                && !noMovesText.IsInWorld && !statsScreen.IsInWorld && !isCalculatingCardPenalty
                && gameState == GameState.Playing)
            {
                pauseScreen.Show();
                this.TogglePause();
            }
        }

        /// <summary>
        /// Level time and total play time build up only while the cursor is shown and the game is
        /// not paused, so periods with the cursor hidden are not counted.
        /// </summary>
        private void UpdatePause(GameTime gameTime)
        {
            if (cursor.Visible)
            {

                if (gameState != GameState.Paused)
                {
                    levelStats.localStats.levelTime = levelStats.localStats.levelTime.AddMilliseconds(gameTime.ms());
                    StatsManager.IncrementTotalPlayTime(gameTime);
                }

                if (input.ButtonClicked(Buttons.Start, PlayerIndex.One))
                {
                    DisplayPauseScreen();
                }

            }
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            // UpdatePause runs before the Paused check, so timekeeping and the Start button are
            // looked at every frame.
            UpdatePause(gameTime);
            
            // Losing window focus asks for the pause screen every frame; DisplayPauseScreen's
            // Playing check stops repeats once paused.
            if (!PBComponent.Game.IsActive)
            {
                DisplayPauseScreen();
            }

            // While paused, neither the owned subsystems nor base.Update are advanced.
            if (this.gameState != GameState.Paused)
            {
                this.gameBoard.Update(gameTime);
                this.deck.Update(gameTime);
                this.chainManager.Update(gameTime);
                this.handManager.Update(gameTime);
                this.cursor.Update(gameTime);
                this.elementManager.Update(gameTime);
                base.Update(gameTime);
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Draw(GameTime gameTime)
        {
            DrawGame(gameTime);
            base.Draw(gameTime);
        }

        /// <summary>
        /// Calls each owned part's Draw in a fixed order, with the cursor last.
        /// </summary>
        private void DrawScreen(GameTime gameTime)
        {
            deck.Draw(gameTime);
            gameBoard.Draw(gameTime);
            elementManager.Draw(gameTime);
            chainManager.Draw(gameTime);
            handManager.Draw(gameTime);

            cursor.Draw(gameTime);
        }

        private void DrawGame(GameTime gameTime)
        {
            DrawScreen(gameTime);
        }
    }
}
