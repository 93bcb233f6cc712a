/*
 * Floats a short caption up from a card. The text springs from 10 to 50 units above the card while
 * one looping curve flickers its colour between black and gray. Another curve fades it in, holds
 * it and fades it out, and that curve's end removes the component.
 */
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class SpecialCardText : PBComponent
    {
        Text text;
        Spring spring;
        Vector2 startPos;
        Vector2 desiredPos;
        Vector2[] springForces;
        ColorCurvePlayer colorCurve;
        ColorCurvePlayer colorVariance;

        public SpecialCardText()
            : this("Special!")
        {
        }

        public SpecialCardText(string txt)
        {
            DrawOrder = 6500;
            text = new Text(txt, GameFonts.GetFont("Lindsey_Medium"), Vector2.Zero, Vector2.One, 0.0f, Color.TransparentBlack);
            // Origin at the text's centre, so Coords places its middle.
            text.Origin = text.Font.MeasureString(text.TextString) / 2;
            spring = new Spring(0.0f, 1.35f);
            springForces = new Vector2[2];

            // Alpha is full by 100, holds until 500 and is gone at 600; finishing calls HideText.
            ColorCurve c = new ColorCurve();
            c.AddColorKey(Color.TransparentBlack, 0f);
            c.AddColorKey(Color.Black, 100f);
            c.AddColorKey(Color.Black, 500f);
            c.AddColorKey(Color.TransparentBlack, 600f);
            colorCurve = new ColorCurvePlayer(c);
            colorCurve.Pause();
            colorCurve.ScriptCompletedEvent += new ScriptCompleted(HideText);

            c = new ColorCurve();
            c.AddColorKey(Color.Black, 0f);
            c.AddColorKey(Color.Gray, 50f);
            colorVariance = new ColorCurvePlayer(c);
            colorVariance.PlayCount = -1;
        }

        public void Show(Card parent)
        {
            colorCurve.Reset();
            colorCurve.Play();
            // The caption starts 10 above the card and springs towards 50 above it.
            startPos = parent.Coords + new Vector2(0, -10);
            desiredPos = parent.Coords + new Vector2(0, -50);
            text.Coords = startPos;
            AddToLevel(0, 0);
        }

        void HideText()
        {
            RemoveFromWorld();
        }

        public override void Update(GameTime gameTime)
        {
            colorCurve.Update(gameTime);
            colorVariance.Update(gameTime);

            // RGB comes from the looping flicker curve and alpha from the fade curve.
            text.Color = new Color(colorVariance.GetColor(), colorCurve.GetAlpha());

            spring.CalculateForce(text.Coords, desiredPos, ref springForces);
            // The force is divided by the frame's milliseconds: at 16 ms a force of 32 moves the
            // text 2 units.
            text.Coords += (springForces[0] / gameTime.ElapsedGameTime.Milliseconds);

            text.Update(gameTime);
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            text.Draw(gameTime);
            base.Draw(gameTime);
        }
    }
}
