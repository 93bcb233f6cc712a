/*
 * Tutorial step where the player practises moving the cursor. Show unbinds cursor movement,
 * lightens the background and sets IsLockRequested so the owning screen cannot advance. Update
 * counts slot changes, and on the fifth it rebinds the cursor, darkens the background, hides
 * itself and advances the tutorial.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    public class MovementComponent : Tut_Component
    {
        private const int MAX_MOVE_COUNT = 5;

        private SoundManager sound;

        private GameScreen gameScreen;
        private int movementCount;

        private Point previousCursorSlot;

        private bool hasPlayerReachedGoal;

        public MovementComponent(TutorialManager2 tutManager)
            :base(tutManager)
        {
            sound = SoundManager.GetSoundManager();
            previousCursorSlot = Point.Zero;
            hasPlayerReachedGoal = false;
        }

        public override void Show()
        {
            //Show the screen
            tutorialManager.DisableBackButton();
            IsLockRequested = true;
            gameScreen = (GameScreen)PBComponent.Game.Services.GetService(typeof(GameScreen));
            // Start from the cursor's current slot so its starting position is not counted as a
            // move on the first Update.
            previousCursorSlot = gameScreen.GetCursor.Slot;

            tutorialManager.UndarkenBackground();
            gameScreen.GetCursor.Unbind(Cursor.CursorBind.BindMovement);
            base.Show();
        }

        public override void Hide()
        {
            tutorialManager.EnableBackButton();
            IsLockRequested = false;
            base.Hide();
            HideCompleted();
        }
        
        public override void Update(GameTime gameTime)
        {
            // Slots are compared once per frame, so several slot changes between two frames count
            // as one move.
            if (gameScreen.GetCursor.Slot != previousCursorSlot)
            {
                movementCount++;
                previousCursorSlot = gameScreen.GetCursor.Slot;

                if (movementCount == MAX_MOVE_COUNT && !hasPlayerReachedGoal)
                {
                    tutorialManager.DarkenBackground();
                    gameScreen.GetCursor.Bind(Cursor.CursorBind.BindAll);
                    // Hide runs before AdvanceNext, so IsLockRequested is already false when the
                    // tutorial moves on; hasPlayerReachedGoal keeps this block from running a
                    // second time.
                    Hide();
                    tutorialManager.AdvanceNext();
                    hasPlayerReachedGoal = true;
                }

            }
            
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
