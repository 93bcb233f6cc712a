/*
 * Menu screen that lists the top ten highscores, revealing one row every 175 ms after it is
 * displayed. A timer calls ShowNewHighscore, which walks scoreToShow from 0 to 9 and fills each
 * row from the HighscoreBoard service, with "???" for empty slots. Each frame, PreDraw renders the
 * background and all rows into an off-screen target. Draw then draws that texture centered on the
 * screen's coordinates, tinted by the menu color. Pressing Start, A or B on controller one
 * switches to the options screen.
 */
using System;
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CardGame
{
    public class HighscoreScreen : DidgeryScreen
    {
        Sprite background;
        InputManager input;
        HighscorePlayerSprite[] highscores;
        HighscoreBoard highscoreBoard;
        Timer showNewHighscore;
        /// <summary>
        /// Index of the next row to reveal. DisplayScreen resets it to 0, and a value of 10 means
        /// every row is shown.
        /// </summary>
        int scoreToShow;
        Texture2D targetTexture;

        public HighscoreScreen() : base(0)
        {
            Visible = false;
            Enabled = false;

            Game game = Game;
            DrawOrder = 300;

            input = InputManager.GetInputManager();
            // The board must already be registered as a game service, since its list is read on
            // every reveal.
            highscoreBoard = (HighscoreBoard)game.Services.GetService(typeof(HighscoreBoard));

            Vector2 screenCenter = WorldProperties.DesiredResolution / 2;

            background = new Sprite();
            background.LoadTexture(@"Menu/Stats Screen/StatsScreen3");
            background.Origin = new Vector2(background.Texture.Width / 2, background.Texture.Height / 2);
            background.Coords = screenCenter;

            // Ten rows spaced 50 pixels apart starting at y 130, so the last row sits at 580.
            highscores = new HighscorePlayerSprite[10];

            float yCoord = 130;

            for(int i = 0; i < highscores.Length; i++)
            {
                highscores[i] = new HighscorePlayerSprite(yCoord);
                yCoord += 50f;
            }

            // Runs once the base screen finishes hiding: it hides every row and removes the screen
            // from the world.
            HiddenMethod = HideScreen;

            // Once resumed, the timer calls ShowNewHighscore every 175 ms; it stays paused until
            // DisplayScreen.
            showNewHighscore = new Timer(175, ShowNewHighscore);
            showNewHighscore.Pause();

            PreResolver.AddMethod(PreDraw);
        }

        void HideScreen()
        {
            Visible = false;
            Enabled = false;

            foreach (var score in highscores)
            {
                score.Hide();
            }

            RemoveFromWorld();
        }

        void ShowNewHighscore()
        {
            if (scoreToShow < 10)
            {
                // Ranks past the board's count show "???"; with three stored scores, rows 4 to 10
                // do so.
                if (scoreToShow < highscoreBoard.highScorePlayers.Count)
                {
                    highscores[scoreToShow].Show(highscoreBoard.highScorePlayers[scoreToShow], scoreToShow + 1);
                    scoreToShow++;
                }

                else
                {
                    highscores[scoreToShow].Show(null, scoreToShow + 1);
                    scoreToShow++;
                }
            }

            else
            {
                // After the tenth row the timer is reset and paused so it stops firing.
                showNewHighscore.Reset();
                showNewHighscore.Pause();
                return;
            }
        }

        internal override void DisplayScreen()
        {
            AddToLevel(0, 0);

            scoreToShow = 0;
            // Starting again at row 0 means every display replays the reveal from the top.
            showNewHighscore.Reset();
            showNewHighscore.Resume();

            base.DisplayScreen();
        }

        public override void Hide()
        {
            showNewHighscore.Reset();
            showNewHighscore.Pause();

            foreach(var score in highscores)
            {
                // Particles are frozen rather than hidden, so bursts stop moving while the screen
                // fades out.
                score.FreezeParticles();
            }

            base.Hide();
        }

        public override void Update(GameTime gameTime)
        {
            if (IsMenuEnabled)
            {
                if (input.ButtonClicked(Buttons.Start, PlayerIndex.One) || input.ButtonClicked(Buttons.B, PlayerIndex.One) || input.ButtonClicked(Buttons.A, PlayerIndex.One))
                {
                    MenuManager.SwitchScreen(typeof(OptionsScreen));
                }
            }

            // Rows update even while menu input is off, so their fades keep running during
            // transitions.
            foreach(var score in highscores)
            {
                score.Update(gameTime);
            }

            base.Update(gameTime);
        }

        void PreDraw(GameTime gameTime)
        {
            if (!Visible)
                return;

            Set3D();

            // Everything below is drawn into backgroundTarget, cleared to transparent, so Draw can
            // fade and place the whole screen as one texture.
            Game.GraphicsDevice.SetRenderTarget(0, backgroundTarget);
            Game.GraphicsDevice.Clear(ClearOptions.Target, Color.TransparentWhite, 0, 0);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            background.Draw(gameTime);

            foreach (var score in highscores)
            {
                score.Draw(gameTime);
            }

            spriteBatch.End();

            // Particles are drawn after the batch ends, because each row's particle system does
            // its own drawing.
            foreach (var score in highscores)
            {
                score.DrawParticles(gameTime);
            }

            Game.GraphicsDevice.SetRenderTarget(0, null);

            targetTexture = backgroundTarget.GetTexture();

            Unset3D();
        }

        public override void Draw(GameTime gameTime)
        {
            // Draws the texture captured by the last PreDraw, with its origin at half its size so
            // it centers on Coords.
            spriteBatch.Draw(targetTexture, Coords, null, GetMenuColor, 0, new Vector2(targetTexture.Width / 2, targetTexture.Height / 2), Vector2.One, SpriteEffects.None, 0);
        }
    }
}
