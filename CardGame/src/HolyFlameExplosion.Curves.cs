/*
 * Builds the holy flame explosion's players: colour fades and three-key value curves for the orbs,
 * star glow, screen jitter, contrast, bloom and red adjust, plus a rumble curve. All are created
 * paused, and most peak at 2675 ms. Every player but the rumble curve either removes itself on
 * completion or hands its end to a trigger method.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    partial class HolyFlameExplosion
    {
        #region Setup Curves

        /// <summary>
        /// Every curve is timed against the schedule: the build-up peaks as the shockwave is
        /// released at 2675 ms, and the shockwave colour fade ends the effect.
        /// </summary>
        void SetUpCurves()
        {
            ColorCurve cc = new ColorCurve();
            // This 1500 ms fade has no key at 2675, so it is timed from whenever it is played
            // rather than from the build-up's start.
            cc.AddColorKey(Color.White, 0);
            cc.AddColorKey(Color.TransparentWhite, 1500);
            shockwaveColorPlayer = new ColorCurvePlayer(cc);
            shockwaveColorPlayer.EvaluateAction = shockwave_and_refract;
            shockwaveColorPlayer.ScriptCompletedEvent += shockwaveColorPlayer_Trigger;
            shockwaveColorPlayer.Pause();

            cc = new ColorCurve();
            cc.AddColorKey(Color.TransparentWhite, 0);
            // Fades in over 1500 ms, holds until 2600 and vanishes by 2800, just after the
            // release.
            cc.AddColorKey(Color.White, 1500);
            cc.AddColorKey(Color.White, 2600);
            cc.AddColorKey(Color.TransparentWhite, 2800);
            spiritOrbColorPlayer = new ColorCurvePlayer(cc);
            spiritOrbColorPlayer.EvaluateAction = spiritorb1_and_2;
            spiritOrbColorPlayer.ScriptCompletedEvent += spiritOrbColorPlayer_Trigger;
            spiritOrbColorPlayer.Pause();

            cc = new ColorCurve();
            cc.AddColorKey(Color.TransparentWhite, 0);
            // The bright dot is fully white exactly at 2675 and gone by 3000.
            cc.AddColorKey(Color.White, 2675);
            cc.AddColorKey(Color.TransparentWhite, 3000);
            brightDotColorPlayer = new ColorCurvePlayer(cc);
            brightDotColorPlayer.EvaluateAction = brightorb;
            brightDotColorPlayer.ScriptCompletedEvent += brightDotColorPlayer_Trigger;
            brightDotColorPlayer.Pause();

            cc = new ColorCurve();
            cc.AddColorKey(Color.TransparentWhite, 0);
            // Peaks at 2000 and fades through the release, gone by 2900.
            cc.AddColorKey(Color.White, 2000);
            cc.AddColorKey(Color.TransparentWhite, 2900);
            starGlowColorPlayer = new ColorCurvePlayer(cc);
            starGlowColorPlayer.EvaluateAction = starglow1_and2;
            starGlowColorPlayer.ScriptCompletedEvent += () => { starGlowColorPlayer.RemoveFromWorld(); };
            starGlowColorPlayer.Pause();

            // The arguments are three time-value pairs: scale 0, then 1.5 at 2675, then 0 at 2800.
            // This matches the end of the orb's colour fade.
            spiritOrbScalePlayer = CreatePlayer(spiritOrb1_and2, 0, 0, 2675, 1.5f, 2800, 0);
            spiritOrbScalePlayer.ScriptCompletedEvent += spiritOrbScalePlayer_Trigger;

            // The dot grows from 2 to 4 after the release while its colour fades, so it swells as
            // it vanishes.
            brightDotScalePlayer = CreatePlayer(brightOrbScale, 0, 0, 2675, 2f, 3000, 4f);
            brightDotScalePlayer.ScriptCompletedEvent += brightDotScalePlayer_Trigger;

            starGlowScalePlayer = CreatePlayer(starGlow1_and_2, 0, 0, 2675, 2f, 2900, 0);
            starGlowScalePlayer.ScriptCompletedEvent += () => { starGlowScalePlayer.RemoveFromWorld(); };

            // Jitter climbs to 6 at the release and settles back to 0 by 2900.
            jitterIntensityPlayer = CreatePlayer(jitterintensity, 0, 0, 2675, 6f, 2900, 0);
            jitterIntensityPlayer.ScriptCompletedEvent += jitterIntensityPlayer_Trigger;

            // Contrast and red adjust both start and end at 1, so the screen returns to its
            // starting values once they finish.
            contrastIntensityPlayer = CreatePlayer(contrastintensity, 0, 1f, 2675, 1.6f, 3500, 1f);
            contrastIntensityPlayer.ScriptCompletedEvent += contrastIntensityPlayer_Trigger;

            // Bloom peaks at 0.6 and finishes at 4000, together with red adjust, the latest of the
            // curves.
            bloomIntensityPlayer = CreatePlayer(bloomintensity, 0, 0, 2675, 0.6f, 4000, 0);
            bloomIntensityPlayer.ScriptCompletedEvent += bloomIntensityPlayer_Trigger;

            redAdjustIntensityPlayer = CreatePlayer(redAdjustIntensity, 0, 1f, 2675, 0.6f, 4000, 1f);
            redAdjustIntensityPlayer.ScriptCompletedEvent += () => { redAdjustIntensityPlayer.RemoveFromWorld(); };

            // Read by the input manager for the rumble strength; never added to the world here.
            PBCurve rumble = new PBCurve();
            rumble.AddKey(new CurveKey(0, 0));
            // The rumble is already at half strength at 2675, reaches full 75 ms later at 2750 and
            // stops at 3500.
            rumble.AddKey(new CurveKey(2675, 0.5f));
            rumble.AddKey(new CurveKey(2750, 1f));
            rumble.AddKey(new CurveKey(3500, 0));
            controllerRumbleCurve = new PBCurvePlayer(rumble);
            controllerRumbleCurve.Pause();
        }

        /// <summary>
        /// A paused player over three keys, evaluated each tick into the given updater.
        /// </summary>
        PBCurvePlayer CreatePlayer(System.Action update, float t0, float v0, float t1, float v1, float t2, float v2)
        {
            // Each call builds a fresh curve, so the players never share keys; the keys are added
            // in the order given.
            PBCurve curve = new PBCurve();
            curve.AddKey(new CurveKey(t0, v0));
            curve.AddKey(new CurveKey(t1, v1));
            curve.AddKey(new CurveKey(t2, v2));
            PBCurvePlayer player = new PBCurvePlayer(curve);
            player.EvaluateAction = update;
            // Paused like the hand-built players, so it stays still until the explosion plays it.
            player.Pause();
            return player;
        }

        #endregion
    }
}
