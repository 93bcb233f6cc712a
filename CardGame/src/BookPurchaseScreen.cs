/*
 * Shows a modal prompt asking the player to buy the game, drawn over a desaturated, blurred
 * backdrop. Show stores a callback, fades the text in and adds this component to the world; the
 * Yes and Nope buttons only appear and take menu input once that fade finishes. Update polls the
 * buttons each frame and watches the trial state. When trial mode ends, the prompt fades out and a
 * short timer hands control back to the story unlock. Hide fades the text out, and this component
 * leaves the world when that fade completes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame {
    public class BookPurchaseScreen : PBComponent {

        private Menu menu;
        private UnlockedScreenButton yesButton;
        private UnlockedScreenButton noButton;
        private Text text;

        private PBCurvePlayer fadeIn;
        private PBCurvePlayer fadeOut;

        private bool isMenuEnabled;

        /// <summary>
        /// Removed from the world right after it is built, so its 750 ms countdown only runs once
        /// Update adds it back after a purchase.
        /// </summary>
        private Timer tryUnlockCardAgain;

        private DesatDarkenAndBlur desatBlur;
        private Action hideMethod;
        /// <summary>
        /// Starts false, so if the game is already bought before the first Update, the purchase
        /// branch never fires.
        /// </summary>
        private bool wasTrialMode = false;

        public BookPurchaseScreen() {
            DrawOrder = 2700;
            UpdateOrder = DrawOrder;

            text = new Text("You must purchase Didgery to read this Parchment. Purchase?", 
                GameFonts.GetFont("PrimerPrint_Regular"),
                World.WorldProperties.GetPixelCoord(0.5f, 0.45f),
                Vector2.One,
                0f,
                Color.TransparentWhite);
            text.CenterOrigin();

            yesButton = new UnlockedScreenButton(World.WorldProperties.GetPixelCoord(0.5f, 0.55f), "Yes");
            noButton = new UnlockedScreenButton(World.WorldProperties.GetPixelCoord(0.5f, 0.68f), "Nope");
            menu = new Menu();
            menu.AddItem(yesButton);
            menu.AddItem(noButton);

            // Once the fade-out has had time to run, this hides the screen, detaches the timer and
            // lets the story manager retry the unlock.
            tryUnlockCardAgain = new Timer(750f, () => {
                Visible = false;
                Enabled = false;
                tryUnlockCardAgain.RemoveFromWorld();
                StoryLineManager.UnlockNext();
            }, 1);
            tryUnlockCardAgain.RemoveFromWorld();

            desatBlur = new DesatDarkenAndBlur(175);

            SetUpCurves();
        }

        private void SetUpCurves() {
            PBCurve curve = new PBCurve();
            curve.AddKey(0f, 0f);
            curve.AddKey(1500f, 1f);
            fadeIn = new PBCurvePlayer(curve);
            fadeIn.EvaluateAction = () => {
                text.Color = new Color(Color.White, fadeIn.Evaluate());
            };
            // Buttons stay hidden and the menu ignores input until the text is fully opaque at
            // 1500, which keeps an early press from landing mid-fade.
            fadeIn.ScriptCompletedEvent += () => {
                fadeIn.RemoveFromWorld();
                isMenuEnabled = true;
                yesButton.Show();
                noButton.Show();
            };

            curve = new PBCurve();
            curve.AddKey(0f, 1f);
            curve.AddKey(1500f, 0f);
            fadeOut = new PBCurvePlayer(curve);
            fadeOut.EvaluateAction = () => {
                text.Color = new Color(Color.White, fadeOut.Evaluate());
            };
            // This is the only place the screen leaves the world, so every close path goes through
            // Hide.
            fadeOut.ScriptCompletedEvent += () => {
                fadeOut.RemoveFromWorld();
                RemoveFromWorld();
            };

        }

        /// <summary>
        /// The callback runs only when the player picks Nope, not after a purchase.
        /// </summary>
        public void Show(Action hideMethod) {
            this.hideMethod = hideMethod;
            Visible = true;
            Enabled = true;

            // Resets state left by an earlier showing, so the screen can be shown again after it
            // closes.
            isMenuEnabled = false;
            text.Color = Color.TransparentWhite;
            fadeIn.Reset();
            fadeIn.Play();
            fadeIn.AddToLevel(0, 0);

            desatBlur.Show();

            AddToWorld();
            menu.SelectAt(new Point(0, 0));
        }

        public void Hide() {
            isMenuEnabled = false;

            fadeOut.Reset();
            fadeOut.Play();
            fadeOut.AddToLevel(0, 0);

            yesButton.Hide();
            noButton.Hide();


            desatBlur.Hide();
        }

        private void PollInputs() {
            if (yesButton.WasClicked()) {
                // The screen does not close here; it closes in Update once trial mode reports
                // false.
                PurchaseManager.PurchaseGame();
            }

            if (noButton.WasClicked()) {
                Hide();
                hideMethod();
            }

        }

        public override void Update(GameTime gameTime) {
            if (isMenuEnabled) {
                menu.Update(gameTime);
            }

            yesButton.Update(gameTime);
            noButton.Update(gameTime);
            text.Update(gameTime);

            PollInputs();

            // Fires only on the frame trial mode turns off, because wasTrialMode is updated just
            // after this check.
            if (!TrialManager.IsTrialMode() && wasTrialMode) {
                Hide();
                tryUnlockCardAgain.Reset();
                tryUnlockCardAgain.Resume();
                tryUnlockCardAgain.AddToLevel(0, 0);
            }
            wasTrialMode = TrialManager.IsTrialMode();

        }

        public override void Draw(GameTime gameTime) {
            // The timer callback clears Visible, so drawing stops even while the fade-out
            // component may still be in the world.
            if (!Visible)
                return;
            yesButton.Draw(gameTime);
            noButton.Draw(gameTime);
            text.Draw(gameTime);
        }
    }
}
