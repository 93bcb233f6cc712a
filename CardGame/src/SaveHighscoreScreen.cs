/*
 * Shows the modal prompt that follows a new highscore: two lines of text slide in from opposite
 * sides on a spring while fading in, and the buttons appear one after another. Input reaches the
 * menu only after the fade-in ends. Hide runs the same steps in reverse and, once the fade-out
 * ends, invokes the caller's callback and takes the screen out of the world. In trial mode a
 * purchase button takes the place of the yes button, and Update swaps the two once if the trial
 * ends while the screen exists.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    public class SaveHighscoreScreen : PBComponent
    {
        # region Screen stuff

        #region Delegates

        /// <summary>
        /// Callback type passed to Hide and invoked when the fade-out finishes.
        /// </summary>
        public delegate void HideEvent();

        #endregion

        /// <summary>
        /// Milliseconds added up in UpdateGraphics since the last Show.
        /// </summary>
        private float currentTime;

        private ColorCurvePlayer fadeInPlayer;
        private ColorCurvePlayer fadeOutPlayer;

        private MotionScript highscoreMotionScript;
        private MotionScript saveMotionScript;

        private Menu menu;
        /// <summary>
        /// Gates menu input; set when the fade-in completes and cleared at the start of Hide.
        /// </summary>
        private bool isMenuEnabled;

        private Vector2 screenCenter;

        /// <summary>
        /// One timer per direction, each re-pointed between its two handlers so it fires once per
        /// button.
        /// </summary>
        private Timer showButtons;
        private Timer hideButtons;

        private Text highscoreStatement;
        /// <summary>
        /// Each statement has a start position off to one side, an in position where it settles and
        /// an out position on the other side; the desired position is the spring target, switched
        /// to in by Show and to out by Hide.
        /// </summary>
        private Vector2 highscoreStatementDesiredPos;
        private Vector2 highscoreStatementInPos;
        private Vector2 highscoreStatementOutPos;
        private Vector2 highscoreStatementStartPos;

        private Text saveStatement;
        private Vector2 saveStatementDesiredPos;
        private Vector2 saveStatementInPos;
        private Vector2 saveStatementOutPos;
        private Vector2 saveStatementStartPos;

        private InitialScreenFontEffect purchaseText;
        /// <summary>
        /// Trial state as last seen; used by Update to swap the purchase button for the yes button
        /// the first time the trial ends.
        /// </summary>
        private bool wasInTrial;

        #endregion

        private Vector2[] springForces;
        private Spring spring;

        #region Menu Items

        private YesButton yesButton;

        private ForgetItButton forgetItButton;

        private PurhcaseButton_SaveHS purchaseButton;

        #endregion

        /// <summary>
        /// Stored by Hide and called by HideScreen; may be null.
        /// </summary>
        private HideEvent hideDelegate;

        public SaveHighscoreScreen(GameScreen gameScreen)
        {
            isMenuEnabled = false;
            currentTime = 0;

            IsLayerIndependent = true;

            screenCenter = WorldProperties.DesiredResolution*0.5f;
            SpriteFont pericles = GameFonts.GetFont("PericlesLight_Regular");

            string s = "You achieved a highscore!";
            Vector2 orig = pericles.MeasureString(s)/2;
            Vector2 basePos = screenCenter;
            // The highscore line sits 155 pixels above center, enters from 265 pixels to the left
            // and leaves to the right; the save line, 125 above center, moves the opposite way, so
            // the two cross.
            basePos.Y -= 155;
            highscoreStatementStartPos = basePos - new Vector2(265,0);
            highscoreStatementInPos = basePos;
            highscoreStatementOutPos = basePos + new Vector2(265,0);
            highscoreStatement = new Text(s,pericles, highscoreStatementStartPos,Vector2.One,0,Color.TransparentBlack);
            highscoreStatement.Origin = orig;

            s = "Would you like to save it?";
            orig = pericles.MeasureString(s)/2;
            basePos = screenCenter;
            basePos.Y -= 125;
            saveStatementStartPos = basePos + new Vector2(265, 0);
            saveStatementInPos = basePos;
            saveStatementOutPos = basePos - new Vector2(265, 0);
            saveStatement = new Text(s,pericles, saveStatementStartPos, Vector2.One, 0, Color.TransparentBlack);
            saveStatement.Origin = orig;

            purchaseText = new InitialScreenFontEffect(new Vector2(110, 75), "Purchase the game to save highscores!");

            // basePos still holds the save line's position, so yes or purchase lands 95 pixels
            // below it and forget-it 225 below it; yes and purchase share one spot because the
            // menu holds only one of them at a time.
            yesButton = new YesButton(basePos + new Vector2(0,95), gameScreen, this);
            purchaseButton = new PurhcaseButton_SaveHS(basePos + new Vector2(0, 95), gameScreen, this);
            forgetItButton = new ForgetItButton(basePos + new Vector2(0, 225), gameScreen, this);

            wasInTrial = TrialManager.IsTrialMode();

            menu = new Menu();

            if (TrialManager.IsTrialMode())
                menu.AddItem(purchaseButton);
            else
                menu.AddItem(yesButton);
            menu.AddItem(forgetItButton);

            springForces = new Vector2[2];
            spring = new Spring(0, 1.25f);

            SetUpCurves();

            // After 150 the timer calls ShowYes, which re-arms it for ShowForgetIt; that second
            // handler pauses it and restores ShowYes for the next Show.
            showButtons = new Timer(150, ShowYes);
            showButtons.Pause();

            // The hide chain starts with a limit of 0; HideYes raises it to 150 for forget-it and
            // HideForgetIt puts it back to 0.
            hideButtons = new Timer(0, HideYes);
            hideButtons.Pause();
        }

        private void ShowYes()
        {
            // A game bought while the screen is up keeps showing purchase here until Update has
            // made the swap and cleared wasInTrial.
            if (!TrialManager.IsTrialMode() && !wasInTrial)
            {
                if (!yesButton.Visible)
                    yesButton.Show();
            }
            else
                purchaseButton.Show();

            showButtons.Reset();
            showButtons.RingingEvent = ShowForgetIt;
        }

        private void ShowForgetIt()
        {
            forgetItButton.Show();
            showButtons.Reset();
            showButtons.Pause();

            showButtons.RingingEvent = ShowYes;
        }

        private void SetUpCurves()
        {
            ColorCurve cc = new ColorCurve();
            cc.AddColorKey(Color.TransparentBlack, 0);
            cc.AddColorKey(Color.Black, 450);

            fadeInPlayer = new ColorCurvePlayer(cc);
            fadeInPlayer.Pause();
            // Enabling input only now keeps clicks from reaching the buttons while the text is
            // still fading in.
            fadeInPlayer.ScriptCompletedEvent += EnableMenu;

            cc = new ColorCurve();
            cc.AddColorKey(Color.Black, 0);
            cc.AddColorKey(Color.TransparentBlack, 450);

            fadeOutPlayer = new ColorCurvePlayer(cc);
            fadeOutPlayer.Pause();
            // The fade-out, not the button timer, decides when the screen closes.
            fadeOutPlayer.ScriptCompletedEvent += HideScreen;

            // Both scripts swing 5 pixels one way at 600, 5 the other way at 1800 and back to rest
            // at 2400, the two lines in opposite directions.
            float dur = 600;

            highscoreMotionScript = new MotionScript();
            highscoreMotionScript.AddKey(0, highscoreStatementInPos,0,Vector2.One);
            highscoreMotionScript.AddKey(dur, highscoreStatementInPos + new Vector2(5,0), 0,Vector2.One);
            highscoreMotionScript.AddKey(dur*3, highscoreStatementInPos - new Vector2(5,0), 0,Vector2.One);
            highscoreMotionScript.AddKey(dur*4, highscoreStatementInPos,0,Vector2.One);

            saveMotionScript = new MotionScript();
            saveMotionScript.AddKey(0,saveStatementInPos,0,Vector2.One);
            saveMotionScript.AddKey(dur,saveStatementInPos-new Vector2(5,0),0,Vector2.One);
            saveMotionScript.AddKey(dur*3,saveStatementInPos + new Vector2(5,0),0,Vector2.One);
            saveMotionScript.AddKey(dur*4,saveStatementInPos,0,Vector2.One);
        }

        private void EnableMenu()
        {
            isMenuEnabled = true;
        }

        public void Show()
        {
            // The selection goes back to the first item on every Show.
            menu.SelectAt(Point.Zero);

            showButtons.Reset();
            showButtons.Resume();

            // The text jumps back to its start position so each Show slides it in again, even
            // after a Hide left it at the out position.
            highscoreStatement.Coords = highscoreStatementStartPos;
            highscoreStatementDesiredPos = highscoreStatementInPos;

            saveStatement.Coords = saveStatementStartPos;
            saveStatementDesiredPos = saveStatementInPos;

            // UpdateGraphics applies whichever fade is unpaused, and the fade-out is applied
            // second, so the one not in use has to be paused.
            fadeOutPlayer.Pause();

            fadeInPlayer.Reset();
            fadeInPlayer.Play();
            currentTime = 0;

            AddToLevel(0,0);
        }

        public void Hide(HideEvent hideEvent)
        {
            // Input stops at once, before the text and buttons start leaving.
            isMenuEnabled = false;
            hideDelegate = hideEvent;

            highscoreStatementDesiredPos = highscoreStatementOutPos;
            saveStatementDesiredPos = saveStatementOutPos;

            fadeInPlayer.Pause();

            fadeOutPlayer.Reset();
            fadeOutPlayer.Play();

            hideButtons.Reset();
            hideButtons.Resume();
        }

        private void HideYes()
        {
            if (!TrialManager.IsTrialMode())
                yesButton.Hide();
            else
                purchaseButton.Hide();

            hideButtons.Reset();
            hideButtons.RingingEvent = HideForgetIt;
            hideButtons.TimeLimit = 150;
        }

        private void HideForgetIt()
        {
            forgetItButton.Hide();
            hideButtons.Reset();
            hideButtons.Pause();

            hideButtons.RingingEvent = HideYes;
            hideButtons.TimeLimit = 0;
        }

        private void HideScreen()
        {
            // The callback runs before the screen leaves the world.
            if (hideDelegate != null)
                hideDelegate.Invoke();

            RemoveFromWorld();
        }

        private void UpdateGraphics(GameTime gameTime)
        {
            currentTime += gameTime.ElapsedGameTime.Milliseconds;

            fadeInPlayer.Update(gameTime);
            fadeOutPlayer.Update(gameTime);

            // While both players are paused the text keeps its last color.
            if (!fadeInPlayer.IsPaused)
            {
                highscoreStatement.Color = fadeInPlayer.GetColor();
                saveStatement.Color = fadeInPlayer.GetColor();
            }

            if (!fadeOutPlayer.IsPaused)
            {
                highscoreStatement.Color = fadeOutPlayer.GetColor();
                saveStatement.Color = fadeOutPlayer.GetColor();
            }

            spring.CalculateForce(highscoreStatement.Coords, highscoreStatementDesiredPos, ref springForces);
            // The shared force array is overwritten by the next call, so each statement is moved
            // before the other's force is computed.
            highscoreStatement.Coords += springForces[0]/gameTime.ElapsedGameTime.Milliseconds;

            spring.CalculateForce(saveStatement.Coords, saveStatementDesiredPos, ref springForces);
            saveStatement.Coords += springForces[0]/gameTime.ElapsedGameTime.Milliseconds;
        }

        private void UpdateMenu(GameTime gameTime)
        {
            // The menu is not updated at all while disabled, so it takes no input during either
            // fade.
            if (isMenuEnabled)
                menu.Update(gameTime);
        }

        public override void Update(GameTime gameTime)
        {
            UpdateGraphics(gameTime);
            UpdateMenu(gameTime);

            if (wasInTrial)
            {
                if (!TrialManager.IsTrialMode())
                {
                    // Forget-it is removed and added back after yes so that yes ends up first,
                    // matching the constructor's order before the selection goes back to the first
                    // item.
                    menu.RemoveItem(purchaseButton);
                    purchaseButton.Hide();
                    menu.RemoveItem(forgetItButton);
                    menu.AddItem(yesButton);
                    yesButton.Show();
                    menu.AddItem(forgetItButton);
                    menu.SelectAt(Point.Zero);
                }

                purchaseText.Update(gameTime);
                // Once the trial has ended wasInTrial turns false, so the swap runs once and this
                // block is skipped from then on.
                wasInTrial = TrialManager.IsTrialMode();
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            highscoreStatement.Draw(gameTime);
            saveStatement.Draw(gameTime);

            // The purchase message is drawn only while still in trial mode, so it disappears as
            // soon as the game is bought.
            if (TrialManager.IsTrialMode())
                purchaseText.Draw(gameTime);

            base.Draw(gameTime);
        }
    }
}
