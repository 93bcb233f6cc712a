/*
 * Tutorial step where the player practises making chains. Show frees the cursor, and two seconds
 * later Start begins opening the instructions viewer, locked to the Commandments chapter;
 * ReturnToGame takes the player back to play. Update counts rises in StatsManager's total chain
 * count. At MAX_CHAIN_COUNT it rebinds the cursor and starts a one-shot 1075 ms timer, whose
 * HideCompleted darkens the background, advances the tutorial and restores the back button. Show
 * must run before Update reaches gameScreen, since Show is where it is fetched.
 */
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CardGame
{
    public class PracticeComponent : Tut_Component
    {
        // constants
        const int MAX_CHAIN_COUNT = 3;

        // core data
        InputManager input;
        SoundManager sound;
        GameScreen gameScreen;

        // instructions
        InstructionViewer instructionsScreen;
        bool isInstructionsDisplaying;
        bool canDisplayInstructions;
        int movementCount;
        Timer hideScreenTimer, enableInstructions;
        int previousChainCount;
        bool hasPlayerReachedGoal;

        public PracticeComponent(TutorialManager2 tutManager)
            : base(tutManager)
        {
            input = InputManager.GetInputManager();
            sound = SoundManager.GetSoundManager();

            instructionsScreen = new InstructionViewer("InstructionsDta//TutorialScreen_InstructionsChapter");
            instructionsScreen.DrawOrder = 16000;
            instructionsScreen.UpdateOrder = 16000;

            // Captured at construction, so on the first Update the total minus one already differs
            // from it, and one step is counted.
            previousChainCount = StatsManager.GetTotalChainsCount;
            hasPlayerReachedGoal = false;

            isInstructionsDisplaying = false;

            hideScreenTimer = new Timer(1075f, HideCompleted, numberOfReps: 1);
            // Stays paused until the goal is reached, when Update resets and resumes it.
            hideScreenTimer.Pause();

            enableInstructions = new Timer(2000f, () =>
            {
                canDisplayInstructions = true;
                enableInstructions.RemoveFromWorld();
            }, numberOfReps: 1);
            // Kept out of the world until Show adds it back. Its callback removes it again after
            // firing once, so instructions open no earlier than 2000 ms after the first Show.
            enableInstructions.RemoveFromWorld();
        }

        public override void Show()
        {
            IsLockRequested = true;
            gameScreen = (GameScreen)Game.Services.GetService(typeof(GameScreen));

            // Once the goal is met, showing again leaves the background and cursor as they are.
            if (!hasPlayerReachedGoal)
            {
                tutorialManager.UndarkenBackground();
                gameScreen.GetCursor.Unbind(Cursor.CursorBind.BindMovement | Cursor.CursorBind.BindSelection | Cursor.CursorBind.BindCancelAll | Cursor.CursorBind.BindCancelLast);
            }
            tutorialManager.DisableBackButton();

            enableInstructions.Reset();
            enableInstructions.Resume();
            enableInstructions.AddToLevel(0, 0);

            base.Show();
        }

        public override void Hide()
        {
            instructionsScreen.RemoveFromWorld();
            base.Hide();
        }

        public override void HideCompleted()
        {
            IsLockRequested = false;
            tutorialManager.DarkenBackground();
            tutorialManager.AdvanceNext();
            tutorialManager.EnableBackButton();
            instructionsScreen.RemoveFromWorld();

            base.HideCompleted();
        }

        private void ReturnToGame()
        {
            tutorialManager.UndarkenBackground();
            gameScreen.GetCursor.Unbind(Cursor.CursorBind.BindMovement | Cursor.CursorBind.BindSelection | Cursor.CursorBind.BindCancelAll | Cursor.CursorBind.BindCancelLast);
            isInstructionsDisplaying = false;
        }

        public override void Update(GameTime gameTime)
        {
            // Trace with MAX_CHAIN_COUNT 3 and a total of T: the first Update counts 1 and stores
            // T-1; when the total reaches T+1 it counts 2 and stores T; when it reaches T+2 it
            // counts 3 and practice ends. A jump of several chains in one frame counts once.
            if (!hasPlayerReachedGoal && StatsManager.GetTotalChainsCount - 1 != previousChainCount)
            {
                movementCount++;

                if (movementCount < MAX_CHAIN_COUNT)
                {
                    previousChainCount = StatsManager.GetTotalChainsCount - 1;
                }
                else
                {
                    gameScreen.GetCursor.Bind(Cursor.CursorBind.BindAll);
                    hasPlayerReachedGoal = true;
                    hideScreenTimer.Reset();
                    hideScreenTimer.Resume();
                    hideScreenTimer.AddToLevel(0, 0);
                }
            }

            // Ignored until the enable timer has fired, after the goal is reached, and while the
            // viewer is already open.
            if (canDisplayInstructions && !hasPlayerReachedGoal && !isInstructionsDisplaying && input.ButtonClicked(Buttons.Start, PlayerIndex.One))
            {
                tutorialManager.DarkenBackground();
                instructionsScreen.Show(ReturnToGame);
                instructionsScreen.LockToChapter("Commandments");
                instructionsScreen.CtrlDrawStatus = InstructionViewer.ControlDrawStatus.DrawBack;
                gameScreen.GetCursor.Bind(Cursor.CursorBind.BindAll);
                isInstructionsDisplaying = true;
                instructionsScreen.AddToWorld();
            }
        }
    }
}
