/*
 * Shows a brief "Protected" banner: a background sprite fades in and springs open sideways while a
 * gold text effect lights up, then after a timer both fade away. Show starts the fade-in and the
 * hide timer; the timer calls Hide, which hides the text and starts the fade-out. When the
 * fade-out completes, it removes the fade player and this component from the world. Update moves
 * the background scale with a spring every frame.
 */
using System;
using Microsoft.Xna.Framework;
using PixelBurst_Core;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class ProtectedText : PBComponent
    {
        Timer hideTextTimer;
        Sprite background;
        TextEffect text;
        ColorCurvePlayer fadeIn;
        ColorCurvePlayer fadeOut;
        Vector2 desiredScale;
        Vector2 scaleVelocity;
        Vector2[] springForces;
        HarmonicSpring spring;

        public ProtectedText(Vector2 coords)
        {
            // Paused and kept out of the world until Show adds and resumes it, so the countdown
            // starts again on each Show.
            hideTextTimer = new Timer(3500f, new Timer.Action(Hide), 1);
            hideTextTimer.Pause();
            hideTextTimer.RemoveFromWorld();

            background = new Sprite();
            background.LoadTexture("Game/ProtectedBackground");
            background.CenterOrigin();
            background.Coords = coords;
            background.Color = Color.TransparentWhite;

            var color = Color.Goldenrod;
            // Starts fully transparent (alpha 0); the light-in curve raises it to full gold over
            // 275.
            Text txt = new Text("Protected", GameFonts.GetFont("PrimerPrint_Small"), coords, Vector2.One, 0f,
                   new Color(color, (byte)0));
            // Moves left by half the measured width so the string is centred on coords, then 10 to
            // the right.
            txt.Coords = new Vector2(txt.Coords.X - (txt.Font.MeasureString(txt.TextString).X / 2) + 10, txt.Coords.Y);

            ColorCurve lightIn = new ColorCurve();
            lightIn.AddColorKey(new Color(color, (byte)0), 0);
            lightIn.AddColorKey(color, 275);

            ColorCurve blinking = new ColorCurve();
            blinking.AddColorKey(color, 0);
            blinking.AddColorKey(new Color(color, (byte)0), 500);

            // Gold to transparent at 250 and back to gold at 500.
            ColorCurve tintCurve = new ColorCurve();
            tintCurve.AddColorKey(color, 0);
            tintCurve.AddColorKey(new Color(color, (byte)0), 250);
            tintCurve.AddColorKey(color, 500);

            MotionScript inScript = new MotionScript();
            inScript.AddKey(0, Vector2.Zero, 0, Vector2.Zero);
            inScript.AddKey(150, Vector2.Zero, 0, Vector2.One);

            MotionScript outScript = new MotionScript();
            outScript.AddKey(0, Vector2.Zero, 0, Vector2.One);

            MotionScript idleScript = new MotionScript();
            idleScript.AddKey(0, Vector2.Zero, 0, Vector2.One);

            text = new TextEffect(txt, lightIn, blinking, tintCurve, inScript, outScript, idleScript, TextEffect.SplitType.None, 0.0f, 85, 85);
            text.Enabled = false;

            // Update reads the force from element 0.
            springForces = new Vector2[2];
            spring = new HarmonicSpring();
            spring.SpringLength = 0f;
            spring.SpringStiffness = 1.75f;
            spring.mass = 5f;

            SetUpCurves();
        }

        void SetUpCurves()
        {
            ColorCurve curve = new ColorCurve();
            // The fade-in stops at alpha 155, so the background stays partly see-through.
            curve.AddColorKey(Color.TransparentWhite, 0);
            curve.AddColorKey(new Color(255, 255, 255, 155), 275);
            fadeIn = new ColorCurvePlayer(curve);
            fadeIn.EvaluateAction = () =>
                {
                    background.Color = fadeIn.GetColor();
                };
            fadeIn.ScriptCompletedEvent += () =>
                {
                    fadeIn.RemoveFromWorld();
                };
            fadeIn.Pause();

            curve = new ColorCurve();
            curve.AddColorKey(new Color(255, 255, 255, 155), 0);
            curve.AddColorKey(Color.TransparentWhite, 1750);
            fadeOut = new ColorCurvePlayer(curve);
            fadeOut.EvaluateAction = () =>
                {
                    background.Color = fadeOut.GetColor();
                };
            // Finishing the fade-out is what takes the whole banner off the level.
            fadeOut.ScriptCompletedEvent += () =>
                {
                    fadeOut.RemoveFromWorld();
                    RemoveFromWorld();
                };
            fadeOut.Pause();
        }

        public void Show()
        {
            // Width starts at 0 while height is already at the 0.55 target, so the spring only
            // opens the banner sideways: X moves from 0 towards 0.55 and Y feels no force.
            background.Scale = new Vector2(0f, 0.55f);
            background.Color = Color.TransparentWhite;
            text.Show();
            desiredScale = new Vector2(0.55f);
            scaleVelocity = Vector2.Zero;
            fadeIn.Reset();
            fadeIn.Play();
            fadeIn.AddToLevel(0, 0);
            hideTextTimer.Reset();
            hideTextTimer.Resume();
            hideTextTimer.AddToLevel(0, 0);
        }

        void Hide()
        {
            text.Hide();
            fadeOut.Reset();
            fadeOut.Play();
            fadeOut.AddToLevel(0, 0);
        }

        public override void Update(GameTime gameTime)
        {
            // The force, scaled by elapsed seconds, goes into velocity, but velocity is added to
            // scale once per frame with no time factor. At 16 ms, velocity gains 0.016 times the
            // force.
            spring.CalculateForce(background.Scale, desiredScale, 12.5f, ref springForces);
            scaleVelocity += (springForces[0] * (gameTime.ElapsedGameTime.Milliseconds / 1000f));
            background.Scale += scaleVelocity;
            background.Update(gameTime);
            text.Update(gameTime);
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            background.Draw(gameTime);
            text.Draw(gameTime);
            base.Draw(gameTime);
        }
    }
}
