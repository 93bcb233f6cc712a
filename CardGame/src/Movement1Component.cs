/*
 * Tutorial step that pins the cursor until the player selects a card chosen by the help manager.
 * Show disables the back button, requests a lock and fetches the GameScreen. If the goal is not
 * yet reached, it lightens the background, unbinds cursor movement and asks the help manager for
 * the card to pick. Each Update first adjusts the cursor bindings by whether the cursor is on that
 * card's slot. Pressing A on player one's pad while on the slot completes the step: bindings are
 * restored, help is hidden, the lock is released, the background darkens, the tutorial advances,
 * Hide runs and the hide timer starts.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using PixelBurst_Core;

namespace CardGame
{
    public class Movement1Component : Tut_Component
    {
        #region Fields

        private InputManager input;
        private SoundManager sound;

        private GameScreen gameScreen;

        private Timer hideScreenTimer;

        #endregion

        #region Condition Fields

        /// <summary>
        /// Once set, Show skips the card setup and Update skips the goal check, so revisiting this
        /// step does not lock the cursor again.
        /// </summary>
        private bool hasPlayerReachedGoal;
        /// <summary>
        /// Null until Show picks a card. While null, neither ControlSelectStatus nor the goal check
        /// touches gameScreen, so Update is harmless before Show.
        /// </summary>
        private Card cardToSelect;

        #endregion

        public Movement1Component(TutorialManager2 tutManager)
            : base(tutManager)
        {
            input = InputManager.GetInputManager();
            sound = SoundManager.GetSoundManager();

            hasPlayerReachedGoal = false;

            // HideCompleted is called when this timer elapses, and Hide also calls it directly.
            hideScreenTimer = new Timer(575, HideCompleted, 1);
            hideScreenTimer.Pause();
        }

        #region Show/Hide

        public override void Show()
        {
            tutorialManager.DisableBackButton();

            IsLockRequested = true;

            // Looked up on each Show, so GameScreen must be registered in the services by then;
            // Hide relies on this lookup having run.
            gameScreen = (GameScreen)Game.Services.GetService(typeof(GameScreen));
            gameScreen.GetCursor.Bind(Cursor.CursorBind.BindAll);

            base.Show();

            if (!hasPlayerReachedGoal)
            {
                tutorialManager.UndarkenBackground();

                gameScreen.GetCursor.Unbind(Cursor.CursorBind.BindMovement);

                // The help manager takes the card found from the cursor's current slot and returns
                // the card the player must select; a null result leaves the step waiting with no
                // goal check.
                Card c = gameScreen.GetMoveManager.FindSelectableCard(gameScreen.GetCursor.Slot);
                cardToSelect = gameScreen.GetHelpManager.TutorialHelp(c);
            }
        }

        public override void Hide()
        {
            tutorialManager.EnableBackButton();
            gameScreen.GetCursor.Bind(Cursor.CursorBind.BindAll);          

            base.Hide();

            HideCompleted();
        }

        #endregion

        private void ControlSelectStatus()
        {
            if (cardToSelect != null)
            {
                // On the target slot the selection binding is removed; elsewhere all bindings are
                // restored and only movement is removed. The bindings therefore switch back and
                // forth as the cursor's slot changes.
                if (gameScreen.GetCursor.Slot == cardToSelect.OccupiedSlot)
                {
                    gameScreen.GetCursor.Unbind(Cursor.CursorBind.BindSelection);
                }
                else
                {
                    gameScreen.GetCursor.Bind(Cursor.CursorBind.BindAll);
                    gameScreen.GetCursor.Unbind(Cursor.CursorBind.BindMovement);
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            ControlSelectStatus();


            if (!hasPlayerReachedGoal && cardToSelect != null)
            {
                // Both conditions must hold in the same frame; pressing A off the target slot does
                // nothing.
                if (gameScreen.GetCursor.Slot == cardToSelect.OccupiedSlot &&
                    input.ButtonClicked(Buttons.A, PlayerIndex.One))
                {
                    hasPlayerReachedGoal = true;
                    gameScreen.GetCursor.Bind(Cursor.CursorBind.BindAll);
                    gameScreen.GetHelpManager.HideTutorialHelp();
                    IsLockRequested = false;

                    tutorialManager.DarkenBackground();
                    // The tutorial advances before Hide runs and before the hide timer is
                    // restarted.
                    tutorialManager.AdvanceNext();

                    Hide();

                    hideScreenTimer.Reset();
                    hideScreenTimer.Resume();
                    hideScreenTimer.AddToLevel();
                }
            }

            base.Update(gameTime);
        }
    }
}
