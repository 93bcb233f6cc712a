/*
 * Holds music and sound volume as static values on a 0–100 scale and passes them to the audio
 * engine's Music and Sound categories as 0–1. Loading a saved config fades music to the stored
 * level over 3000 ms and sets sound at once. The fade moves forward only through Update, so an
 * instance of this component must be running.
 */
using Microsoft.Xna.Framework;
using PixelBurst_Core;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;


namespace CardGame
{
    public class VolumeManager : PBComponent
    {

        public const string VOLUME_FILE = "VolumeConfig.xml";

        private static PBCurve fadeCurve = null;

        private static float currentTime = 0;
        private static float curveTime = 0;

        private static float musicVolume;
        private static float soundVolume;

        public static float GetMusicVolume
        {
            get { return musicVolume; }
        }

        public static float GetEffectsVolume
        {
            get { return soundVolume; }
        }

        /// <summary>
        /// This value is the highest configured setting by the user. This can be modified ingame, but unless it's saved back to disk, it'll revert back to it's
        /// original on the next load.
        /// </summary>
        public static float MaxAllowedMusicVolume { get; set; }

        /// <summary>
        /// This value is the highest configured setting by the user. This can be modified ingame, but unless it's saved back to disk, it'll revert back to it's
        /// original on the next load.
        /// </summary>
        public static float MaxAllowedSoundVolume { get; set; }


        /// <summary>
        /// Resets the shared statics to 100, so creating another instance discards levels set
        /// earlier. It does not change the audio engine itself.
        /// </summary>
        public VolumeManager()
            : base()
        {
            musicVolume = 100;
            soundVolume = 100;

            MaxAllowedSoundVolume = 100;
            MaxAllowedMusicVolume = 100;
        }


        public static void SetMusicVolume(float level)
        {
            musicVolume = level;

            // Divides by 100 to get the category's 0–1 gain; 75 becomes 0.75.
            SoundManager.GetAudioEngine.GetCategory("Music").SetVolume(level / 100);
        }

        public static void SetSoundVolume(float level)
        {
            soundVolume = level;
            SoundManager.GetAudioEngine.GetCategory("Sound").SetVolume(level / 100);
        }

        /// <summary>
        /// Starts from the current music volume, so a call made mid-fade continues from wherever
        /// the earlier fade had reached. The duration is in milliseconds, as Update counts.
        /// </summary>
        public static void FadeMusicVolume(float fadeLevel, float duration)
        {
            curveTime = duration;
            currentTime = 0;
            fadeCurve = new PBCurve();
            fadeCurve.AddKey(new CurveKey(0.0f, VolumeManager.GetMusicVolume));
            fadeCurve.AddKey(new CurveKey(duration, fadeLevel));
        }

        public static void LoadVolumeConfigFromDisk()
        {

            VolumeConfig config = new VolumeConfig();

            object data = StorageManager.LoadFile(null, config, "Didgery_TheAncientTableOfSaves", VOLUME_FILE);

            if (data != null)
            {
                VolumeConfig d = (VolumeConfig)data;
                MaxAllowedMusicVolume = d.MusicVolume;
                MaxAllowedSoundVolume = d.SoundVolume;

                FadeMusicVolume(MaxAllowedMusicVolume, 3000);
                SetSoundVolume(MaxAllowedSoundVolume);

            }
            else
            {
                // With no saved config, the current maximums are written so that a file exists for
                // the next load.
                WriteVolumeToFile();
            }
        }

        public static void WriteVolumeToFile()
        {

            VolumeConfig config = new VolumeConfig();

            config.MusicVolume = MaxAllowedMusicVolume;
            config.SoundVolume = MaxAllowedSoundVolume;

            PlayerIndex? idx = null;

            StorageManager.SaveFile(idx, config, "Didgery_TheAncientTableOfSaves", VOLUME_FILE);
        }
        public override void Update(GameTime gameTime)
        {
            if (fadeCurve != null)
            {
                currentTime += gameTime.ElapsedGameTime.Milliseconds;

                if (currentTime < curveTime)
                    SetMusicVolume((fadeCurve.Evaluate(currentTime)));
                else
                {
                    // Once time reaches the duration, the curve is read exactly at its end, so the
                    // final value is the target, and then cleared so Update stops setting the
                    // volume. A 3000 ms fade from 100 to 60 ends at exactly 60 even if a frame
                    // lands at 3016.
                    SetMusicVolume((fadeCurve.Evaluate(curveTime)));

                    fadeCurve = null;
                }
            }

            base.Update(gameTime);
        }
    }







}
