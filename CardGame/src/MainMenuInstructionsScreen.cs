/*
 * Main-menu screen that waits briefly, then shows the shared InstructionScreen service and
 * switches back to MainMenuScreen when that screen finishes. Show starts the delay timer and adds
 * this component. When the timer fires, the component becomes visible and enabled and hands
 * InstructionScreen a completion callback. Update and Draw forward to the instruction screen only
 * while enabled or visible.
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
    public class MainMenuInstructionsScreen : PBComponent, IMainMenu
    {
        private InstructionScreen instructionsScreen;

        private Timer displayTimer;

        public MainMenuInstructionsScreen()
        {
            Visible = false;
            Enabled = false;
            DrawOrder = 50000;
            UpdateOrder = 50000;
            IsLayerIndependent = true;

            // Requires an InstructionScreen registered in Game.Services before this screen is
            // constructed; the cast fails otherwise.
            instructionsScreen = (InstructionScreen)Game.Services.GetService(typeof(InstructionScreen));

            displayTimer = new Timer(500f, delegate()
            {
                Visible = true;
                Enabled = true;

                instructionsScreen.Show(delegate()
                {
                    MenuManager.SwitchScreen(typeof(MainMenuScreen));
                    this.RemoveFromWorld();
                });                

                // The timer removes itself after firing, so the instructions open once per Show.
                displayTimer.RemoveFromWorld();
            }, 1);
            displayTimer.RemoveFromWorld();
            

        }

        public void Show()
        {
            displayTimer.Reset();
            displayTimer.Resume();
            displayTimer.AddToLevel();
            AddToLevel();
        }

        public void Hide()
        {
            // Removing the pending timer keeps a delay already started from opening the
            // instructions after Hide.
            displayTimer.RemoveFromWorld();
            Visible = false;
            Enabled = false;
        }

        public override void Update(GameTime gameTime)
        {
            if (!Enabled) return;

            instructionsScreen.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible) return;

            instructionsScreen.Draw(gameTime);
        }
    }
}
