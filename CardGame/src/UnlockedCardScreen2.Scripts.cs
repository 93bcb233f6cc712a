/*
 * Builds the unlocked-card screen's players: a 750 ms card fade-in, a one-shot glow flash, a 500
 * ms fade-out and a repeating idle scale. Each passes its value to an update handler and starts
 * paused. The fade-in and fade-out report completion to class handlers, while the glow simply
 * leaves the world.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    public partial class UnlockedCardScreen2
    {
        #region Setup Methods
        private void SetUpScripts()
        {
            ColorCurve cc = new ColorCurve();
            cc.AddColorKey(Color.TransparentWhite, 0);
            cc.AddColorKey(Color.White, 750);
            cardFadeInPlayer = new ColorCurvePlayer(cc);
            cardFadeInPlayer.EvaluateAction = UpdateCardFadeIn;
            cardFadeInPlayer.ScriptCompletedEvent += CardFadeInFinished;
            cardFadeInPlayer.Pause();

            // A single flash over the card as it arrives.
            cc = new ColorCurve();
            cc.AddColorKey(Color.TransparentWhite, 0);
            // The glow peaks at 300 ms and takes 1200 ms more to fade. It runs twice as long as
            // the card's 750 ms fade-in.
            cc.AddColorKey(Color.White, 300);
            cc.AddColorKey(Color.TransparentWhite, 1500);
            glowColorPlayer = new ColorCurvePlayer(cc);
            glowColorPlayer.EvaluateAction = UpdateGlowColor;
            glowColorPlayer.ScriptCompletedEvent += () => { glowColorPlayer.RemoveFromWorld(); };
            glowColorPlayer.Pause();

            cc = new ColorCurve();
            cc.AddColorKey(Color.White, 0);
            cc.AddColorKey(Color.TransparentWhite, 500);
            fadeOutPlayer = new ColorCurvePlayer(cc);
            fadeOutPlayer.EvaluateAction = UpdateFadeOut;
            fadeOutPlayer.ScriptCompletedEvent += FadeOutFinished;
            fadeOutPlayer.Pause();

            // The idle breath swells the card 5% and back every two seconds.
            PBCurve curve = new PBCurve();
            // The curve begins and ends on IN_SCALE, so each two-second cycle joins the next
            // without a jump. The peak at 1000 ms is IN_SCALE times 1.05.
            curve.AddKey(new CurveKey(0, IN_SCALE));
            curve.AddKey(new CurveKey(1000, IN_SCALE * 1.05f));
            curve.AddKey(new CurveKey(2000, IN_SCALE));
            idleScalePlayer = new PBCurvePlayer(curve);
            idleScalePlayer.PlayCount = -1;
            idleScalePlayer.EvaluateAction = UpdateIdleScale;
            idleScalePlayer.Pause();
        }
        #endregion
    }
}
