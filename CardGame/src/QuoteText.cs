/*
 * Animates a multi-line string one character at a time, centered on the screen. The constructor
 * lays out every character: each line is centered on its own, and character i gets a start time of
 * −i×timeOffset. Update advances every character's clock; once a clock reaches zero, a shared
 * color curve sets the character's alpha and a motion script sets its rotation and scale. Draw
 * draws each character separately with its own transform, multiplied by the overall Scale. Reset
 * rewinds the clocks and visuals so the quote can play again, and DisplayLength sets how long the
 * fade-out curve lasts.
 */
using System;
using Microsoft.Xna.Framework;
using PixelBurst_Core;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class QuoteText : PBComponent
    {
        protected SpriteFont font;
        protected float timeOffset;

        protected string[] characters;

        /// <summary>
        /// Per-character clocks in milliseconds; a negative value means the character has not
        /// started yet.
        /// </summary>
        protected float[] times;
        protected float[] rotations;
        protected Vector2[] scales;
        protected Vector2[] positions;

        protected Color[] colors;

        protected ColorCurve colorCurveIn;
        protected MotionScript motionScriptIn;
        protected Vector2 scale;
        protected Vector2[] centerLocations;

        
        public Vector2 Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public float DisplayLength
        {
            // Example: 40 characters with a timeOffset of 50 and an offset of 750 give 2500 + 4000
            // + 1500 = 8000 ms.
            get { return (2500f + characters.Length * timeOffset * 2f + offset * 2f); }
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so offset is already 750 when
        /// SetUpCurves reads DisplayLength.
        /// </summary>
        protected float offset = 750f;

        public QuoteText(string text, float timeOffset)
        {
            font = GameFonts.GetFont("PericlesLight_Regular");
            Vector2 pos = Vector2.Zero;
            Vector2 screenCenter = WorldProperties.DesiredResolution / 2;
            // Vertical start: the whole multi-line block is centered, so its top is the screen
            // center minus half the block's measured height.
            pos.Y = screenCenter.Y - font.MeasureString(text).Y / 2;
            int firstBreak = text.IndexOf('\n');
            string firstLine = firstBreak >= 0 ? text.Substring(0, firstBreak) : text;
            pos.X = screenCenter.X - font.MeasureString(firstLine).X / 2;

            Vector2 origPos = pos;

            string[] splitText = text.Split('\n');
            centerLocations = new Vector2[splitText.Length];
            for (int i = 0; i < splitText.Length; i++)
            {
                // Each line's top-left position if it were centered alone; only the X part is
                // used, when a newline moves to that line.
                centerLocations[i] = screenCenter - font.MeasureString(splitText[i]) / 2;
            }
          
                    characters = new string[text.Length];
            times = new float[characters.Length];
            positions = new Vector2[times.Length];
            colors = new Color[times.Length];
            rotations = new float[times.Length];
            scales = new Vector2[times.Length];

            this.timeOffset = timeOffset;
            scale = Vector2.One;

            int numLines = 0;
            for (int i = 0; i < characters.Length; i++)
            {
                char curChar = text[i];
                // A newline moves down by the height of "A" and back to the next line's centered
                // X. Its entry becomes an empty string, so it draws nothing.
                if (curChar.ToString() == "\n")
                {
                    numLines++;
                    pos.Y += font.MeasureString("A").Y;
                    pos.X = centerLocations[numLines].X;
                    characters[i] = "";
                }
                else
                {
                    characters[i] = text[i].ToString();
                    // Staggered start: with a timeOffset of 40, character 5 begins at −200 and
                    // appears 200 ms after character 0.
                    times[i] = -i * timeOffset;
                    positions[i] = pos;
                    colors[i] = Color.TransparentBlack;
                    rotations[i] = 15f;
                    scales[i] = Vector2.Zero;

                    pos.X += font.MeasureString(characters[i]).X;
                }                
            }

            SetUpCurves();
        }

        private void SetUpCurves()
        {
            // Alpha ramps up over 0–350 ms, holds until 75% of half the display length, and is
            // gone at the half point. With a DisplayLength of 8000, it holds until 3000 and fades
            // out by 4000.
            float timeTotal = DisplayLength / 2;
            colorCurveIn = new ColorCurve();
            colorCurveIn.AddColorKey(Color.TransparentBlack, 0);
            colorCurveIn.AddColorKey(Color.Black, 350);
            colorCurveIn.AddColorKey(Color.Black, timeTotal * 0.75f);
            colorCurveIn.AddColorKey(Color.TransparentBlack, timeTotal);
            
            colorCurveIn.RecalculateTangents();
            colorCurveIn.PostLoopType = Microsoft.Xna.Framework.CurveLoopType.Constant;
            colorCurveIn.PreLoopType = Microsoft.Xna.Framework.CurveLoopType.Constant;


            motionScriptIn = new MotionScript();
            // Over 350 ms, each character rotates from 15 degrees to 0 and scales from (0, 0.25)
            // to one; the constant loop types hold the end values afterward.
            motionScriptIn.AddKey(0f, Vector2.Zero, MathHelper.ToRadians(15), new Vector2(0, 0.25f));
            motionScriptIn.AddKey(350, Vector2.Zero, 0, Vector2.One);
            
            
            motionScriptIn.ScalePath.SetLoopType = Microsoft.Xna.Framework.CurveLoopType.Constant;
            motionScriptIn.RotationCurve.PostLoop = Microsoft.Xna.Framework.CurveLoopType.Constant;
            motionScriptIn.RotationCurve.PreLoop = Microsoft.Xna.Framework.CurveLoopType.Constant;
        }

        public void Reset()
        {
            for (int i = 0; i < characters.Length; i++)
            {
               
                // Only timing and appearance are rewound; positions from the constructor stay as
                // they were.
                times[i] = i * -timeOffset;
                colors[i] = Color.TransparentBlack;
                rotations[i] = 15f;
                scales[i] = Vector2.Zero;
            }
        }

        
        public override void Update(GameTime gameTime)
        {
            for (int i = 0; i < characters.Length; i++)
            {
                times[i] += gameTime.ElapsedGameTime.Milliseconds;
                if (times[i] >= 0)
                {
                    // Only the alpha changes; RGB stays black from TransparentBlack.
                    colors[i].A = colorCurveIn.GetAlpha(times[i]);
                    rotations[i] = motionScriptIn.GetRotation(times[i]);
                    scales[i] = motionScriptIn.GetScale(times[i]);
                }
             }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            for (int i = 0; i < characters.Length; i++)
            {
                // A zero origin makes each character rotate and scale around its own top-left
                // corner.
                spriteBatch.DrawString(font, characters[i], positions[i], 
                    colors[i], rotations[i], Vector2.Zero, scales[i] * scale, SpriteEffects.None, 1f);
            }

            base.Draw(gameTime);
        }
    }
}
