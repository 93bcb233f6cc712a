/*
 * Selectable button on the card-unlocked screen that fades in and out by easing its color and
 * alpha with a spring on each Update. It starts hidden and disabled. Show enables it and targets
 * full alpha, and Selected and Deselected switch the target color. Hide targets zero alpha and
 * starts a 1500 ms one-shot timer that disables the button, clears its colors and removes it from
 * the world. Clicks are latched until WasClicked reads them.
 */
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class UnlockedScreenButton : PBComponent, ISelectable
    {
        SoundManager sound = SoundManager.GetSoundManager();

        Sprite background;
        Text text;

        Timer hideTimer;
        static readonly Vector3 SELECTED_COLOR = Color.White.ToVector3();
        static readonly Vector3 UNSELECTED_COLOR = Color.Gray.ToVector3();

        Spring spring;
        Vector3 desiredColor;
        Vector3 currentColor;
        float currentAlpha;
        float desiredAlpha;
        Vector3[] forces;

        public bool IsPrepared { get; private set; }

        bool wasClicked;
        /// <summary>
        /// Reads and clears the latch, so each click is reported once.
        /// </summary>
        public bool WasClicked()
        {
            bool wasIt = wasClicked;
            wasClicked = false;
            return wasIt;
        }

        public UnlockedScreenButton(Vector2 coords, string txtStr)
        {
            Visible = false;
            Enabled = false;

            background = new Sprite();
            background.Coords = coords;
            background.LoadTexture("Menu//Card Unlocked Screen//CardScreen_Button");
            background.CenterOrigin();
            background.Color = Color.TransparentWhite;

            text = new Text(txtStr, GameFonts.GetFont("PericlesLight_Regular"), Vector2.Zero, Vector2.One, 0, Color.TransparentBlack);
            text.Coords = coords;
            text.CenterOrigin();

            spring = new Spring(0f, 2.75f);
            forces = new Vector3[2];

            hideTimer = new Timer(1500f, () =>
            {
                Visible = false;
                Enabled = false;
                background.Color = Color.TransparentWhite;
                text.Color = Color.TransparentWhite;
                RemoveFromWorld();
            }, 1);
            // Kept out of the world until Hide adds it back, so it never fires before a Hide.
            hideTimer.RemoveFromWorld();
        }

        public void Show()
        {
            Enabled = true;
            Visible = true;

            wasClicked = false;
            this.IsPrepared = false;
            // Cancels a pending hide when Show comes during a fade-out.
            hideTimer.RemoveFromWorld();

            currentAlpha = 0f;
            desiredAlpha = 1f;
            // currentColor is not reset here, so the color resumes easing from where it was toward
            // the last selection target.
            background.Color = new Color(background.Color, 0);
            text.Color = Color.TransparentBlack;
        }

        public void Hide()
        {
            wasClicked = false;
            this.IsPrepared = false;
            desiredColor = UNSELECTED_COLOR;
            desiredAlpha = 0f;
            hideTimer.Reset();
            hideTimer.Resume();
            hideTimer.AddToLevel(0, 0);
        }

        public override void Update(GameTime gameTime)
        {
            if (!Enabled) return;

            // The value from gameTime.ms() divided by 1000 scales each force; for example, a value
            // of 16 gives 0.016 times the spring's output.
            float elapsed = ((float)gameTime.ms() / 1000f);
            // Only forces[0] is applied, and only to the color.
            spring.CalculateForce(currentColor, desiredColor, ref forces);

            currentColor += forces[0] * elapsed;
            currentAlpha += spring.CalculateForce(currentAlpha, desiredAlpha).X * elapsed;
            background.Color = new Color(new Vector4(currentColor, currentAlpha));
            // The text stays black and follows only the alpha.
            text.Color = new Color(Color.Black, currentAlpha);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible) return;
            background.Draw(gameTime);
            text.Draw(gameTime);
        }

        #region ISelectable Members

        public bool IsSelected
        {
            get;
            // Set by callers; Selected and Deselected leave it unchanged.
            set;
        }

        public void Selected()
        {
            desiredColor = SELECTED_COLOR;
        }

        public void Deselected()
        {
            desiredColor = UNSELECTED_COLOR;
        }

        public void Clicked()
        {
            wasClicked = true;
            sound.PlaySound("TutorialButton");
        }

        #endregion
    }
}
