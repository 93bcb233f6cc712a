/*
 * Volume button set up for VolumeType.Sound, labelled "Sound Volume" and given "Club"; all
 * behaviour comes from VolumeIntensityButton.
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
    public class SoundEffectVolumeButton : VolumeIntensityButton
    {
        public SoundEffectVolumeButton(Vector2 coords)
            : base("Sound Volume", "Club", coords, VolumeIntensityButton.VolumeType.Sound)
        {

        }
    }
}
