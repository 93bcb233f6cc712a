/*
 * A pause-menu button that slides in from 145 to the left of its target while rotating and fading
 * in, slides back out while fading away, and wobbles gently while selected. Show and Hide each
 * pause the opposite fade and motion players and restart their own. Update advances the players
 * every frame and copies the running ones onto the sprite. The fade-out's completion hides and
 * disables the button, so Hide takes full effect only after 200. Subclasses override Clicked to
 * add their own action.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using PixelBurst_Core;

namespace CardGame
{
    public class PauseButton : PBComponent, ISelectable
    {
        // Variables
        private bool isSelected;
        private Sprite button;
        private MotionScriptPlayer showScript, hideScript, selectedScript;
        private ColorCurvePlayer fadeInCurve, fadeOutCurve;
        private Vector2 startLocation, desiredLocation;
        private Color deselectedColor, selectedColor;
        private SoundManager sound;

        public PauseButton(Vector2 coords, Texture2D cardTexture)
        {
            sound = SoundManager.GetSoundManager();

            Visible = false;
            Enabled = false;
            isSelected = false;

            deselectedColor = new Color(155, 155, 155, (byte)255);
            selectedColor = new Color(255, 255, 255, (byte)255);
            // The off-screen start point is 145 left of the target coords, where the show motion
            // begins and the hide motion ends.
            startLocation = coords - new Vector2(145.0f, 0.0f);
            desiredLocation = coords;

            button = new Sprite();
            button.Texture = cardTexture;
            button.Origin = new Vector2(cardTexture.Width / 2, cardTexture.Height / 2);
            button.Coords = startLocation;
            // The button starts at alpha 0 with the grey deselected tint.
            button.Color = new Color(deselectedColor, (byte)0);

            SetUpCurves();

            DrawOrder = 40000;
            IsLayerIndependent = true;
            // Added to level 0 right away with a high draw order; it stays invisible and disabled
            // until Show.
            AddToLevel(0, 0);
        }

        private void SetUpCurves()
        {
            PixelBurst_Core.MotionScript showMotion = new PixelBurst_Core.MotionScript();
            // Basically the intro 'back' button goes off screen and snaps in
            showMotion.AddKey(0, startLocation, -360.0f, Vector2.One);
            // Over 200 the button moves from the start point to the target while its rotation goes
            // from -360 to -80.
            showMotion.AddKey(200.0f, desiredLocation, -80.0f, Vector2.One);
            showScript = new PixelBurst_Core.MotionScriptPlayer(showMotion);
            showScript.Pause();

            PixelBurst_Core.MotionScript hideMotion = new PixelBurst_Core.MotionScript();
            hideMotion.AddKey(0, desiredLocation, -80.0f, Vector2.One);
            hideMotion.AddKey(200.0f, startLocation, -360.0f, Vector2.One);
            hideScript = new PixelBurst_Core.MotionScriptPlayer(hideMotion);
            hideScript.Pause();

            // The wobble keys stay at the target position and swing rotation between -89 and -92
            // around -91 over an 8000 cycle, smoothed through the spring.
            Spring spring = new Spring(0.0f, 0.5f);
            PixelBurst_Core.MotionScript selectedMotion = new PixelBurst_Core.MotionScript();
            selectedMotion.AddKey(0, desiredLocation, -91.0f, Vector2.One);
            selectedMotion.AddKey(2000.0f, desiredLocation, -89.0f, Vector2.One);
            selectedMotion.AddKey(6000.0f, desiredLocation, -92.0f, Vector2.One);
            selectedMotion.AddKey(8000.0f, desiredLocation, -91.0f, Vector2.One);
            selectedScript = new PixelBurst_Core.MotionScriptPlayer(selectedMotion, spring);
            selectedScript.PlayCount = -1;
            selectedScript.Pause();

            ColorCurve fadeInColorCurve = new ColorCurve();
            fadeInColorCurve.AddColorKey(Color.TransparentWhite, 0.0f);
            fadeInColorCurve.AddColorKey(Color.White, 250.0f);
            fadeInCurve = new ColorCurvePlayer(fadeInColorCurve);
            fadeInCurve.Pause();
            // When the fade-in finishes, alpha is forced to 255 so the button ends fully opaque
            // whatever the last curve sample was.
            fadeInCurve.ScriptCompletedEvent += () =>
            {
                button.Color = new Color(button.Color, (byte)255);
            };

            ColorCurve fadeOutColorCurve = new ColorCurve();
            fadeOutColorCurve.AddColorKey(Color.White, 0.0f);
            fadeOutColorCurve.AddColorKey(Color.TransparentWhite, 200.0f);
            fadeOutCurve = new ColorCurvePlayer(fadeOutColorCurve);
            fadeOutCurve.Pause();
            // The end of the fade-out is what makes the button invisible and disabled.
            fadeOutCurve.ScriptCompletedEvent += HideButton;
        }

        /// <summary>
        /// Changes alpha on both stored tints and on the current color, so later Selected and
        /// Deselected calls keep the new alpha.
        /// </summary>
        public void SetAlphaColor(byte color)
        {
            deselectedColor.A = color;
            selectedColor.A = color;
            button.Color = new Color(button.Color, color);
        }

        public void Show()
        {
            Visible = true;
            Enabled = true;

            // Alpha drops to 0 so the fade-in always starts from invisible, even if a fade-out was
            // halfway through.
            button.Color = new Color(button.Color, (byte)0);

            // Pausing the fade-out stops its completion from hiding the button after this Show.
            fadeOutCurve.Pause();
            fadeInCurve.Reset();
            fadeInCurve.Play();          

            hideScript.Pause();
            showScript.Reset();
            showScript.Play();
           
        }

        public void Hide()
        {
            // The button stays visible and enabled until the fade-out completes.
            fadeInCurve.Pause();
            fadeOutCurve.Reset();
            fadeOutCurve.Play();

            showScript.Pause();
            hideScript.Reset();
            hideScript.Play();
        }

        private void HideButton()
        {
            Visible = false;
            Enabled = false;
        }

        public override void Update(GameTime gameTime)
        {
            // Update is called on all four players each frame; only those not paused are copied
            // onto the sprite below, and if both fades were running the fade-out would be written
            // last.
            fadeInCurve.Update(gameTime.ElapsedGameTime.Milliseconds);
            fadeOutCurve.Update(gameTime.ElapsedGameTime.Milliseconds);
            showScript.Update(gameTime.ElapsedGameTime.Milliseconds);
            hideScript.Update(gameTime.ElapsedGameTime.Milliseconds);

            if(!fadeInCurve.IsPaused)
                button.Color = new Color(button.Color, fadeInCurve.GetAlpha());
            if(!fadeOutCurve.IsPaused)
                button.Color = new Color(button.Color, fadeOutCurve.GetAlpha());
            if (!showScript.IsPaused)
            {
                button.Rotate(showScript.GetRotation());
                button.Coords = showScript.GetPan();
            }
            if (!hideScript.IsPaused)
            {
                button.Rotate(hideScript.GetRotation());
                button.Coords = hideScript.GetPan();
            }
            // The wobble advances only while neither slide is running, so it does not compete with
            // the show or hide motion.
            if (!selectedScript.IsPaused && showScript.IsPaused && hideScript.IsPaused)
            {
                selectedScript.Update(gameTime.ElapsedGameTime.Milliseconds);

                button.Rotate(selectedScript.GetRotation());
            }

            button.Update(gameTime);

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            button.Draw(gameTime);

            base.Draw(gameTime);
        }

        public bool IsSelected
        {
            // Selected and Deselected do not change this flag; it is set only through this
            // property.
            get { return isSelected; }
            set
            {
                isSelected = value;
            }
        }

        public void Selected()
        {
            sound.PlaySound("PauseSelect");

            // Restarts the wobble from its first key and switches to the white selected tint,
            // whose alpha SetAlphaColor may have changed.
            selectedScript.Reset();
            selectedScript.Play();
            button.Color = selectedColor;
        }

        public void Deselected()
        {
            selectedScript.Pause();
            button.Color = deselectedColor;
            // Rotation returns to -91, the wobble's first key, so the resting pose matches where
            // the wobble starts.
            button.Rotate(-91.0f);
        }

        public virtual void Clicked()
        {
            // Overrides add their own action and call this to play the click sound.
            sound.PlaySound("PauseClick");
        }
    }
}
