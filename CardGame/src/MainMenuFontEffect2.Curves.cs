/*
 * Builds the font effect's fade-in (0 to 1 over 400 ms) and fade-out (1 to 0 over 300 ms). Each
 * passes its value to an update handler and is left paused. The fade-in leaves the world when
 * done, while the fade-out's completion goes to fadeOut_ScriptCompleted.
 */
using Microsoft.Xna.Framework;
using PixelBurst_Core;

namespace CardGame
{
    partial class MainMenuFontEffect2
    {
        private void SetUpCurves()
        {
            PBCurve curve = new PBCurve();
            curve.AddKey(new CurveKey(0, 0f));
            curve.AddKey(new CurveKey(400, 1f));
            fadeIn = new PBCurvePlayer(curve);
            fadeIn.EvaluateAction = fadeIn_CurveUpdated;
            fadeIn.ScriptCompletedEvent += () => { fadeIn.RemoveFromWorld(); };
            fadeIn.Pause();

            curve = new PBCurve();
            curve.AddKey(new CurveKey(0, 1f));
            curve.AddKey(new CurveKey(300, 0f));
            fadeOut = new PBCurvePlayer(curve);
            fadeOut.EvaluateAction = fadeOut_CurveUpdated;
            fadeOut.ScriptCompletedEvent += fadeOut_ScriptCompleted;
            fadeOut.Pause();
        }
    }
}
