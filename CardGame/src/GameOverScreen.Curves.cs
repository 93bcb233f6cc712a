/*
 * Builds the game-over screen's players, all paused or out of the world until a timeline starts
 * them. Two event schedules drive them. The main one, from Show, reveals the skull while the
 * colour drains and the camera slowly zooms. The second, from the A press, fades the prompt,
 * flashes white and leaves. Looping players keep the continue prompt's background pulsing until
 * that press pauses them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    public partial class GameOverScreen
    {
        /// <summary>
        /// Builds the fades, the effect curves and both timelines. The main timeline runs from Show:
        /// black flash, skull at 1000, white flash and text at 5000, continue prompt at 7500 and input
        /// at 8000. The exit timeline runs from the A press and leaves for the main menu at 2500.
        /// </summary>
        void SetUpCurves()
        {
            #region Fades
            ColorCurve cc = new ColorCurve();
            // Opaque black holds for 400 ms and clears by 1000, the time at which the main
            // timeline calls BackgroundApp.
            cc.AddColorKey(Color.Black, 0);
            cc.AddColorKey(Color.Black, 400);
            cc.AddColorKey(Color.TransparentBlack, 1000);
            blackFade = new ColorCurvePlayer(cc);
            blackFade.EvaluateAction = UpdateBlackFade;
            blackFade.Pause();

            cc = new ColorCurve();
            cc.AddColorKey(Color.TransparentWhite, 0);
            // The white peaks just 100 ms in and clears by 900. With FlashWhite at 5000 and the
            // text at 5100, the text appears under the peak.
            cc.AddColorKey(Color.White, 100);
            cc.AddColorKey(Color.TransparentWhite, 900);
            whiteFade = new ColorCurvePlayer(cc);
            whiteFade.EvaluateAction = UpdateWhiteFade;
            whiteFade.ScriptCompletedEvent += RemoveWhiteFade;
            whiteFade.Pause();
            #endregion

            #region Continue prompt
            cc = new ColorCurve();
            cc.AddColorKey(Color.TransparentWhite, 0);
            cc.AddColorKey(Color.White, 500);
            textIn = new ColorCurvePlayer(cc);
            // The 500 ms fade equals the gap between ShowContinuePrompt at 7500 and EnableInput at
            // 8000.
            textIn.Pause();

            cc = new ColorCurve();
            cc.AddColorKey(Color.White, 0);
            cc.AddColorKey(Color.TransparentWhite, 500);
            textOut = new ColorCurvePlayer(cc);
            // Paused at its end, or the next Show would keep the prompt hidden.
            textOut.ScriptCompletedEvent += () => { textOut.Pause(); };
            textOut.Pause();

            cc = new ColorCurve();
            // Alpha runs from 40 to 200 and back over 2000 ms, and the play count of -1 keeps it
            // repeating.
            cc.AddColorKey(new Color(Color.White, (byte)40), 0);
            cc.AddColorKey(new Color(Color.White, (byte)200), 1000);
            cc.AddColorKey(new Color(Color.White, (byte)40), 2000);
            textBackgroundUndulate = new ColorCurvePlayer(cc);
            textBackgroundUndulate.PlayCount = -1;
            textBackgroundUndulate.Pause();

            cc = new ColorCurve();
            cc.AddColorKey(Color.TransparentWhite, 0);
            cc.AddColorKey(Color.White, 750);
            cc.AddColorKey(Color.TransparentWhite, 1500);
            shineBackgroundUndulate = new ColorCurvePlayer(cc);
            shineBackgroundUndulate.PlayCount = -1;
            shineBackgroundUndulate.Pause();

            // Pan keys are screen positions: the text slides in 40 px from the right.
            MotionScript script = new MotionScript();
            // continueText.Coords must already be set, since both keys copy it now. Moving the
            // text afterwards leaves the slide aimed at the old spot.
            script.AddKey(0, continueText.Coords + new Vector2(40, 0), 0, Vector2.One);
            script.AddKey(500, continueText.Coords, 0, Vector2.One);
            textScriptPlayer = new MotionScriptPlayer(script);
            textScriptPlayer.Pause();
            #endregion

            #region Skull and camera
            PBCurve curve = new PBCurve();
            curve.AddKey(new CurveKey(0, 0.6f));
            // This is the same 4000 ms span as the camera zoom below. Started with the skull at
            // 1000, both end at the white flash at 5000.
            curve.AddKey(new CurveKey(4000, 1.0f));
            skullPlayer = new PBCurvePlayer(curve);
            skullPlayer.EvaluateAction = ScaleSkull;
            skullPlayer.Pause();

            script = new MotionScript();
            script.AddKey(0, Vector2.Zero, 0, Vector2.One);
            // A scale of 1.1 is a 10% zoom with no pan or turn.
            script.AddKey(4000, Vector2.Zero, 0, new Vector2(1.1f));
            cameraPlayer = new MotionScriptPlayer(script);
            cameraPlayer.Pause();
            #endregion

            #region Colour adjust
            curve = new PBCurve();
            curve.AddKey(new CurveKey(0, 1f));
            // Saturation drops to 0.15 while contrast rises to 1.35, both over 1000 ms.
            curve.AddKey(new CurveKey(1000, 0.15f));
            saturationIntensityCurve = new PBCurvePlayer(curve);
            saturationIntensityCurve.Pause();

            curve = new PBCurve();
            curve.AddKey(new CurveKey(0, 1f));
            curve.AddKey(new CurveKey(1000, 1.35f));
            contrastIntensityCurve = new PBCurvePlayer(curve);
            contrastIntensityCurve.Pause();

            // Ends on 1, the untouched look.
            curve = new PBCurve();
            // It starts at 0.15, the saturation curve's end value, so the exit blends out of the
            // drained look with no jump.
            curve.AddKey(new CurveKey(0, 0.15f));
            curve.AddKey(new CurveKey(1500, 1f));
            exitCurve = new PBCurvePlayer(curve);
            exitCurve.EvaluateAction = ApplyExitCurve;
            exitCurve.ScriptCompletedEvent += () => { exitCurve.RemoveFromWorld(); };
            exitCurve.Pause();
            #endregion

            #region Timelines
            eventSchedular = new EventSchedular();
            eventSchedular.Schedule(BackgroundApp, 1000);
            eventSchedular.Schedule(FlashWhite, 5000);
            eventSchedular.Schedule(ShowGameOverTextAndHideSkull, 5100);
            eventSchedular.Schedule(ShowContinuePrompt, 7500);
            eventSchedular.Schedule(EnableInput, 8000);
            // Kept out of the world so no event fires before Show.
            eventSchedular.RemoveFromWorld();

            aButtonClickedEventSchedular = new EventSchedular();
            aButtonClickedEventSchedular.Schedule(() =>
            {
                // The prompt players are paused and the background is cleared by colour, so
                // nothing keeps pulsing under the fading text.
                textIn.Pause();
                textBackgroundUndulate.Pause();
                shineBackgroundUndulate.Pause();
                continueBackground.Color = Color.TransparentWhite;
                textOut.Reset();
                textOut.Play();
                gameOverText.Hide();
            }, 0);
            // The flash peaks at 2400, so ExitScreen at 2500 runs just after the peak while the
            // screen is still near full white.
            aButtonClickedEventSchedular.Schedule(FlashWhite, 2300);
            aButtonClickedEventSchedular.Schedule(ExitScreen, 2500);
            aButtonClickedEventSchedular.Schedule(DestroySystemTop, 4500);
            // StopHorrorMusic shares 6000 with the self-reset scheduled below.
            aButtonClickedEventSchedular.Schedule(StopHorrorMusic, 6000);
            aButtonClickedEventSchedular.Schedule(() =>
            {
                // Reset, pause and removal leave this timeline ready to replay from 0 on the next
                // A press.
                aButtonClickedEventSchedular.Reset();
                aButtonClickedEventSchedular.IsPaused = true;
                aButtonClickedEventSchedular.RemoveFromWorld();
            }, 6000);
            // Stays out of the world until the A press adds it.
            aButtonClickedEventSchedular.RemoveFromWorld();
            #endregion
        }
    }
}
