/*
 * A tutorial step that waits for the player to press A twice on the card under the cursor when the
 * step is shown. Show locks the step, disables the back button and records that card. The second
 * qualifying press starts a 1575 ms timer whose end calls HideCompleted, which unlocks, rebinds
 * the cursor, darkens the background and advances the tutorial.
 */
using Microsoft.Xna.Framework;
using PixelBurst_Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CardGame
{
    public class Movement3Component : Tut_Component
    {
        private InputManager input;
        private SoundManager sound;

        private GameScreen gameScreen;

        private Timer hideScreenTimer;
        private bool hasPlayerReachedGoal;

        private Card cardToSelect;

        /// <summary>
        /// Counts A presses made while the cursor is on the target card's slot; presses anywhere
        /// else are ignored.
        /// </summary>
        private int pressCount;

        private bool disableSelections;




        public Movement3Component(TutorialManager2 tutManager)
            : base(tutManager)
        {
            input = InputManager.GetInputManager();
            sound = SoundManager.GetSoundManager();

            hasPlayerReachedGoal = false;
            pressCount = 0;

            hideScreenTimer = new Timer(1575, HideCompleted, 1);
            hideScreenTimer.Pause();

            
        }







        public override void Show()
        {
            tutorialManager.DisableBackButton();

            IsLockRequested = true;


            // Fetched here rather than in the constructor, so the GameScreen service must exist by
            // the time the step is shown.
            this.gameScreen = (GameScreen)Game.Services.GetService(typeof(GameScreen));
            gameScreen.GetCursor.Bind(Cursor.CursorBind.BindAll);
            
            base.Show();

            tutorialManager.UndarkenBackground();

            gameScreen.GetCursor.Unbind(Cursor.CursorBind.BindSelection);

            Point cursorPosition = gameScreen.GetCursor.Slot;

            // Null if no card is in the cursor's slot. Update then never counts presses, and the
            // step does not advance by itself.
            this.cardToSelect = this.gameScreen.GetGameBoard.GetCard(ref cursorPosition);




        }

        public override void HideCompleted()
        {
            IsLockRequested = false;

            // Set before the tutorial advances so Update stops counting presses for this step.
            hasPlayerReachedGoal = true;

            gameScreen.GetCursor.Bind(Cursor.CursorBind.BindAll);

            tutorialManager.DarkenBackground();

            tutorialManager.AdvanceNext();

            hideScreenTimer.Reset();

            this.hideScreenTimer.RemoveFromWorld();

            tutorialManager.EnableBackButton();


            base.HideCompleted();
        }





        /// <summary>
        /// On the target card's slot, the selection binding is dropped. Elsewhere, everything
        /// except movement is bound. Once disableSelections is set, it does nothing.
        /// </summary>
        private void ControlSelectStatus()
        {
            if ((cardToSelect != null) && (disableSelections == false))
            {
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
            if ((hasPlayerReachedGoal == false) && (cardToSelect != null))
            {
                //Check if the player has moved to the correct position
                if ((gameScreen.GetCursor.Slot == cardToSelect.OccupiedSlot) && (input.ButtonClicked(Buttons.A, PlayerIndex.One)))
                {
                    pressCount++;

                    // True on the second press and on every later qualifying press before
                    // HideCompleted, so each extra press restarts the 1575 ms countdown.
                    if (pressCount >= 2)
                    {
                        hideScreenTimer.Reset();
                        hideScreenTimer.Resume();
                        disableSelections = true;
                        this.hideScreenTimer.Reset();
                        this.hideScreenTimer.Resume();
                        this.hideScreenTimer.AddToLevel();
                    }
                }
            }

            base.Update(gameTime);
        }


    }




}
