/*
 * Builds four chained curve players for a desaturate-and-blur effect, all created paused. Going
 * in, saturation falls from 1 to 0.25 over 500 ms, and its completion starts the blur rising from
 * 0 to 2 over 400 ms. Coming out, saturation climbs back from 0.25 to 1, then the blur falls from
 * 2 to 0 and hands off to WeakenBlurCompleted.
 */
using PixelBurst_Core;
using Microsoft.Xna.Framework;

namespace CardGame
{
    public partial class DesatAndBlur
    {
        private void SetUpCurves()
        {
            PBCurve curve = new PBCurve();
            curve.AddKey(new CurveKey(0, 1f));
            curve.AddKey(new CurveKey(500, 0.25f));
            colorAdjustCurveIn = new PBCurvePlayer(curve);
            colorAdjustCurveIn.EvaluateAction = UpdateSaturationIn;
            // Two handlers share this completion. The lambda below reads the blur fields only when
            // it fires, so it works even though those players are assigned further down.
            colorAdjustCurveIn.ScriptCompletedEvent += SaturationInCompleted;
            // The blur thickens once the colour has drained.
            colorAdjustCurveIn.ScriptCompletedEvent += () =>
            {
                // Removing the weakening player first means only one of the two blur players is in
                // the world writing the blur.
                weakenBlurPlayer.RemoveFromWorld();
                strengthenBlurPlayer.Reset();
                strengthenBlurPlayer.Play();
                // Reset comes before Play, so each run starts from its first key and not from
                // where an earlier run stopped.
                strengthenBlurPlayer.AddToLevel(0, 0);
            };
            colorAdjustCurveIn.Pause();

            curve = new PBCurve();
            curve.AddKey(new CurveKey(0, 0.25f));
            curve.AddKey(new CurveKey(500, 1f));
            colorAdjustCurveOut = new PBCurvePlayer(curve);
            colorAdjustCurveOut.EvaluateAction = UpdateSaturationOut;
            colorAdjustCurveOut.ScriptCompletedEvent += SaturationOutCompleted;
            // The blur thins out after the colour is back; its end takes the effect out of the world.
            colorAdjustCurveOut.ScriptCompletedEvent += () =>
            {
                strengthenBlurPlayer.RemoveFromWorld();
                weakenBlurPlayer.Reset();
                weakenBlurPlayer.Play();
                weakenBlurPlayer.AddToLevel(0, 0);
            };
            colorAdjustCurveOut.Pause();

            curve = new PBCurve();
            curve.AddKey(new CurveKey(0, 0f));
            curve.AddKey(new CurveKey(400, 2f));
            strengthenBlurPlayer = new PBCurvePlayer(curve);
            strengthenBlurPlayer.EvaluateAction = UpdateStrengthenBlur;
            // Strengthening removes itself when done. The out sequence later brings in the
            // weakening player, which starts again from 2.
            strengthenBlurPlayer.ScriptCompletedEvent += () => { strengthenBlurPlayer.RemoveFromWorld(); };
            strengthenBlurPlayer.Pause();

            curve = new PBCurve();
            curve.AddKey(new CurveKey(0, 2f));
            curve.AddKey(new CurveKey(400, 0f));
            weakenBlurPlayer = new PBCurvePlayer(curve);
            weakenBlurPlayer.EvaluateAction = UpdateWeakenBlur;
            weakenBlurPlayer.ScriptCompletedEvent += WeakenBlurCompleted;
            weakenBlurPlayer.Pause();
        }
    }
}
