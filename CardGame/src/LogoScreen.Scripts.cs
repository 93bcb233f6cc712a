/*
 * Builds the logo screen's four players: a scale motion, a fade-in and a fade-out curve, and a
 * two-channel bloom script. Each one passes its value to a per-frame handler and is left paused
 * until it is started. Both fades leave the world once they finish. The motion and the bloom each
 * report completion to their own class handler.
 */
using Microsoft.Xna.Framework;
using PixelBurst_Core;

namespace CardGame
{
    public partial class LogoScreen
    {
        /// <summary>
        /// The bloom script spans the whole DURATION_LENGTH from Show; its end hides the screen and
        /// raises the expiry event. The logo fades in from 450 ms and out over the last 450 ms of
        /// its motion.
        /// </summary>
        private void SetUpScripts()
        {
            // The motion scales the logo from 0.9 to 1. It lasts DURATION_LENGTH less 900 ms. If
            // it starts at 450 ms, it ends at DURATION_LENGTH less 450 ms, so the 450 ms fade-out
            // finishes exactly at DURATION_LENGTH.
            MotionScript script = new MotionScript();
            script.AddKey(0, Vector2.Zero, 0, new Vector2(0.9f));
            script.AddKey(DURATION_LENGTH - 450f - 450f, Vector2.Zero, 0, Vector2.One);
            motionScript = new MotionScriptPlayer(script);
            motionScript.EvaluateAction = OnMotionScriptPlay_ExecuteOnMember;
            // Fires once the motion's last key has been played.
            motionScript.ScriptCompletedEvent += OnMotionScriptEnd_ExecuteOnClass;
            motionScript.Pause();

            // The fade-in runs from 0 to 1 over 1000 ms. That matches the bloom's rise to its
            // peak.
            PBCurve curve = new PBCurve();
            curve.AddKey(new CurveKey(0, 0f));
            curve.AddKey(new CurveKey(1000, 1f));
            fadeInCurve = new PBCurvePlayer(curve);
            fadeInCurve.EvaluateAction = OnFadeInPlay_ExecuteOnMember;
            fadeInCurve.ScriptCompletedEvent += () => { fadeInCurve.RemoveFromWorld(); };
            fadeInCurve.Pause();

            curve = new PBCurve();
            curve.AddKey(new CurveKey(0, 1f));
            curve.AddKey(new CurveKey(450, 0f));
            fadeOutCurve = new PBCurvePlayer(curve);
            fadeOutCurve.EvaluateAction = OnFadeOutPlay_ExecuteOnMember;
            fadeOutCurve.ScriptCompletedEvent += () => { fadeOutCurve.RemoveFromWorld(); };
            fadeOutCurve.Pause();

            // With CurveLoopType.Constant, each channel holds its end value outside its key range,
            // so both stay at 0 after DURATION_LENGTH.
            GenericScript bloomScript = new GenericScript(new CurveBinding[] { new CurveBinding("ExtractIntensity"), new CurveBinding("BloomIntensity") }, CurveLoopType.Constant);
            bloomScript.AddKey("ExtractIntensity", new float[] { 0f }, 0);
            // Extraction peaks at 0.5 at 1000 ms. It settles to 0.35 at DURATION_LENGTH less 900
            // ms and then falls to 0 over the final 900 ms.
            bloomScript.AddKey("ExtractIntensity", new float[] { 0.5f }, 1000);
            bloomScript.AddKey("ExtractIntensity", new float[] { 0.35f }, DURATION_LENGTH - 900f);
            bloomScript.AddKey("ExtractIntensity", new float[] { 0f }, DURATION_LENGTH);
            bloomScript.AddKey("BloomIntensity", new float[] { 0f }, 0);
            // Bloom follows the same timing as extraction: a peak of 1.5, a plateau of 1, then 0
            // at the end.
            bloomScript.AddKey("BloomIntensity", new float[] { 1.5f }, 1000);
            bloomScript.AddKey("BloomIntensity", new float[] { 1f }, DURATION_LENGTH - 900f);
            bloomScript.AddKey("BloomIntensity", new float[] { 0f }, DURATION_LENGTH);
            bloomPlayer = new GenericScriptPlayer(bloomScript);
            bloomPlayer.EvaluateAction = OnBloomPlay_ExecuteOnMember;
            bloomPlayer.ScriptCompletedEvent += OnBloomRemove_ExecuteOnClass;
            bloomPlayer.Pause();
        }
    }
}
