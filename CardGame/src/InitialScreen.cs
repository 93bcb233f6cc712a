/*
 * Runs the initials-entry screen: three character buttons, a selector marker, two horizontal bars,
 * a sparkle wave and two instruction lines. Show starts a 125 ms timer chain that reveals the
 * buttons one at a time, and input is enabled only after the third appears. Start, or A on the
 * last button, saves the initials with the game screen's harmony total as a highscore and then
 * calls Hide. Hide plays the reverse chain, a contrast pulse and an expanding wave. The wave's
 * completion calls ExitToHighscoreMenu, and the pulse's completion removes this component from the
 * world.
 */
using System;
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class InitialScreen : PBComponent
    {
        private InputManager input;
        private SoundManager sound;

        private Menu menu;
        private SelectCharButton char1, char2, char3;

        private Selector selector;

        private HighscoreBoard highscoreBoard;

        private GameScreen gameScreen;

        /// <summary>
        /// Becomes true only in ShowLast, after all three buttons are shown. Hide clears it first,
        /// so Start or A cannot submit while the buttons are animating in or during the outro.
        /// </summary>
        private bool IsInputEnabled = false;

        private Timer showTimer, hideTimer;

        InitialScreenFontEffect instructions1,instructions2;
        /// <summary>
        /// Milliseconds since Show. Update and Draw both hold back the second instruction line
        /// until this passes 1000.
        /// </summary>
        private float currentTime;

        //ColorAdjust
        private ColorAdjust colorAdjust;
        private MotionScriptPlayer adjustCurve;

        //animation stuff
        //top line
        private Sprite topLine, bottomLine;
        //the fade and timing of the top line
        private ColorCurvePlayer lineFadeIn;
        private ColorCurvePlayer lineFadeOut;

        private MotionScriptPlayer lineScriptIn;
        private MotionScriptPlayer lineScriptOut;

        private Sprite selectionWave;
        private ColorCurvePlayer selectionWaveFade;
        private MotionScriptPlayer selectionWaveScript;

        /// <summary>
        /// Layout is relative to the back-buffer center. The buttons sit at x offsets of -200, 0
        /// and +200, the selector starts on the first, and the bars are 150 above and below. Every
        /// animated sprite starts transparent at zero scale, so nothing shows until Show plays its
        /// curves.
        /// </summary>
        public InitialScreen(GameScreen gameScreen)
        {

            Game game = Game;
           sound = SoundManager.GetSoundManager();
            input = InputManager.GetInputManager();

            colorAdjust = (ColorAdjust)game.Services.GetService(typeof(ColorAdjust));
            highscoreBoard = (HighscoreBoard)game.Services.GetService(typeof(HighscoreBoard));

            // Must be assigned before SetUpCurves, which subscribes gameScreen.ExitToHighscoreMenu
            // to the wave script's completion.
            this.gameScreen = gameScreen;
            Vector2 center = new Vector2(game.GraphicsDevice.PresentationParameters.BackBufferWidth / 2, game.GraphicsDevice.PresentationParameters.BackBufferHeight / 2);
            selector = new Selector(center - new Vector2(200, 0));
            char1 = new SelectCharButton(center - new Vector2(200, 0),selector);
            char2 = new SelectCharButton(center, selector);
            char3 = new SelectCharButton(center + new Vector2(200, 0),selector);

            // Each handler only slides the shared selector onto the button that raised the event.
            char1.CharSelectedEvent += new SelectCharButton.CharSelected(char1_CharSelectedEvent);
            char2.CharSelectedEvent += new SelectCharButton.CharSelected(char2_CharSelectedEvent);
            char3.CharSelectedEvent += new SelectCharButton.CharSelected(char3_CharSelectedEvent);

            menu = new Menu();
            menu.AddItem(char1);
            menu.AddItem(char2,0);
            menu.AddItem(char3,0);


            //the lines
            topLine = new Sprite();
            topLine.Texture = game.Content.Load<Texture2D>(@"Game/InitialScreenBar");
            topLine.Origin = new Vector2(topLine.Texture.Width / 2, topLine.Texture.Height / 2);

            topLine.Coords = center - new Vector2(0, 150);
            topLine.Color = Color.TransparentWhite;
            topLine.Scale = Vector2.Zero;

            // The clone keeps the texture, origin, transparent color and zero scale set above, so
            // only the position is changed.
            bottomLine = (Sprite)topLine.Clone();
            bottomLine.Coords = center + new Vector2(0, 150);

            //sparkle burst
            SpriteSheetRuntime.SpriteSheet sheet = Game.Content.Load<SpriteSheetRuntime.SpriteSheet>("ExplosionParticleSpriteSheet");
            selectionWave = new Sprite();
            selectionWave.Texture = sheet.Texture;
            selectionWave.SourceRectangle=sheet["CharSelectWave"];
            selectionWave.Coords = center;
            selectionWave.CenterSourceRectOrigin();
            selectionWave.Scale = Vector2.Zero;
            selectionWave.Color = Color.TransparentWhite;

            //**MUST HAVE FONTS**
            instructions1 = new InitialScreenFontEffect(new Vector2(110, 75), "Enter your initials.");
            instructions2 = new InitialScreenFontEffect(new Vector2(110, 105), "Press the Start button to continue.");


            SetUpCurves();

            IsLayerIndependent = true;
            DrawOrder = 1000;

            showTimer = new Timer(125, ShowFirst);
            showTimer.Pause();

            hideTimer = new Timer(125, HideFirst);
            hideTimer.Pause();
        }


        /// <summary>
        /// Creates every player paused, and Show and Hide reset and play them. The bars scale and
        /// fade over 250 ms. The contrast pulse goes 1.0 to 1.65 at 1000 ms and back to 1.0 at 2000
        /// ms. The wave scales from 0 to 15 over 2000 ms, fades in by 750, holds until 1550 and is
        /// transparent at 1750, so it is already invisible when its script completes and triggers
        /// the exit.
        /// </summary>
        private void SetUpCurves()
        {
            MotionScript ms = new MotionScript();
            ms.AddKey(0.0f, Vector2.One, 1.0f, Vector2.One);
            ms.AddKey(1000, Vector2.One, 1.65f, Vector2.One);
            ms.AddKey(2000, Vector2.One, 1.0f, Vector2.One);

            adjustCurve = new MotionScriptPlayer(ms);
            adjustCurve.Pause();
            // HideScreen removes the component, so this 2000 ms pulse, started by Hide, sets how
            // long the outro lasts.
            adjustCurve.ScriptCompletedEvent += new ScriptCompleted(HideScreen);

            ms = new MotionScript();
            ms.AddKey(0.0f, Vector2.One, 0.0f, Vector2.One);
            ms.AddKey(2000, Vector2.One, 0.0f, new Vector2(15.00f));

            selectionWaveScript = new MotionScriptPlayer(ms);
            selectionWaveScript.Pause();
            selectionWaveScript.ScriptCompletedEvent += new ScriptCompleted(gameScreen.ExitToHighscoreMenu);

            //curves for the lines
            ms = new MotionScript();
            ms.AddKey(0, Vector2.One, 0, Vector2.Zero);
            ms.AddKey(250, Vector2.One, 0, Vector2.One);
            lineScriptIn = new MotionScriptPlayer(ms);
            lineScriptIn.Pause();

            ms = new MotionScript();
            ms.AddKey(0, Vector2.One, 0, Vector2.One);
            ms.AddKey(250, Vector2.One, 0, Vector2.Zero);
            lineScriptOut = new MotionScriptPlayer(ms);
            lineScriptOut.Pause();

            ColorCurve cur = new ColorCurve();
            cur.AddColorKey(Color.TransparentWhite, 0);
            cur.AddColorKey(Color.White, 750);
            cur.AddColorKey(Color.White, 1550);
            cur.AddColorKey(Color.TransparentWhite, 1750);

            selectionWaveFade = new ColorCurvePlayer(cur);
            selectionWaveFade.Pause();


            cur = new ColorCurve();
            cur.AddColorKey(Color.TransparentWhite, 0.0f);
            cur.AddColorKey(Color.White, 250);
            lineFadeIn = new ColorCurvePlayer(cur);
            lineFadeIn.Pause();

            cur = new ColorCurve();
            cur.AddColorKey(Color.White, 0.0f);
            cur.AddColorKey(Color.TransparentWhite, 250);
            lineFadeOut = new ColorCurvePlayer(cur);
            lineFadeOut.Pause();


        }

        /// <summary>
        /// Each step shows one button, resets the timer and points it at the next step. With the
        /// 125 ms period, the buttons appear at 125, 250 and 375 ms after Show.
        /// </summary>
        void ShowFirst()
        {
            char1.Show();

            showTimer.Reset();
            showTimer.RingingEvent = ShowSecond;

        }
        void ShowSecond()
        {
            char2.Show();

            showTimer.Reset();
            showTimer.RingingEvent = ShowLast;

        }
        /// <summary>
        /// Pauses the timer and rewires it to ShowFirst, so the next Show starts again from the
        /// first button.
        /// </summary>
        void ShowLast()
        {
            char3.Show();

            showTimer.Reset();
            showTimer.RingingEvent = ShowFirst;
            showTimer.Pause();

            IsInputEnabled = true;
        }

        void char3_CharSelectedEvent()
        {
            this.selector.MoveTo(char3.Coords);

        }

        void char2_CharSelectedEvent()
        {
            this.selector.MoveTo(char2.Coords);

        }

        void char1_CharSelectedEvent()
        {
            this.selector.MoveTo(char1.Coords);

        }

        /// <summary>
        /// One character per button, left to right: "A", "B" and "C" give "ABC".
        /// </summary>
        public String GetInitials()
        {
            return char1.GetChar + char2.GetChar + char3.GetChar;
        }

        /// <summary>
        /// Undoes what the last Hide left behind: the selection returns to the first button, the
        /// wave becomes invisible again, and currentTime goes back to 0 so the second instruction
        /// waits another 1000 ms. AddToLevel brings the component back after HideScreen removed it.
        /// </summary>
        public void Show()
        {
            //reset the menu
            menu.SelectAt(Point.Zero);

            selectionWave.Scale = Vector2.Zero;
            selectionWave.Color = Color.TransparentWhite;

            showTimer.Reset();
            showTimer.Resume();


            lineFadeIn.Reset();
            lineFadeIn.Play();

            lineScriptIn.Reset();
            lineScriptIn.Play();

            instructions1.Show();
            instructions2.Show();
            currentTime = 0;

            selector.Show();

            AddToLevel();
        }

        /// <summary>
        /// All outro players start together, and the two 2000 ms scripts decide when the screen
        /// leaves and when the game moves to the highscore menu.
        /// </summary>
        public void Hide()
        {
            IsInputEnabled = false;

            adjustCurve.Reset();
            adjustCurve.Play();

            hideTimer.Reset();
            hideTimer.Resume();

            selector.Hide();

            selectionWaveFade.Reset();
            selectionWaveFade.Play();

            selectionWaveScript.Reset();
            selectionWaveScript.Play();

            lineFadeOut.Reset();
            lineFadeOut.Play();

            lineScriptOut.Reset();
            lineScriptOut.Play();

            
            instructions1.Hide();
            instructions2.Hide();
        }

        void HideFirst()
        {
            char1.Hide();

            hideTimer.Reset();
            hideTimer.RingingEvent = HideSecond;
        }
        void HideSecond()
        {
            char2.Hide();       

            hideTimer.Reset();
            hideTimer.RingingEvent = HideLast;
        }
        /// <summary>
        /// Restores HideFirst and pauses, so the next Hide begins with the first button.
        /// </summary>
        void HideLast()
        {
            char3.Hide();

            hideTimer.Reset();
            hideTimer.Pause();


            hideTimer.RingingEvent = HideFirst;
        }

        void HideScreen()//called after hide is done
        {
            RemoveFromWorld();
        }

        /// <summary>
        /// Reads only player one's controller. A moves the selection right unless its Y component
        /// is 2; at 2 it submits like Start.
        /// </summary>
        private void UpdateInput(GameTime gameTime)
        {
            if (IsInputEnabled)
            {

                if (input.ButtonClicked(Buttons.Start, PlayerIndex.One))
                {
                    Exit();
                }

                if (input.ButtonClicked(Buttons.A, PlayerIndex.One))
                {
                    if (menu.MenuList.CurrentSelection.Y != 2)
                        this.menu.MenuList.MoveSelectionRight();

                    else Exit();

                }
            }
        }

        /// <summary>
        /// The highscore is written and saved before the outro begins.
        /// </summary>
        private void Exit()
        {
            //write to highscorelist
            HighscorePlayer player = new HighscorePlayer();
            player.score = gameScreen.GetTotalHarmony;
            player.name = GetInitials();
            highscoreBoard.AddHighScore(player);
            highscoreBoard.SaveHighscores();

            sound.PlaySound("ConfirmInitial");

            Hide();
        }

        private void UpdateInstructions(GameTime gameTime)
        {
            currentTime += gameTime.ElapsedGameTime.Milliseconds;
            instructions1.Update(gameTime);

            if (currentTime > 1000)
            {
                instructions2.Update(gameTime);
            }
        }

        /// <summary>
        /// Values are applied only while a player is unpaused, so the zero scale and transparent
        /// color reset in Show stay in place until Hide starts the wave.
        /// </summary>
        private void UpdateCharCurve(GameTime gameTime)
        {
            selectionWaveFade.Update(gameTime);
            selectionWaveScript.Update(gameTime);

            if (!selectionWaveFade.IsPaused)
            {
                selectionWave.Color = selectionWaveFade.GetColor();
            }

            if (!selectionWaveScript.IsPaused)
            {
                selectionWave.Scale = selectionWaveScript.GetScale();
            }

            selectionWave.Update(gameTime);
        }

        /// <summary>
        /// Both bars always share one color and scale. The out players are checked after the in
        /// players, so if both are unpaused, the out values are the ones left on the sprites.
        /// </summary>
        private void UpdateLines(GameTime gameTime)
        {
            lineFadeIn.Update(gameTime);
            lineFadeOut.Update(gameTime);

            lineScriptIn.Update(gameTime);
            lineScriptOut.Update(gameTime);

            if (!lineFadeIn.IsPaused)
            {
                topLine.Color = lineFadeIn.GetColor();
                bottomLine.Color = topLine.Color;
            }
            if (!lineFadeOut.IsPaused)
            {
                topLine.Color = lineFadeOut.GetColor();
                bottomLine.Color = topLine.Color;
            }
            if (!lineScriptIn.IsPaused)
            {
                topLine.Scale = lineScriptIn.GetScale();
                bottomLine.Scale = topLine.Scale;
            }
            if (!lineScriptOut.IsPaused)
            {
                topLine.Scale = lineScriptOut.GetScale();
                bottomLine.Scale = topLine.Scale;
            }


        }

        public override void Update(GameTime gameTime)
        {
            adjustCurve.Update(gameTime);

            UpdateInput(gameTime);
            UpdateInstructions(gameTime);
            UpdateCharCurve(gameTime);
            UpdateLines(gameTime);

            //apply fade
            if (!adjustCurve.IsPaused)
            {
                this.colorAdjust.ContrastIntensity = adjustCurve.GetRotation();


            }
            menu.Update(gameTime);
            base.Update(gameTime);
        }

        /// <summary>
        /// The wave is drawn first in its own additive batch, so the bars and instructions drawn
        /// after it appear on top of it.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Set3D();

            //Draw sparkles behind the chars
            spriteBatch.Begin(SpriteBlendMode.Additive);
            selectionWave.Draw(gameTime);
            spriteBatch.End();

            Unset3D();


            //Draw the lines over the chars
            topLine.Draw(gameTime);
            bottomLine.Draw(gameTime);

            //draw the text
            instructions1.Draw(gameTime);
            if (currentTime > 1000)
            {
                instructions2.Draw(gameTime);
            }

            base.Draw(gameTime);
        }
    }
}
