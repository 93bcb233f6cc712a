/*
 * The options menu. The constructor places each button at the next position from GetButtonPos, in
 * order, and ends with the return button. The storage-device button takes a position but is not
 * added. On Xbox builds, Update calls Xbox360HandleButtons each frame. That method inserts the
 * storage button ahead of a new return button while storage is not initialized, and removes it
 * once storage is initialized. The two flags make each switch happen once per change in storage
 * state.
 */
using Microsoft.Xna.Framework;
using PixelBurst_Core;

namespace CardGame
{
    public class OptionsScreen : MenuScreen
    {
        VolumeButton volumeButton;
        GraphicsButton graphicsButton;
        ChangeStoreDeviceButton storageButton;
        ReadStoriesButton storiesButton;
        ViewHighscoresButton viewHighscoresButton;
        OverallStatsButton overallStatsButton;
        CreditsButton creditsButton;
        ReturnButton returnButton;

        bool addButtonSet;
        bool removedButtonSet;
        
        public OptionsScreen()
            : base("Options")
        {
            volumeButton = new VolumeButton(GetButtonPos());
            AddButton(volumeButton);

            storiesButton = new ReadStoriesButton(GetButtonPos());
            AddButton(storiesButton);

            viewHighscoresButton = new ViewHighscoresButton(GetButtonPos());
            AddButton(viewHighscoresButton);

            overallStatsButton = new OverallStatsButton(GetButtonPos());
            AddButton(overallStatsButton);

            creditsButton = new CreditsButton(GetButtonPos());
            AddButton(creditsButton);

            graphicsButton = new GraphicsButton(GetButtonPos());
            AddButton(graphicsButton);

            // It takes the slot before the return button, but only Xbox360HandleButtons ever adds
            // it to the menu.
            storageButton = new ChangeStoreDeviceButton(GetButtonPos());
            
            returnButton = new ReturnButton(GetButtonPos());
            AddButton(returnButton);

            DrawOrder = 1000;
        }

        public override void Hide()
        {
            // Hiding the options screen also hides every status message.
            StatusMessageManager.HideAll();
            base.Hide();
        }

        public override void Update(GameTime gameTime)
        {
            Xbox360HandleButtons();
            base.Update(gameTime);
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are left out of builds
        /// without the XBOX symbol.
        /// </summary>
        [System.Diagnostics.Conditional("XBOX")]
        void Xbox360HandleButtons()
        {
            if (StorageManager.IsStorageInited())
            {
                if (!removedButtonSet)
                {
                    // The return button is removed and rebuilt so it gets a new position from
                    // GetButtonPos after the storage button is gone.
                    RemoveButton(storageButton);
                    RemoveButton(returnButton);

                    returnButton = new ReturnButton(GetButtonPos());
                    AddButton(returnButton);

                    addButtonSet = false;
                    removedButtonSet = true;
                }
            }
            else if (!addButtonSet)
            {
                // The return button is removed first so the storage button can be added before a
                // new return button.
                RemoveButton(returnButton);
                AddButton(storageButton);

                returnButton = new ReturnButton(GetButtonPos());
                AddButton(returnButton);

                // After the rebuild, the selection moves to cell (0, 0).
                menu.SelectAt(Point.Zero);
                addButtonSet = true;
                removedButtonSet = false;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
