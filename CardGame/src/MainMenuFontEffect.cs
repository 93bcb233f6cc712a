/*
 * Shows a string whose characters start spread apart horizontally, then spring into their centred
 * layout while fading in. The middle character goes first, and the others follow outward in steps
 * of 100 time units. The component stays hidden and disabled until Show is called. The constructor
 * computes each character's final position and scattered start, Update eases positions and alpha,
 * and Draw hands off to each Text.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PixelBurst_Core;

namespace CardGame
{
    public class MainMenuFontEffect : PBComponent
    {
        private Text[] chars;

        private Vector2[] desiredLocations;

        private ColorCurve fadeInCurve;

        private Spring spring;

        /// <summary>
        /// Scratch buffer filled by spring.CalculateForce; only element 0 is read.
        /// </summary>
        private Vector2[] springForces;

        /// <summary>
        /// Time since updates began, used both for each character's delay and for its fade.
        /// </summary>
        private float currentTime;

        public MainMenuFontEffect( Vector2 pos, float distanceIntensity, string text )
        {
            this.Visible = false;

            this.Enabled = false;

            this.DrawOrder = 200;

            this.Coords = pos;

            SpriteFont font = GameFonts.GetFont("TeenLight_Regular");

            // Get the start coordinates so that the string is centered on the given position
            Vector2 startCoords = pos - font.MeasureString(text) / 2f;

            this.chars = new Text[text.Length];

            this.desiredLocations = new Vector2[ text.Length ];

            for( int i = 0; i < text.Length; i++)
            {
                this.desiredLocations[i] = startCoords;

                Vector2 crd = startCoords;

                // Characters in the first half start further to the left, the others further to the right.
                if (i < text.Length / 2)
                {
                    // Integer division: with 5 characters and a distanceIntensity of 10,
                    // characters 0 to 4 start offset by -20, -10, 0, +10 and +20.
                    crd.X -= distanceIntensity * (text.Length / 2 - (i+1) / 2);
                }
                else
                {
                    crd.X += distanceIntensity * (i - text.Length / 2);
                }
                
                this.chars[i] = new Text(text[i].ToString(), font, crd, Vector2.One, 0f, Color.TransparentBlack);

                startCoords.X += font.MeasureString(this.chars[i].TextString).X;
            }

            this.spring = new Spring(0f, 0.55f);

            this.springForces = new Vector2[2];

            SetUpColorCurve();
        }

        private void SetUpColorCurve()
        {
            fadeInCurve = new ColorCurve();

            fadeInCurve.AddColorKey(Color.TransparentBlack, 0f);

            // Each character reaches full black 2400 after its own start time.
            fadeInCurve.AddColorKey(Color.Black, 2400f);
        }

        public void Show()
        {
            this.Visible = true;

            this.Enabled = true;
        }

        public override void Update(GameTime gameTime)
        {
            currentTime += gameTime.ms();

            // Walks from the middle character leftward; each character's delay is its distance
            // from the middle times 100.
            for( int i = chars.Length / 2; i >= 0; i-- )
            {
                float time = (chars.Length / 2 - i) * 100;

                if (currentTime > time)
                {
                    spring.CalculateForce(chars[i].Coords, desiredLocations[i], ref springForces);

                    // The position moves by the spring force divided by gameTime.ms().
                    chars[i].Coords += springForces[0] / gameTime.ms();

                    chars[i].Color = new Color(chars[i].Color, fadeInCurve.GetAlpha(currentTime - time));
                }
                chars[i].Update(gameTime);
            }

            // Same easing for the middle character and those to its right, with delays growing
            // rightward.
            for (int i = chars.Length / 2; i < chars.Length; i++)
            {
                float time = (i - chars.Length / 2) * 100;

                if (currentTime > time)
                {
                    spring.CalculateForce(chars[i].Coords, desiredLocations[i], ref springForces);

                    chars[i].Coords += springForces[0] / gameTime.ms();

                    chars[i].Color = new Color(chars[i].Color, fadeInCurve.GetAlpha(currentTime - time));
                }
                chars[i].Update(gameTime);
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i].Draw(gameTime);
            }

            base.Draw(gameTime);
        }
    }
}
