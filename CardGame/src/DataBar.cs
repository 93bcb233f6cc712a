/*
 * Draws a horizontal bar across the full screen width with a fill sprite and a row of value
 * labels. Setting CurrentValue clamps the value to the min–max range and resizes the fill to the
 * matching fraction of the background width. The constructor builds both sprites and the labels,
 * so the labels show fixed interpolated values and not the current one. Draw paints the
 * background, then the fill, then the labels, so the labels sit on top.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    public class DataBar : PBComponent
    {
        /// <summary>
        /// Stretched to the screen width; its rectangle width is the reference for the fill width
        /// and for the label positions.
        /// </summary>
        Sprite barBackground;
        Sprite dataBar;
        float minValue;
        float maxValue;
        float currentValue;

        List<Text> dtaTxts;

        public float CurrentValue
        {
            get { return currentValue; }
            set
            {
                // The clamp keeps the computed fraction in the range 0 to 1, so the fill never
                // grows past the background.
                currentValue = MathHelper.Clamp(value, minValue, maxValue);

                // Recalculate rectangle of the data bar
                float valueOffset = currentValue - minValue;
                float maxOffset = maxValue - minValue;
                // When min equals max the fraction stays 0 and the bar shows empty, which avoids a
                // zero division whose NaN result Convert.ToInt32 would reject.
                float percentage = 0;
                if (!maxOffset.Equals(0f))
                    percentage = valueOffset / maxOffset;

                Rectangle rect = dataBar.RectangleCoords;
                // Example: min 0, max 200 and value 50 give a fraction of 0.25; with a 1280-wide
                // background the fill becomes 320 wide.
                rect.Width = Convert.ToInt32(percentage * barBackground.RectangleCoords.Width);
                dataBar.RectangleCoords = rect;
            }
        }

        public DataBar(Texture2D barBackground, Texture2D dataBar, float minValue, float maxValue,
            int spliceCount, SpriteFont font )
        {
            this.barBackground = new Sprite();
            this.barBackground.Texture = barBackground;
            // A left-edge, vertically centred origin combined with Coords.Y equal to half the
            // height puts the bar's top edge at y = 0.
            this.barBackground.Origin = new Vector2(0f, barBackground.Height * 0.5f);
            this.barBackground.Coords = new Vector2(0f, this.barBackground.Origin.Y);
            Rectangle tempRect = this.barBackground.RectangleCoords;
            tempRect.Width = WorldProperties.ScreenWidth;
            this.barBackground.RectangleCoords = tempRect;
            this.barBackground.UseRectScale = true;

            this.dataBar = new Sprite();
            this.dataBar.Texture = dataBar;
            this.dataBar.Origin = new Vector2(0f, dataBar.Height * 0.5f);
            // The fill reuses the background's Y so both sprites are centred on the same line.
            this.dataBar.Coords = new Vector2(0f, this.barBackground.Coords.Y);
            tempRect = this.dataBar.RectangleCoords;
            tempRect.Width = WorldProperties.ScreenWidth;
            this.dataBar.RectangleCoords = tempRect;
            this.dataBar.UseRectScale = true;


            this.minValue = minValue;
            this.maxValue = maxValue;

            // A negative spliceCount makes this List constructor throw, and zero yields no labels.
            dtaTxts = new List<Text>(spliceCount);

            // Populate data texts
            for (int i = 0; i < spliceCount; i++)
            {
                // Points run from 0 up to just below 1; with spliceCount 4 they are 0, 0.25, 0.5
                // and 0.75, so no label marks the maximum.
                float currentPointAlongBar = (float)i / (float)spliceCount;
                Rectangle rect = this.barBackground.RectangleCoords;
                rect.Y = rect.Y + (int)(rect.Height * 0.5f);

                rect.X = (int)(currentPointAlongBar * rect.Width);

                Text txt = new Text(GetValueAtPoint(currentPointAlongBar).ToString(), font,
                    new Vector2(rect.X, rect.Y), Vector2.One, 0f, Color.Black);
                dtaTxts.Add(txt);
            }
        }

        /// <summary>
        /// Linear interpolation without clamping: with min 0 and max 200, point 0.25 returns 50 and
        /// point 1 returns 200.
        /// </summary>
        public float GetValueAtPoint(float point)
        {
            float distanceBetweenMinMax = maxValue - minValue;

            return (distanceBetweenMinMax * point) + minValue;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            barBackground.Draw(gameTime);
            dataBar.Draw(gameTime);

            foreach (Text text in dtaTxts)
            {
                text.Draw(gameTime);
            }

            base.Draw(gameTime);
        }
    }
}
