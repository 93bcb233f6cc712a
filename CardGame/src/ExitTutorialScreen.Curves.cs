/*
 * Builds the exit-tutorial dialog's fade and glow players, all paused until played. The content
 * fades in and out over 350 ms. The backdrop darkens to black at alpha 175 over 350 ms and clears
 * over 450 ms. The glow loops between 0.25 and 1 every 2000 ms, and each player hands its value to
 * its own Update method each tick.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    partial class ExitTutorialScreen
    {
        private void SetUpCurves()
        {
            ColorCurve cc = new ColorCurve();
            cc.AddColorKey(Color.TransparentWhite, 0);
            cc.AddColorKey(Color.White, 350);
            fadeInPlayer = new ColorCurvePlayer(cc);
            fadeInPlayer.EvaluateAction = UpdateFadeIn;
            // Only the fade-in has a completion method of its own; the fade-out and background
            // fade-in just remove themselves.
            fadeInPlayer.ScriptCompletedEvent += FadeInCompleted;
            fadeInPlayer.Pause();

            cc = new ColorCurve();
            cc.AddColorKey(Color.White, 0);
            cc.AddColorKey(Color.TransparentWhite, 350);
            fadeOutPlayer = new ColorCurvePlayer(cc);
            fadeOutPlayer.EvaluateAction = UpdateFadeOut;
            fadeOutPlayer.ScriptCompletedEvent += () => { fadeOutPlayer.RemoveFromWorld(); };
            fadeOutPlayer.Pause();

            cc = new ColorCurve();
            cc.AddColorKey(Color.TransparentBlack, 0);
            // Alpha 175 of 255 leaves the backdrop about 69% opaque.
            cc.AddColorKey(new Color(Color.Black, (byte)175), 350);
            fadeInBackground = new ColorCurvePlayer(cc);
            fadeInBackground.EvaluateAction = UpdateFadeInBackground;
            fadeInBackground.ScriptCompletedEvent += () => { fadeInBackground.RemoveFromWorld(); };
            fadeInBackground.Pause();

            // Ends after the title fade-out, so the dialog leaves the world once everything is gone.
            cc = new ColorCurve();
            cc.AddColorKey(new Color(Color.Black, (byte)175), 0);
            // This takes 450 ms against the content's 350 ms, so if both start together the
            // backdrop clears 100 ms later.
            cc.AddColorKey(Color.TransparentBlack, 450);
            fadeOutBackground = new ColorCurvePlayer(cc);
            fadeOutBackground.EvaluateAction = UpdateFadeOutBackground;
            fadeOutBackground.ScriptCompletedEvent += FadeOutBackgroundCompleted;
            fadeOutBackground.Pause();

            // The glow pulses between dim and full for as long as the dialog is up.
            PBCurve glow = new PBCurve();
            glow.AddKey(new CurveKey(0, 0.25f));
            glow.AddKey(new CurveKey(1000, 1f));
            glow.AddKey(new CurveKey(2000, 0.25f));
            glowPlayer = new PBCurvePlayer(glow);
            // A play count of -1 keeps it repeating. The first and last keys are both 0.25, so
            // each loop joins without a jump.
            glowPlayer.PlayCount = -1;
            glowPlayer.EvaluateAction = UpdateGlow;
            glowPlayer.Pause();
        }
    }
}
