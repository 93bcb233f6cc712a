/*
 * Reveals a string one character at a time. Each character is drawn separately, fades through a
 * colour curve and widens from zero to full width, and each starts 45 time units after the one
 * before it. Nothing animates until Show selects the fade-in curve; Hide switches to a slower
 * fade-out that restarts every character together. The constructor lays the characters out and
 * SetUpCurves builds the shared curves. Update then advances the per-character clocks, and Draw
 * renders each character.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PixelBurst_Core;

namespace CardGame
{
    public class InitialScreenFontEffect : PBComponent
    {
        private SpriteFont font;

        private string[] chars;

        private Vector2[] scales,
                          coords;

        private Color[] colors;

        /// <summary>
        /// Per-character clocks: times drives the colour curve and scaleTimes the widening; both
        /// start negative so that later characters wait.
        /// </summary>
        private float[] times,
                        scaleTimes;

        private ColorCurve fadeIn,
                           fadeOut,
                           colorCurve;

        private MotionScript motionScript;

        private float timeOffset;

        public InitialScreenFontEffect( Vector2 coords, string str )
        {
            this.font = GameFonts.GetFont("PericlesLight_Small");

            Vector2 localCoords = coords;

            this.timeOffset = 45f;

            this.chars = new string[ str.Length ];

            this.scales = new Vector2[ this.chars.Length ];

            this.coords = new Vector2[ this.chars.Length ];

            this.colors = new Color[ this.chars.Length ];

            this.times = new float[ this.chars.Length ];

            this.scaleTimes = new float[ this.chars.Length ];

            for (int i = 0; i < this.chars.Length; i++)
            {
                this.chars[i] = str[i].ToString();

                this.scales[i] = new Vector2(0f, 1f);

                this.coords[i] = localCoords;

                this.colors[i] = Color.TransparentBlack;

                // Character i starts at -45 * i, so the third character (i = 2) waits until 90 has
                // elapsed.
                this.times[i] = i * -timeOffset;

                this.scaleTimes[i] = this.times[i];

                // Each following character is placed directly after this one's measured width.
                localCoords.X += this.font.MeasureString(this.chars[i]).X;                
            }

            SetUpCurves();
        }

        private void SetUpCurves()
        {
            fadeIn = new ColorCurve();

            fadeIn.AddColorKey(Color.TransparentBlack, 0f);

            fadeIn.AddColorKey(Color.Black, 250f);

            fadeOut = new ColorCurve();

            fadeOut.AddColorKey(Color.Black, 0f);

            fadeOut.AddColorKey(Color.TransparentBlack, 1250f);

            motionScript = new MotionScript();

            // Scale goes from zero width to full width over 250, while the height stays 1.
            motionScript.AddKey(0f, Vector2.Zero, 0f, new Vector2(0f, 1f));

            motionScript.AddKey(250f, Vector2.Zero, 0f, new Vector2(1f, 1f));

            // CurveLoopType.Constant is XNA's setting for holding the edge key's value outside the
            // key range.
            motionScript.ScalePath.SetLoopType = CurveLoopType.Constant;
        }

        /// <summary>
        /// Restarts the reveal from the beginning, resetting every clock, colour and scale.
        /// </summary>
        public void Show()
        {
            this.colorCurve = fadeIn;

            for (int i = 0; i < this.chars.Length; i++)
            {
                this.scales[i] = new Vector2(0f, 1f);

                this.colors[i] = Color.TransparentBlack;

                this.times[i] = i * -this.timeOffset;

                this.scaleTimes[i] = this.times[i];
            }
        }

        public void Hide()
        {
            this.colorCurve = fadeOut;

            for (int i = 0; i < this.chars.Length; i++ )
            {
                // Only the colour clock resets, so all characters fade out together over 1250
                // while their scale stays at full width.
                this.times[i] = 0f;
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (this.colorCurve != null)
            {
                for (int i = 0; i < this.chars.Length; i++)
                {
                    // Adds the Milliseconds component of the elapsed time.
                    this.times[i] += gameTime.ElapsedGameTime.Milliseconds;

                    this.scaleTimes[i] += gameTime.ElapsedGameTime.Milliseconds;

                    // Characters whose clock is still negative keep their reset colour and zero
                    // width.
                    if (this.times[i] >= 0)
                    {
                        this.colors[i] = colorCurve.GetColor( this.times[i] );

                        this.scales[i] = motionScript.GetScale( this.scaleTimes[i] );
                    }
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            for (int i = 0; i < this.chars.Length; i++)
            {
                // The origin at half the glyph height centres each character vertically on its
                // coordinate; with an origin X of 0, each character widens rightward from its left
                // edge.
                spriteBatch.DrawString
                    (
                        this.font,

                        this.chars[i],

                        this.coords[i],

                        this.colors[i],

                        0f,

                        new Vector2(0f, this.font.MeasureString(this.chars[i]).Y / 2f),

                        this.scales[i],

                        SpriteEffects.None,

                        1f
                    );
            }

            base.Draw(gameTime);
        }
    }
}
