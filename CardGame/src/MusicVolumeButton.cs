/*
 * Main-menu volume button set to the Music volume type with the "Spade" string; all of its
 * behavior lives in VolumeIntensityButton.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class MusicVolumeButton : VolumeIntensityButton
    {
        public MusicVolumeButton(Vector2 coords)
            : base("Music Volume", "Spade", coords, VolumeIntensityButton.VolumeType.Music)
        {
        }
    }
}
