/*
 * Menu button that adjusts either music or sound-effect volume through a VolumeControl drawn
 * beside it. While it is selected, left input (thumbstick, D-pad or B) lowers the control by one
 * step and right input (thumbstick, D-pad or A) raises it, and holding past slideTime repeats the
 * step each time moveTimer rings. Each change is written to VolumeManager as both the current and
 * the maximum allowed volume, followed by a select sound. Every frame the control is re-synced
 * from VolumeManager.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;
using SpriteSheetRuntime;
using Microsoft.Xna.Framework.Input;

namespace CardGame
{
    public class VolumeIntensityButton : MainMenuButton
    {
        #region Types

        /// <summary>
        /// Chooses which VolumeManager setting the button reads and writes.
        /// </summary>
        public enum VolumeType
        {
            Sound,
            Music,
        }

        #endregion
        #region Fields

        SoundManager sound;
        VolumeControl volume;
        InputManager input;
        /// <summary>
        /// Repeat-rate timer for held input; it is out of the world and advanced by this button's
        /// Update.
        /// </summary>
        Timer moveTimer;

        /// <summary>
        /// A hold must last longer than this before repeats begin.
        /// </summary>
        float slideTime;
        VolumeType vType;

        #endregion

        #region Constructor(s)

        public VolumeIntensityButton(string buttonName, string symbol,
            Vector2 coords, VolumeType volumeType)
            : base(buttonName, symbol, coords, Color.Black)
        {
            sound = SoundManager.GetSoundManager();
            input = InputManager.GetInputManager();

            // The control is seeded with a tenth of the manager's volume, truncated, e.g. 75
            // becomes 7.
            switch (volumeType)
            {
                case VolumeType.Music:
                    volume = new VolumeControl
                        ((int)(VolumeManager.GetMusicVolume / 10),
                        coords + new Vector2(-25, 25)
                        );
                    break;
                case VolumeType.Sound:
                    volume = new VolumeControl
                          ((int)(VolumeManager.GetEffectsVolume / 10),
                          coords + new Vector2(-25, 25)
                          );
                    break;
            }
            // SetVolume plays its own select sound after each change instead of the default click.
            playDefaultClickedSound = false;
            vType = volumeType;
            slideTime = 250;
            moveTimer = new Timer(150);
            moveTimer.RemoveFromWorld();
        }

        #endregion

        #region Public Mutator Routine

        public override void Clicked()
        {
            base.Clicked();
        }

        #endregion

        #region Utility Routine(s)

        void SetVolume()
        {
            switch (vType)
            {
                case VolumeType.Music:
                    // The control's value becomes both the current volume and the maximum allowed.
                    VolumeManager.SetMusicVolume(volume.GetVolume);
                    VolumeManager.MaxAllowedMusicVolume = volume.GetVolume;
                    break;
                case VolumeType.Sound:
                    VolumeManager.SetSoundVolume(volume.GetVolume);
                    VolumeManager.MaxAllowedSoundVolume = volume.GetVolume;
                    break;
            }
            sound.PlaySound("ButtonSelect_ByCSM");
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime)
        {
            volume.Update(gameTime);
            moveTimer.Update(gameTime);
            // Input is read only while selected; both directions are checked in the same frame.
            if (IsSelected)
            {
                if (input.ButtonClicked(Buttons.LeftThumbstickLeft, PlayerIndex.One) ||
                    (input.ButtonHeldDuration(Buttons.LeftThumbstickLeft, PlayerIndex.One) > slideTime && moveTimer.IsRinging) ||
                    input.ButtonClicked(Buttons.DPadLeft, PlayerIndex.One) ||
                    (input.ButtonHeldDuration(Buttons.DPadLeft, PlayerIndex.One) > slideTime && moveTimer.IsRinging) ||
                    input.ButtonClicked(Buttons.B, PlayerIndex.One) ||
                    (input.ButtonHeldDuration(Buttons.B, PlayerIndex.One) > slideTime && moveTimer.IsRinging))
                {
                    // Any step resets the timer, so the next repeat waits a full interval.
                    moveTimer.Reset();
                    // At 0 the press is taken but nothing changes or plays.
                    if (volume.GetVolume != 00)
                    {
                        volume.DecrementVolume();
                        SetVolume();
                    }
                }
                if (input.ButtonClicked(Buttons.LeftThumbstickRight, PlayerIndex.One) ||
                    (input.ButtonHeldDuration(Buttons.LeftThumbstickRight, PlayerIndex.One) > slideTime && moveTimer.IsRinging) ||
                    input.ButtonClicked(Buttons.DPadRight, PlayerIndex.One) ||
                    (input.ButtonHeldDuration(Buttons.DPadRight, PlayerIndex.One) > slideTime && moveTimer.IsRinging) ||
                    input.ButtonClicked(Buttons.A, PlayerIndex.One) ||
                    (input.ButtonHeldDuration(Buttons.A, PlayerIndex.One) > slideTime && moveTimer.IsRinging))
                {
                    moveTimer.Reset();
                    // At 100 the press is taken but nothing changes or plays.
                    if (volume.GetVolume != 100)
                    {
                        volume.IncrementVolume();
                        SetVolume();
                    }
                }
            }
            // Re-syncs after any change, so the control shows the manager's stored volume divided
            // by 10 even when it was changed elsewhere.
            switch (vType)
            {
                case VolumeType.Music:
                    volume.SetVolume((int)VolumeManager.GetMusicVolume / 10);
                    break;
                case VolumeType.Sound:
                    volume.SetVolume((int)VolumeManager.GetEffectsVolume / 10);
                    break;
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // The control is drawn before the button itself.
            volume.Draw(gameTime);
            base.Draw(gameTime);
        }

        #endregion
    }
}
