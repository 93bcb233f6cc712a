/*
 * Drives a timed saturation fade on the shared ColorAdjust service. The constructor stores that
 * service in static state, so a ColorManager must exist before FadeSaturation is called.
 * FadeSaturation reads the current intensity as the start of its curve, and Update then walks a
 * millisecond clock through that curve.
 */
using PixelBurst_Core;
using Microsoft.Xna.Framework;

namespace CardGame
{
    public class ColorManager : PBComponent
    {
        public static ColorAdjust ColorAdjust
        {
            get;
            private set;
        }

        static PBCurve saturationFade;
        static float time;
       
        public ColorManager()
        {
            ColorAdjust = (ColorAdjust)Game.Services.GetService(typeof(ColorAdjust));
            IsLayerIndependent = true;

            this.AddToLevel(0, 0);
        }

        public static void FadeSaturation(float level, float time)
        {
            ColorManager.time = 0;

            saturationFade = new PBCurve();
            saturationFade.AddKey(new CurveKey(0f, ColorAdjust.SaturationIntensity));
            saturationFade.AddKey(new CurveKey(time, level));
        }

        public override void Update(GameTime gameTime)
        {
            if (saturationFade == null) return;

            // Elapsed time is summed in milliseconds, so the duration passed to FadeSaturation is
            // in milliseconds too.
            time += gameTime.ElapsedGameTime.Milliseconds;

            if (time <= saturationFade.Timeline)
            {
                ColorAdjust.SaturationIntensity = saturationFade.Evaluate(time);
            }
            else
            {
                // Once past the end, the final curve value is applied so the fade lands exactly on
                // its target, then the curve is dropped.
                ColorAdjust.SaturationIntensity = saturationFade.Evaluate(saturationFade.Timeline);

                saturationFade = null;
                time = 0;
            }
        }
    }
}
