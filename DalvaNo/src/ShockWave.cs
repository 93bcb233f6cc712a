/*
 * Plain data for a shock wave: its origin, fade-off, peak intensity, speed and lifetime.
 */
using Microsoft.Xna.Framework;

namespace DalvaNo
{
    public struct ShockWave
    {
        #region Members

        public Vector3 origin;
        public float shockwaveFadeOff;
        public float maximumIntensity;
        public float speed;
        public float lifetime;

        #endregion
    }
}
