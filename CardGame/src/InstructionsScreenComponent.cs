/*
 * Runs a tutorial step that opens the instruction viewer, locked to the "Commandments" chapter,
 * one second after Show. Show hides and disables the component, requests a tutorial lock, starts
 * the delay timer and disables the back button. FullShow runs when the timer fires and opens the
 * viewer with its controls hidden. Update keeps the lock requested until the player has stayed on
 * the chapter's last page for more than 1000 ms. Hide closes the viewer and delays the next step.
 * FullHide, which the viewer runs when it closes, reports that hiding is complete and re-enables
 * the back button.
 */
using Microsoft.Xna.Framework;
using PixelBurst_Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CardGame
{
    class InstructionsScreenComponent : Tut_Component
    {
        InstructionViewer instructionScreen;
        Timer showTimer;
        /// <summary>
        /// Milliseconds spent on the last page; reset whenever another page is shown.
        /// </summary>
        float currentTime;

        public InstructionsScreenComponent(TutorialManager2 tutManager)
            : base(tutManager)
        {
            instructionScreen = new InstructionViewer("InstructionsDta//TutorialScreen_InstructionsChapter");
            // A 1000 ms delay before FullShow; the timer is removed from the world so it does not
            // run until Show adds it.
            showTimer = new Timer(1000, FullShow, 1);
            showTimer.RemoveFromWorld();
        }

        public override void Show()
        {
            Visible = false;
            Enabled = false;
            IsLockRequested = true;
            // The timer is rewound before it resumes, so every Show waits the full second.
            showTimer.Reset();
            showTimer.Resume();
            showTimer.AddToLevel(0, 0);
            tutorialManager.DisableBackButton();

        }

        void FullShow()
        {
            showTimer.Reset();
            showTimer.RemoveFromWorld();
            // FullHide is passed as the callback the viewer runs when it finishes hiding.
            instructionScreen.Show(FullHide);
            instructionScreen.LockToChapter("Commandments");
            instructionScreen.CtrlDrawStatus = InstructionViewer.ControlDrawStatus.DrawNone;
            // Only the back button is locked while the chapter is read; Hide switches this to
            // LockAll.
            instructionScreen.InputLockStatus = InstructionViewer.InputEnum.LockBackButton;
            Visible = true;
            Enabled = true;
        }
        void FullHide()
        {
            HideCompleted();
            tutorialManager.EnableBackButton();
        }

        public override void Hide()
        {
            instructionScreen.Hide();
            instructionScreen.InputLockStatus = InstructionViewer.InputEnum.LockAll;
            // The next tutorial step waits 1750 ms, giving the viewer time to close.
            tutorialManager.DelayNext(1750);
            tutorialManager.EnableBackButton();
            base.Hide();
        }


        public override void Update(GameTime gameTime)
        {
            if (!Enabled)
                return;
            instructionScreen.Update(gameTime);
            // Example: once the last page is showing, frames of 16 ms push currentTime past 1000
            // after about 63 frames, and then the lock is released; turning back to an earlier
            // page resets the count and requests the lock again.
            if (instructionScreen.Chapter.CurrentPage == instructionScreen.Chapter.PageCount - 1)
            {
                currentTime += gameTime.ms();
                if (currentTime > 1000)
                    IsLockRequested = false;
            }
            else
            {
                currentTime = 0;
                IsLockRequested = true;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
                return;

            instructionScreen.Draw(gameTime);
        } 

    }

}
