/*
 * Serializable pair of float volume levels, one for music and one for sound.
 */
using Microsoft.Xna.Framework;
using System;

namespace CardGame
{
    [Serializable]
    public struct VolumeConfig
    {
        public float MusicVolume;
        public float SoundVolume;
    }
}
