/*
 * Defines a selectable sprite button that fades in and widens from zero width when shown, sways
 * with a pulsing outline while selected, and fades and narrows out when hidden. Show starts the
 * fade-in and scale-up players and calls AddToLevel; Hide starts the matching outgoing players,
 * and the fade-out's completion event calls HideButton, which disables the component and removes
 * it from the world. Each frame Update advances every curve and motion player and applies the
 * unpaused ones to color, scale and the spring target. A spring then moves the button toward that
 * target, and the outline copies its position and scale. A subclass starts a game purchase on
 * click.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SpriteSheetRuntime;
using PixelBurst_Core;


namespace CardGame
{
    public class SaveHighscoreButton : PBComponent, ISelectable
    {
        private bool isSelected;
        private Sprite button;
        private Sprite saveHighscoreButtonOutline;
        /// <summary>
        /// Filled by Spring.CalculateForce each frame; only element 0 is applied to the button
        /// position.
        /// </summary>
        private Vector2[] springForces;
        private Spring spring;
        private Vector2 startPos;
        private Vector2 inPos;
        private Vector2 outPos;
        /// <summary>
        /// Spring target, reassigned by Show, Hide, Selected, Deselected and, while swaying, by the
        /// selected script.
        /// </summary>
        private Vector2 desiredPos;

        private ColorCurvePlayer fadeInPlayer;
        private ColorCurvePlayer fadeOutPlayer;
        private ColorCurvePlayer outlineUndulate;
        private Color deselectedColor;
        private Color selectedColor;
        MotionScriptPlayer selectedScript;
        MotionScriptPlayer transitionIn;
        MotionScriptPlayer transitionOut;

        SoundManager sound;

        /// <summary>
        /// Constructor for SaveHighscoreButton. This Constructor receives the information
        /// it needs to create an instance of a SaveHighscoreButton and initializes all necessary
        /// variables for the SaveHighscoreButton.
        /// </summary>
        /// <param name="coords">Where the button is located on the screen</param>
        /// <param name="texture">The texture that is used as the background for the button.</param>
        public SaveHighscoreButton(Vector2 coords, Texture2D texture)
        {
            // Starts hidden and disabled, so Update and Draw return early until Show is called.
            Visible = false;
            Enabled = false;

            sound = SoundManager.GetSoundManager();
            
            isSelected = false;

            selectedColor = Color.White;
            deselectedColor = new Color( (byte)155, (byte)155, (byte)155, (byte)255 );

            startPos = coords;
            // inPos sits 15 pixels right of coords, while outPos is coords itself; for coords
            // (100, 200), inPos is (115, 200).
            inPos = coords + new Vector2(15, 0);
            outPos = coords;


            button = new Sprite();
            button.Texture = texture;
            // Centring the origin makes rotation and scaling happen around the middle of the
            // texture.
            button.Origin = new Vector2((button.Texture.Width / 2), (button.Texture.Height / 2));
            button.Coords = inPos;
            button.Color = deselectedColor;
            button.Rotate(-90);
            desiredPos = inPos;

            // X scale 0 gives the button no width until transitionIn grows it to 1.
            button.Scale = new Vector2(0, 1);

            // Cloned after the rotation and zero scale are set, so the outline shares them; it
            // then gets its own texture and recentred origin.
            saveHighscoreButtonOutline = (Sprite)button.Clone();
            saveHighscoreButtonOutline.Texture = Game.Content.Load<Texture2D>("Game/SaveHighscoreButtonOutline");
            saveHighscoreButtonOutline.Origin = new Vector2((saveHighscoreButtonOutline.Texture.Width / 2), (saveHighscoreButtonOutline.Texture.Height / 2));


            springForces = new Vector2[2];
            spring = new Spring(0, 2.75f);

            SetUpCurves();

            DrawOrder = 1000;
            IsLayerIndependent = true;
        }


        /// <summary>
        /// This function initializes and sets up all the curve players that are used
        /// on this button
        /// </summary>
        private void SetUpCurves()
        {
            // Sets up the fadeInPlayer
            ColorCurve colorCurve = new ColorCurve();
            colorCurve.AddColorKey(Color.TransparentWhite, 0);
            // Fade-in runs from transparent to opaque over 450 ms, because Update feeds these
            // players elapsed milliseconds.
            colorCurve.AddColorKey(Color.White, 450);

            fadeInPlayer = new ColorCurvePlayer(colorCurve);
            fadeInPlayer.Pause();

            // Sets up the fadeOutPlayer
            colorCurve = new ColorCurve();
            colorCurve.AddColorKey(Color.White, 0);
            colorCurve.AddColorKey(Color.TransparentWhite, 250);

            fadeOutPlayer = new ColorCurvePlayer(colorCurve);
            fadeOutPlayer.Pause();
            // The 250 ms fade-out fires HideButton when it completes, which is what finally
            // disables and removes the button.
            fadeOutPlayer.ScriptCompletedEvent += new ScriptCompleted(HideButton);


            // Each pulse or sway half-cycle lasts 1750 ms; the keys at 0, 1750 and 3500 ms end on
            // the starting value.
            float undulateStep = 1750;
            colorCurve = new ColorCurve();
            colorCurve.AddColorKey(Color.TransparentWhite, 0);
            colorCurve.AddColorKey(new Color(Color.LightCoral, (byte)255), undulateStep);
            colorCurve.AddColorKey(Color.TransparentWhite, undulateStep * 2);

            outlineUndulate = new ColorCurvePlayer(colorCurve);
            outlineUndulate.Pause();
            outlineUndulate.PlayCount = -1;


            // Sets up the selected script player, responsible for the sway back and forth
            MotionScript motionScript = new MotionScript();
            // Sways from inPos to 10 pixels further right while tilting from -90 to -93, then
            // back; Update reads only the pan from this script.
            motionScript.AddKey(0, inPos, -90, Vector2.One);
            motionScript.AddKey(undulateStep, inPos + new Vector2(10, 0), -93, Vector2.One);
            motionScript.AddKey(undulateStep * 2, inPos, -90, Vector2.One);

            selectedScript = new MotionScriptPlayer(motionScript);
            selectedScript.Pause();
            selectedScript.PlayCount = -1;


            // Sets up the transitionIn script that makes the button look like it 
            // rolls on to the screen
            motionScript = new MotionScript();
            // Update reads only the scale from the transition scripts, so their zero pan and
            // rotation keys have no effect.
            motionScript.AddKey(0, Vector2.Zero, 0, new Vector2(0, 1));
            motionScript.AddKey(250, Vector2.Zero, 0, new Vector2(1, 1));

            transitionIn = new MotionScriptPlayer(motionScript);
            transitionIn.Pause();



            // Sets up the transitionOut script that makes the button look like it 
            // rolls off the screen
            motionScript = new MotionScript();
            motionScript.AddKey(0, Vector2.Zero, 0, new Vector2(1, 1));
            motionScript.AddKey(250, Vector2.Zero, 0, new Vector2(0, 1));

            transitionOut = new MotionScriptPlayer(motionScript);
            transitionOut.Pause();
        }


        /// <summary>
        /// Places the button at inPos and targets outPos, so the spring slides it 15 pixels left
        /// while it fades and widens in.
        /// </summary>
        public void Show()
        {
            Visible = true;
            Enabled = true;
            button.Coords = inPos;

            // Pausing the fade-out stops a pending Hide from completing and removing the button.
            fadeOutPlayer.Pause();
            fadeInPlayer.Reset();
            fadeInPlayer.Play();
            
            desiredPos = outPos;

            transitionOut.Pause();
            transitionIn.Reset();
            transitionIn.Play();

            // Needed on every Show, because HideButton removed the component from the world.
            AddToLevel(0, 0);
        }

        /// <summary>
        /// The button stays enabled and visible until the fade-out completes and HideButton runs.
        /// </summary>
        public void Hide()
        {
            fadeInPlayer.Pause();
            fadeOutPlayer.Reset();
            fadeOutPlayer.Play();
            
            desiredPos = outPos;

            transitionIn.Pause();
            transitionOut.Reset();
            transitionOut.Play();
        }

        void HideButton()
        {
            Visible = false;
            Enabled = false;
            RemoveFromWorld();
        }

        public override void Update(GameTime gameTime)
        {
            // Once HideButton disables the button, no player advances further.
            if (!Enabled)
                return;

            fadeInPlayer.Update(gameTime.ElapsedGameTime.Milliseconds);
            fadeOutPlayer.Update(gameTime.ElapsedGameTime.Milliseconds);
            transitionIn.Update(gameTime);
            transitionOut.Update(gameTime);
            selectedScript.Update(gameTime);
            outlineUndulate.Update(gameTime);
            
            // Only alpha is replaced, so the white or grey tint set by Selected or Deselected is
            // kept.
            if(!fadeInPlayer.IsPaused)
                button.Color = new Color( button.Color, fadeInPlayer.GetAlpha() );

            if(!fadeOutPlayer.IsPaused)
                button.Color = new Color(button.Color, fadeOutPlayer.GetAlpha());

            spring.CalculateForce(button.Coords, desiredPos, ref springForces);
            // The force's first element is divided by the frame's elapsed milliseconds before
            // being added to Coords.
            button.Coords += springForces[0] / gameTime.ElapsedGameTime.Milliseconds;
            
            // While selected and not fading out, the sway pan becomes the spring target, so the
            // button follows it with spring lag.
            if (!selectedScript.IsPaused && fadeOutPlayer.IsPaused)
                desiredPos = selectedScript.GetPan();

            if (!transitionIn.IsPaused)
                button.Scale = transitionIn.GetScale();

            // Applied after transitionIn, so transitionOut's scale wins if both are unpaused; Show
            // and Hide each pause the other one.
            if(!transitionOut.IsPaused)
                button.Scale = transitionOut.GetScale();

            if (!outlineUndulate.IsPaused)
                saveHighscoreButtonOutline.Color = outlineUndulate.GetColor();


            // The outline follows the button so both draw as one shape.
            saveHighscoreButtonOutline.Coords = button.Coords;
            saveHighscoreButtonOutline.Scale = button.Scale;
            
            button.Update(gameTime);

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
                return;

            // The outline is drawn first, so the button appears on top of it.
            saveHighscoreButtonOutline.Draw(gameTime);
            button.Draw(gameTime);

            base.Draw(gameTime);
        }


        #region ISelectable Members

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
            }
        }

        public void Selected()
        {
            sound.PlaySound("PauseSelect");
            isSelected = true;
            // Targets inPos, moving the button 15 pixels right, before the sway script takes over
            // the target in Update.
            desiredPos = inPos;
            
            selectedScript.Reset();
            selectedScript.Play();

            // Switches the tint to white but keeps the current alpha, so a fade in progress is not
            // disturbed.
            button.Color = new Color( selectedColor, button.Color.A );

            outlineUndulate.Reset();
            outlineUndulate.Play();
        }

        public void Deselected()
        {
            isSelected = false;
            desiredPos = outPos; 
            // deselectedColor has alpha 255, so this also replaces any faded alpha.
            button.Color = deselectedColor; 
            selectedScript.Pause();
            outlineUndulate.Pause();

            // The paused pulse no longer writes the outline color, so it is made transparent here
            // to hide it.
            saveHighscoreButtonOutline.Color = Color.TransparentWhite;
        }

        /// <summary>
        /// Subclasses do their action, then call this to play the click sound.
        /// </summary>
        public virtual void Clicked()
        {
            sound.PlaySound("PauseClick");
        }
        #endregion
    }


    /// <summary>
    /// Uses the PurchaseCard texture for the base button.
    /// </summary>
    public class PurhcaseButton_SaveHS : SaveHighscoreButton
    {
        GameScreen gameScreen;
        SaveHighscoreScreen highscoreScreen;

        public PurhcaseButton_SaveHS(Vector2 coords, GameScreen gameScreen, SaveHighscoreScreen highscoreScreen)
            : base(coords, Game.Content.Load<Texture2D>("Game/PurchaseCard"))
        {
            this.gameScreen = gameScreen;
            this.highscoreScreen = highscoreScreen;
        }

        public override void Clicked()
        {
            // Starts the purchase before the base click sound plays.
            PurchaseManager.PurchaseGame();
            base.Clicked();
        }
    }
}
