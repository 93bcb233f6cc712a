/*
 * Displays the player's saved statistics over a background and reveals them one at a time. Show
 * resets and resumes a timer that the screen ticks itself. Each tick runs ShowNextStat, which
 * opens the first still-hidden stat bar in a fixed order, 55 units below the previous one, and
 * pauses the timer once all nine are out. When the screen is hidden, its HiddenMethod removes it
 * from the world and hides every bar, so the next Show starts from the top again. While the menu
 * is enabled, Start, A or B on the first controller switches to the options screen, and each draw
 * lines the bars up on the screen's current X and menu color.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PixelBurst_Core;

namespace CardGame
{
	public class StatViewerScreen : DidgeryScreen
	{
        /// <summary>
        /// Passed to every StatusBar.Show call as its last argument.
        /// </summary>
        private const float OFFSET_AMT = 65;

        private InputManager input;
        private SoundManager sound;

        private Sprite background;
        private Vector2 screenCenter;

        private StatusBar totalPlayTimeStat;
        private StatusBar bestPlayTimeStat;
        private StatusBar longestChainStat;
        private StatusBar largestPayoutStat;
        private StatusBar totalChainsCreatedStat;
        private StatusBar bankAccountStat;
        private StatusBar maxLevelStat;
        private StatusBar didgerySummonedStat;
        private StatusBar gameOverStat;
        /// <summary>
        /// Running Y position shared across ShowNextStat calls; it is reset at the first stat and
        /// advanced by 55 for each later one.
        /// </summary>
        private Vector2 statPos;

        /// <summary>
        /// Drives the one-by-one reveal through ShowNextStat.
        /// </summary>
        private Timer showNextStatTimer;

		public StatViewerScreen() : base(0)
		{
            Microsoft.Xna.Framework.Game game = PixelBurst_Core.PBComponent.Game;

            Visible = false;
            Enabled = false;

            input = InputManager.GetInputManager();
            sound = SoundManager.GetSoundManager();

            screenCenter = PixelBurst_Core.World.WorldProperties.DesiredResolution / 2f;
            statPos = screenCenter;

            background = new Sprite();
            background.Texture = game.Content.Load<Texture2D>("Menu/Stats Screen/StatsScreen3");
            background.Origin = new Vector2(background.Texture.Width / 2, background.Texture.Height / 2);
            background.Color = Color.White;
            background.Scale = Vector2.One;
            background.Coords = screenCenter;

            // The delegate reads the stat fields only when it runs, so it can be set before they
            // are created below; it just has to be called after the constructor finishes.
            this.HiddenMethod = new ScreenHidden(delegate()
            {
                this.RemoveFromWorld();
                this.totalPlayTimeStat.Hide();
                this.bestPlayTimeStat.Hide();
                this.totalChainsCreatedStat.Hide();
                this.longestChainStat.Hide();
                this.largestPayoutStat.Hide();
                this.bankAccountStat.Hide();
                this.maxLevelStat.Hide();
                this.didgerySummonedStat.Hide();
                this.gameOverStat.Hide();
            });

            totalPlayTimeStat = new StatusBar();
            bestPlayTimeStat = new StatusBar();
            totalChainsCreatedStat = new StatusBar();
            longestChainStat = new StatusBar();
            largestPayoutStat = new StatusBar();
            bankAccountStat = new StatusBar();
            maxLevelStat = new StatusBar();
            didgerySummonedStat = new StatusBar();
            gameOverStat = new StatusBar();

            // Starts paused so no stats appear until Show resets and resumes it.
            showNextStatTimer = new Timer(350, new Timer.Action(ShowNextStat));
            showNextStatTimer.Pause();
            showNextStatTimer.RemoveFromWorld();
		}

        public override void Show()
        {
            base.Show();
            this.showNextStatTimer.Reset();
            this.showNextStatTimer.Resume();
            // Layer independence and a draw order of 5000 are set again on every Show, before the
            // screen is added to the level.
            base.IsLayerIndependent = true;
            base.DrawOrder = 5000;
            base.UpdateOrder = base.DrawOrder;
            this.AddToLevel(0, 0);
        }

        private void ShowNextStat()
        {
            // Resetting on each tick makes the next stat wait a full timer period after this one.
            this.showNextStatTimer.Reset();

            // The chain of Visible checks picks the first bar not yet shown, so the order of these
            // branches, not the field order, sets the display order; when no bar is left, the
            // final else pauses the timer.
            if (!bankAccountStat.Visible)
            {
                statPos = screenCenter;
                // The background is centered on screenCenter, so subtracting Origin.Y - 105 puts
                // the first stat 105 below the background's top edge; e.g. with Origin.Y 300 the Y
                // becomes screenCenter.Y - 195.
                statPos.Y -= background.Origin.Y - 105;
                bankAccountStat.Show(statPos, "Greatest Harmony", ((int)StatsManager.GetTotalHarmony).ToString(CultureInfo.InvariantCulture), "", false, OFFSET_AMT);
            }
            else if (!maxLevelStat.Visible)
            {
                statPos.Y += 55;
                maxLevelStat.Show(statPos, "Max Level", StatsManager.GetHighestLevelBeaten.ToString(CultureInfo.InvariantCulture), "", false, OFFSET_AMT);
            }
            else if (!largestPayoutStat.Visible)
            {
                statPos.Y += 55;
                largestPayoutStat.Show(statPos, "Wealthiest Chain", ((int)StatsManager.GetHighestPayout).ToString(CultureInfo.InvariantCulture), "", false, OFFSET_AMT);
            }
            else if (!longestChainStat.Visible)
            {
                statPos.Y += 55;
                string cardString = " cards";

                // A chain of exactly 1 reads "1 card"; any other count, including 0, takes the
                // plural.
                if (StatsManager.GetLongestChain == 1)
                {
                    cardString = " card";
                }

                longestChainStat.Show(statPos, "Longest Chain", StatsManager.GetLongestChain.ToString() + cardString, "", false, OFFSET_AMT);
            }
            else if (!totalChainsCreatedStat.Visible)
            {
                statPos.Y += 55;
                totalChainsCreatedStat.Show(statPos, "Total Chains", StatsManager.GetTotalChainsCount.ToString(), "", false, OFFSET_AMT);
            }
            else if (!totalPlayTimeStat.Visible)
            {
                statPos.Y += 55;
                // Hours are counted from the DateTime's ticks, so whole days are folded into the
                // hour figure.
                string h = (StatsManager.GetTotalPlayTime.Ticks / TimeSpan.TicksPerHour).ToString();
                string min = StatsManager.GetTotalPlayTime.Minute.ToString();
                string s = StatsManager.GetTotalPlayTime.Second.ToString();
                // E.g. 26 total hours, minute 5 and second 9 give "26h 5m 9s " with a trailing
                // space.
                totalPlayTimeStat.Show(statPos, "Total Play Time", (h + "h " + min + "m " + s + "s "), "", false, OFFSET_AMT);
            }
            else if (!bestPlayTimeStat.Visible)
            {
                statPos.Y += 55;
                DateTime bestTime = StatsManager.GetBestLevelTime;
                string h = "";
                string min = "";
                string s = "";

                // DateTime.MaxValue marks that no best time exists, and each field is replaced by
                // question marks.
                if (bestTime.Equals(DateTime.MaxValue))
                {
                    h = "??";
                    min = "??";
                    s = "??";
                }
                else
                {
                    h = bestTime.Hour.ToString();
                    min = bestTime.Minute.ToString();
                    s = bestTime.Second.ToString();
                }

                h += "hr ";
                min += "m ";
                s += "s";

                // Hours are left out when the hour is 0, e.g. 0:03:07 gives "3m 7s" and 1:03:07
                // gives "1hr 3m 7s". The check reads bestTime itself, and DateTime.MaxValue has
                // hour 23, so the no-time case prints "??hr ??m ??s". No day part is shown.
                if (bestTime.Hour == 0)
                {
                    bestPlayTimeStat.Show(statPos, "Best Level Time", min + s, "", false, OFFSET_AMT);
                }
                else
                {
                    bestPlayTimeStat.Show(statPos, "Best Level Time", h + min + s, "", false, OFFSET_AMT);
                }
            }
            else if (!didgerySummonedStat.Visible)
            {
                statPos.Y += 55;
                didgerySummonedStat.Show(statPos, "Didgery Calls", StatsManager.GetDidgerySummonCount.ToString(), "", false, OFFSET_AMT);
            }
            else if (!gameOverStat.Visible)
            {
                statPos.Y += 55;
                gameOverStat.Show(statPos, "Game Losses", StatsManager.GetGameOverCount.ToString(), "", false, OFFSET_AMT);
            }
            else { showNextStatTimer.Pause(); }
        }

        private void UpdateInput(GameTime gameTime)
        {
            // Input only counts while the menu is enabled, and any of the three buttons leaves for
            // OptionsScreen.
            if (IsMenuEnabled)
            {
                #region XInput

                if (input.ButtonClicked(Buttons.Start, PlayerIndex.One) || input.ButtonClicked(Buttons.A, PlayerIndex.One) || input.ButtonClicked(Buttons.B, PlayerIndex.One))
                {
                    MenuManager.SwitchScreen(typeof(OptionsScreen));
                }
                #endregion
            }     
        }

        private void UpdateStats(GameTime gameTime)
        {
            totalChainsCreatedStat.Update(gameTime);
            longestChainStat.Update(gameTime);
            largestPayoutStat.Update(gameTime);
            bankAccountStat.Update(gameTime);
            totalPlayTimeStat.Update(gameTime);
            bestPlayTimeStat.Update(gameTime);
            maxLevelStat.Update(gameTime);
            didgerySummonedStat.Update(gameTime);
            gameOverStat.Update(gameTime);
        }

		public override void Update(GameTime gameTime)
		{
            // The timer is ticked here by hand because the constructor removed it from the world.
            showNextStatTimer.Update(gameTime);

            background.Update(gameTime);

            UpdateInput(gameTime);
            // Every bar is updated each frame, whether it has been shown or not.
            UpdateStats(gameTime);

			base.Update(gameTime);
		}

        private void DrawStats(GameTime gameTime)
        {
            // Each bar keeps the Y it was given when shown but takes the screen's current X and
            // menu color, so the whole column moves and fades with the screen.
            totalChainsCreatedStat.Coords = new Vector2(Coords.X, totalChainsCreatedStat.Coords.Y);
            totalChainsCreatedStat.Color = GetMenuColor;
            totalChainsCreatedStat.Draw(gameTime);

            longestChainStat.Coords = new Vector2(Coords.X, longestChainStat.Coords.Y);
            longestChainStat.Color = GetMenuColor;
            longestChainStat.Draw(gameTime);

            largestPayoutStat.Coords = new Vector2(Coords.X, largestPayoutStat.Coords.Y);
            largestPayoutStat.Color = GetMenuColor;
            largestPayoutStat.Draw(gameTime);

            bankAccountStat.Coords = new Vector2(Coords.X, bankAccountStat.Coords.Y);
            bankAccountStat.Color = GetMenuColor;
            bankAccountStat.Draw(gameTime);

            totalPlayTimeStat.Coords = new Vector2(Coords.X, totalPlayTimeStat.Coords.Y);
            totalPlayTimeStat.Color = GetMenuColor;
            totalPlayTimeStat.Draw(gameTime);

            bestPlayTimeStat.Coords = new Vector2(Coords.X, bestPlayTimeStat.Coords.Y);
            bestPlayTimeStat.Color = GetMenuColor;
            bestPlayTimeStat.Draw(gameTime);

            maxLevelStat.Coords = new Vector2(Coords.X, maxLevelStat.Coords.Y);
            maxLevelStat.Color = GetMenuColor;
            maxLevelStat.Draw(gameTime);

            didgerySummonedStat.Coords = new Vector2(Coords.X, didgerySummonedStat.Coords.Y);
            didgerySummonedStat.Color = GetMenuColor;
            didgerySummonedStat.Draw(gameTime);

            gameOverStat.Coords = new Vector2(Coords.X, gameOverStat.Coords.Y);
            gameOverStat.Color = GetMenuColor;
            gameOverStat.Draw(gameTime);
        }

        public override void Draw(GameTime gameTime)
		{
            // The background follows the same Coords and menu color as the bars and is drawn
            // before them.
            background.Color = this.GetMenuColor;
            background.Coords = this.Coords;
            background.Draw(gameTime);

            DrawStats(gameTime);

            base.Draw(gameTime);
		}
	}
}
