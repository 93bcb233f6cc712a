/*
 * Draws a string as separate characters that bob on a sine wave and fade in one after another,
 * centered horizontally on a given point. The constructor measures each character and lays them
 * out left to right. Update advances per-character clocks and recomputes each height from them,
 * and Draw looks up each color from the same clocks. Show adds the text to the level; Hide removes
 * it and rewinds the clocks so the next Show replays the entrance.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;
using System;

namespace CardGame
{
    public class WaveText : PBComponent
    {
        private Vector2 baseCoords;
        private SpriteFont font;
        private string[] chars;
        private float[] times;
        private Vector2[] coordinates;
        private ColorCurve colorCurve;

        public WaveText(string text, Vector2 coords, SpriteFont font)
        {
            this.IsLayerIndependent = true;
            this.DrawOrder = 25000;
            PBComponent.spriteBatch = (SpriteBatch)PBComponent.Game.Services.GetService(typeof(SpriteBatch));

            this.font = font;
            baseCoords = coords;
            Vector2 basePos = coords;
            // Moving the start left by half the full string width centers the text on coords.X.
            basePos.X -= font.MeasureString(text).X / 2.0f;
            chars = new string[text.Length];
            times = new float[text.Length];
            coordinates = new Vector2[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                chars[i] = text[i].ToString();
                // Each character's clock starts 300 further behind the one before it: character 0
                // at 0 and character 2 at -600, so they rise in sequence.
                times[i] = i * -300;
                coordinates[i] = basePos;
                basePos.X += font.MeasureString(chars[i]).X;
            }

            this.colorCurve = new ColorCurve();
            this.colorCurve.AddColorKey(Color.TransparentBlack, 0);
            this.colorCurve.AddColorKey(Color.Black, 350);
        }

        public void Show()
        {
            this.AddToLevel(0, 0);
        }

        public void Hide()
        {
            for (int i = 0; i < times.Length; i++)
            {
                times[i] = i * -300;
            }
            this.RemoveFromWorld();
        }

        public override void Update(GameTime gameTime)
        {
            for (int i = 0; i < chars.Length; i++)
            {
                times[i] += gameTime.ElapsedGameTime.Milliseconds;

                // Height is sin(t/250)*15 around baseCoords.Y: a swing of 15 either side,
                // repeating about every 1571 ms (2π×250).
                coordinates[i].Y = (float)Math.Sin(times[i] / 250.0f) * 15.0f + baseCoords.Y;
            }
           

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            this.Set3D();

            PBComponent.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            for (int i = 0; i < chars.Length; i++)
            {
                
                // The color lookup adds i*250, so character 2 starting at -600 samples the curve
                // at -100. The curve goes from transparent at 0 to black at 350. The origin is the
                // character's measured center.
                PBComponent.spriteBatch.DrawString(font, chars[i], coordinates[i], this.colorCurve.GetColor(times[i] + i * 250), 0, font.MeasureString(chars[i]) / 2.0f, 1.0f, SpriteEffects.None, 0);
            }

            PBComponent.spriteBatch.End();
            this.Unset3D();

            base.Draw(gameTime);
        }
    }
}
