/*
 * A menu screen titled Volume that stacks a sound-effect volume button, a music volume button and
 * a button back to the options, and draws at order 1000 over lower-order components.
 */
using Microsoft.Xna.Framework;
using PixelBurst_Core;

namespace CardGame
{
    /// <summary>
    /// screen designed for setting the SFX and Music volumes
    /// </summary>
    public class VolumeScreen : MenuScreen
    {
        // buttons
        SoundEffectVolumeButton soundEffectVolumeButton;
        MusicVolumeButton musicVolumeButton;
        ReturnToOptionsButton returnToOptions;

		/***************************************************
		 * Constructor
		 **************************************************/
		public VolumeScreen() : base("Volume")
        {
            /********************** VOLUME BUTTONS *************************/
            Vector2 offset = new Vector2();

            soundEffectVolumeButton = new SoundEffectVolumeButton(GetButtonPos());
            AddButton(soundEffectVolumeButton);
            // The offset grows by 25 after each button, so the three buttons sit at GetButtonPos()
            // and at 25 and 50 below it on Y.
            offset.Y += 25;

            musicVolumeButton = new MusicVolumeButton(GetButtonPos() + offset);
            AddButton(musicVolumeButton);
            offset.Y += 25;

            returnToOptions = new ReturnToOptionsButton(GetButtonPos() + offset);
            AddButton(returnToOptions);
            /**************************************************************/

            // ensure that the volume screen appears above everything
            DrawOrder = 1000;
        }

        #region Public Methods
        /// <summary>
        /// Update and Draw add nothing and only pass through to MenuScreen.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
        #endregion
    }
}
