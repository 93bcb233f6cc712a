/*
 * Builds the start screen's animation players. The prompt gets a 1500 ms fade-in that hands over
 * to an endlessly cycling pulse, a click flash paired with a growth from 1x to 2.5x, and a 1000 ms
 * fade-out. There is also a one-shot flare, plus four sparkle paths that converge on the screen
 * center at staggered times. Every player is created paused.
 */
namespace CardGame
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using PixelBurst_Core;

    public partial class StartScreen
    {
        private void SetUpCurves()
        {
            //
            //  Start Button
            //

            ColorCurve cc = new ColorCurve();
            cc.AddColorKey(Color.TransparentWhite, 0);
            cc.AddColorKey(Color.White, 1500);
            fadeInPlayer = new ColorCurvePlayer(cc);
            // The idle pulse takes over once the prompt is fully in.
            fadeInPlayer.ScriptCompletedEvent += RestartButtonColor;
            fadeInPlayer.Pause();

            cc = new ColorCurve();
            cc.AddColorKey(Color.White, 0);
            // The pulse dips alpha to 120 of 255 at 1000 ms and is back at full at 2000 ms. Its
            // first and last keys match, so each repeat joins without a jump.
            cc.AddColorKey(new Color(Color.White, (byte)120), 1000);
            cc.AddColorKey(Color.White, 2000);
            buttonColorScript = new ColorCurvePlayer(cc);
            // A PlayCount of -1 keeps the pulse cycling, as it does for the card's idle breath.
            buttonColorScript.PlayCount = -1;
            buttonColorScript.Pause();

            // The click flash peaks at 100 ms and is gone by 1200 ms. The scale curve below also
            // lasts 1200 ms, so the prompt vanishes just as it reaches full size.
            cc = new ColorCurve();
            cc.AddColorKey(Color.TransparentWhite, 0);
            cc.AddColorKey(Color.White, 100);
            cc.AddColorKey(Color.TransparentWhite, 1200);
            startClickedColorCurve = new ColorCurvePlayer(cc);
            startClickedColorCurve.Pause();

            // The prompt grows from 1x to 2.5x over 1200 ms.
            PBCurve curve = new PBCurve();
            curve.AddKey(new CurveKey(0, 1f));
            curve.AddKey(new CurveKey(1200, 2.5f));
            startClickedScaleCurve = new PBCurvePlayer(curve);
            startClickedScaleCurve.Pause();

            cc = new ColorCurve();
            cc.AddColorKey(Color.White, 0);
            cc.AddColorKey(Color.TransparentWhite, 1000);
            fadeOutPlayer = new ColorCurvePlayer(cc);
            fadeOutPlayer.Pause();

            //
            //  Flare
            //

            cc = new ColorCurve();
            // The flare rises almost at once, reaching full at 150 ms, then fades over the
            // remaining 1350 ms.
            cc.AddColorKey(Color.TransparentWhite, 0);
            cc.AddColorKey(Color.White, 150);
            cc.AddColorKey(Color.TransparentWhite, 1500);
            flareColorCurve = new ColorCurvePlayer(cc);
            flareColorCurve.EvaluateAction = UpdateFlareColor;
            flareColorCurve.ScriptCompletedEvent += () =>
            {
                // Paused so the flare stops growing once it has faded.
                flareColorCurve.Pause();
                flareColorCurve.RemoveFromWorld();
            };
            flareColorCurve.Pause();

            //
            //  Sparkle paths: each swoops in from off-screen past a corner and lands on the prompt.
            //  The bottom-left one lands last, at 4000 ms.
            //

            Vector2 res = World.WorldProperties.DesiredResolution;
            // The desired resolution's center is the shared landing point of all four sparkles.
            Vector2 center = res / 2f;

            // Starts 100 units past the bottom-left corner. At an example resolution of 1280x720,
            // the bends are (320, 576) and (384, 252).
            bottomLeftPath = CreatePath(new Vector2(-100, res.Y + 100), res * new Vector2(0.25f, 0.8f), res * new Vector2(0.3f, 0.35f), center, 4000);
            bottomLeftPath.ScriptCompletedEvent += BottomLeftSparkleArrived;

            // Landing times step by 200 ms: top-left at 3400, top-right at 3600, bottom-right at
            // 3800 and bottom-left at 4000.
            topLeftPath = CreatePath(new Vector2(-100, -100), res * new Vector2(0.2f, 0.45f), res * new Vector2(0.4f, 0.2f), center, 3400);
            topLeftPath.ScriptCompletedEvent += TopLeftSparkleArrived;

            topRightPath = CreatePath(new Vector2(res.X + 100, -100), res * new Vector2(0.75f, 0.15f), res * new Vector2(0.7f, 0.6f), center, 3600);
            topRightPath.ScriptCompletedEvent += TopRightSparkleArrived;

            // Adding res and 100 on each axis puts the start 100 units past the bottom-right
            // corner.
            bottomRightPath = CreatePath(res + new Vector2(100), res * new Vector2(0.85f, 0.5f), res * new Vector2(0.6f, 0.75f), center, 3800);
            bottomRightPath.ScriptCompletedEvent += BottomRightSparkleArrived;
        }

        /// <summary>
        /// A path from start through two bends to end, with the bends at a third and two thirds of
        /// the duration.
        /// </summary>
        private PathPlayer CreatePath(Vector2 start, Vector2 bend1, Vector2 bend2, Vector2 end, float duration)
        {
            // Four keys evenly spaced in time. For example, a duration of 3600 places the bends at
            // 1200 and 2400 ms.
            PathPlayer path = new PathPlayer();
            path.AddPoint(0, start);
            path.AddPoint(duration / 3f, bend1);
            path.AddPoint(duration * 2f / 3f, bend2);
            path.AddPoint(duration, end);
            return path;
        }
    }
}
