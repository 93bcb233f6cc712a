using Microsoft.Xna.Framework;
using PixelBurst_Core;

namespace CardGame
{
    /// <summary>
    /// Pause menu entry that shows the shared instructions screen over the faded pause panel, and
    /// fades the panel back in and leaves the world when the instructions close.
    /// </summary>
    public class PauseScreenInstructions : PBComponent
    {
        private InstructionScreen instructionsScreen;

        private PauseScreen pauseScreen;

        public PauseScreenInstructions(PauseScreen pauseScreen)
        {
            this.pauseScreen = pauseScreen;

            Visible = false;
            Enabled = false;
            // Above the pause panel (35000), and independent of the game layers like it.
            DrawOrder = 50000;
            UpdateOrder = 50000;
            IsLayerIndependent = true;

            instructionsScreen = (InstructionScreen)Game.Services.GetService(typeof(InstructionScreen));
        }

        /// <summary>
        /// The pause menu stops taking input until the panel has faded back in, which sets
        /// allowMenu again; otherwise B and Back would also resume the game while reading.
        /// </summary>
        public void Show()
        {
            Visible = true;
            Enabled = true;

            pauseScreen.allowMenu = false;
            pauseScreen.FadeOutForInstructions();

            instructionsScreen.Show(delegate()
            {
                pauseScreen.FadeInAfterInstructions();
                Visible = false;
                Enabled = false;
                this.RemoveFromWorld();
            });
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
