/*
 * Draws a centred text label that behaves as a selectable button. Selected and Deselected set a
 * target scale and tint, and each Update moves the current scale toward that target by a spring
 * force multiplied by the frame time in seconds. Clicked sets a flag that WasClicked returns and
 * then clears, so one click is reported to one poll only.
 */
using PixelBurst_Core;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    internal class ExitTutorialButton : PBComponent, ISelectable
    {
        static readonly float SELECTED_SCALE = 1f;
        static readonly float NONSELECTED_SCALE = .65f;
        static readonly Color SELECTED_COLOR = Color.White;
        static readonly Color NONSELECTED_COLOR = Color.DarkGray;

        Text displayText;
        Spring spring;
        /// <summary>
        /// Both start at 0, so the label is drawn at zero scale until Selected or Deselected gives
        /// it a target.
        /// </summary>
        float desiredScale;
        float currentScale;

        bool wasClicked;

        public Color Color
        {
            get { return displayText.Color; }
            set { displayText.Color = value; }
        }
        
        public ExitTutorialButton(string text, Vector2 pos)
        {
            SpriteFont font = GameFonts.GetFont("TeenLight_Regular");
            displayText = new Text(text, font, pos, Vector2.One, 0f, Color.TransparentWhite);
            displayText.CenterOrigin();

            spring = new Spring(0, 2.75f);

            wasClicked = false;
        }

        public bool WasClicked()
        {
            bool temp = wasClicked;
            wasClicked = false;
            
            return temp;
        }

        public override void Update(GameTime gameTime)
        {
            float sec = (float)gameTime.ms() / 1000f;
            currentScale += spring.CalculateForce(currentScale, desiredScale).X * sec;
            displayText.Scale  = new Vector2(currentScale);
            displayText.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            displayText.Draw(gameTime);
        }

        #region ISelectable Members

        public bool IsSelected { get; set; }
        
        /// <summary>
        /// The new tint keeps the label's current alpha, so a transparency set through Color
        /// survives selection changes.
        /// </summary>
        public void Selected() { desiredScale = SELECTED_SCALE; displayText.Color = new Color(SELECTED_COLOR, displayText.Color.A); }

        public void Deselected() { desiredScale = NONSELECTED_SCALE; displayText.Color = new Color(NONSELECTED_COLOR, displayText.Color.A); }

        public void Clicked() { wasClicked = true; }


        #endregion
    }
}
