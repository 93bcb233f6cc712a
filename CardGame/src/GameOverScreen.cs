/*
 * Runs the game-over sequence as a self-updating overlay. Show pauses the game screen, stops the
 * music, resets every sprite, curve and post-process effect to its starting state, and adds the
 * timed event schedular that drives the sequence. That sequence fades out black, animates the
 * skull and camera, swaps the skull for the game-over text, brings in the continue prompt and
 * finally turns on input. Pressing A calls Hide, which halts the intro schedular and starts the
 * exit schedular. The exit path ends in FullyHideScreen, which releases the game screen, returns
 * to the main menu and removes this component.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PixelBurst_Core;

namespace CardGame
{
    public partial class GameOverScreen : PBComponent
    {
        #region -Variables

        // Other Variables
        GameScreen gameScreen;
        // Input Handling
        InputManager input;
        SoundManager sound;
        // Main 
        TextEffect gameOverText;

        // Cutouts
        CutOutAnimation skullAnimation;
        Sprite skull;
        Sprite jaw;
        CutOutSegment skullSegment;
        CutOutSegment jawSegment;
        EventSchedular eventSchedular;
        MotionScriptPlayer cameraPlayer;
        PBCurvePlayer skullPlayer;

        // Color Adjust
        ColorAdjust colorAdjust;
        ColorInvert colorInvert;
        Noise noise;	
        PBCurvePlayer saturationIntensityCurve;
        PBCurvePlayer contrastIntensityCurve;
        PBCurvePlayer exitCurve;

        // White / Black screens
        Sprite black;
        Sprite white;
        ColorCurvePlayer blackFade;
        ColorCurvePlayer whiteFade;

        // Back Button.
        bool isInputEnabled;
        Sprite aButton;
        Sprite aButtonBackgroundShine;
        Sprite continueText;
        Sprite continueBackground;
        ColorCurvePlayer textIn;
        ColorCurvePlayer textOut;
        ColorCurvePlayer textBackgroundUndulate;
        ColorCurvePlayer shineBackgroundUndulate;
        MotionScriptPlayer textScriptPlayer;
        EventSchedular aButtonClickedEventSchedular;

        // Background Particles.
        DynamicParticleSystem systemTop;

        //
        bool isScreenShowing = false;
        /// <summary>
        /// Read-only flag that is true from Show until FullyHideScreen clears it.
        /// </summary>
        public bool IsScreenShowing 
        {
            get
            {
                return isScreenShowing;
            }
        }
        #endregion

        public GameOverScreen(GameScreen gameScreen)
        {
            // Constantly updates even through Hitlag.
            IsLayerIndependent = true;
            // The particle system uses 1501 for both orders, one step after this screen's 1500.
            DrawOrder = 1500;
            UpdateOrder = 1500;

            this.gameScreen = gameScreen;
            // Various Gloabl Managers.
            input = InputManager.GetInputManager();
            sound = SoundManager.GetSoundManager();
            colorAdjust = (ColorAdjust)Game.Services.GetService(typeof(ColorAdjust));
            noise = (Noise)World.PostProcessEffects.GetEffect("Noise");

            #region -KeyIcons
            aButton = new Sprite();
            aButton.LoadTexture("Controller Images/xboxControllerButtonA");
            aButton.CenterOrigin();
            // The button sits 85 pixels left of screen centre and the continue text sits 105
            // pixels right of it, so the two read as one centred prompt.
            aButton.Coords = (World.WorldProperties.DesiredResolution / 2f) - new Vector2(85, 0);
            aButton.Scale = new Vector2(0.75f);

            // The clone keeps the button's origin, position and scale until they are overridden.
            // The shine is scaled to 0.79 against the button's 0.75, so it shows as a slightly
            // larger additive glow behind the button.
            aButtonBackgroundShine = (Sprite)aButton.Clone();
            aButtonBackgroundShine.LoadTexture("Menu/GameOver Screen/AButtonBackground2");
            aButtonBackgroundShine.Scale = new Vector2(0.79f);
            aButtonBackgroundShine.BlendMode = SpriteBlendMode.Additive;

            continueText = new Sprite();
            continueText.LoadTexture("Menu/GameOver Screen/ContinueText");
            continueText.CenterOrigin();
            continueText.Coords = (World.WorldProperties.DesiredResolution / 2f) + new Vector2(105, 0);
            #endregion

            #region -Main
            // Game Over Text.
            SpriteFont font = GameFonts.GetFont("Euphorigenic_Regular");
            string textStr = "The world has fallen into the dominion of the wicked...";
            Text text = new Text(textStr, font, Vector2.Zero, Vector2.One, 0, Color.TransparentWhite);
            // Half the measured string size, so scale and motion keys act around the centre of the
            // text.
            text.Origin = font.MeasureString(textStr) / 2f;
            // The point a quarter of the way down the screen at its horizontal centre, shifted
            // back by half the text size.
            text.Coords = World.WorldProperties.GetPixelCoord(0.5f, 0.25f) - text.Origin;
            text.BlendMode = SpriteBlendMode.Additive;

            ColorCurve textFadeIn = new ColorCurve();
            textFadeIn.AddColorKey(Color.TransparentWhite, 0);
            // Alpha rises from transparent to opaque over the first 350 ms and then holds opaque
            // through the 550 ms key.
            textFadeIn.AddColorKey(Color.White, 350);
            textFadeIn.AddColorKey(new Color(Color.White, 255), 550);

            ColorCurve textFadeOut = new ColorCurve();
            textFadeOut.AddColorKey(Color.White, 0);
            textFadeOut.AddColorKey(Color.TransparentWhite, 350);

            ColorCurve textIdle = new ColorCurve();
            textIdle.AddColorKey(new Color(Color.White, 255), 0);

            MotionScript textScaleScript = new MotionScript();
            // Each letter starts at 1.1 scale and settles to 1 over 1000 ms. The same script is
            // passed for both the in and out motion below.
            textScaleScript.AddKey(0, Vector2.Zero, 0, new Vector2(1.1f));
            textScaleScript.AddKey(1000, Vector2.Zero, 0, new Vector2(1));

            MotionScript textIdleMotion = new MotionScript();
            // Idle drift of 0, then -5, then +10, then back to 0 pixels horizontally, over a 4000
            // ms loop span.
            textIdleMotion.AddKey(0, new Vector2(0, 0), 0, Vector2.One);
            textIdleMotion.AddKey(1000, new Vector2(-5, 0), 0, Vector2.One);
            textIdleMotion.AddKey(3000, new Vector2(10, 0), 0, Vector2.One);
            textIdleMotion.AddKey(4000, new Vector2(0, 0), 0, Vector2.One);

            gameOverText = new TextEffect(text, textFadeIn, textFadeOut, textIdle, textScaleScript, textScaleScript, textIdleMotion, TextEffect.SplitType.All, 0, 25f, 25f);

            // Continue Background.
            continueBackground = new Sprite();
            continueBackground.LoadTexture("Menu/GameOver Screen/ContinueTextBackground");
            continueBackground.CenterOrigin();
            continueBackground.Coords = continueText.Coords;

            // Skull.
            skull = new Sprite();
            skull.LoadTexture("Menu/GameOver Screen/Skull_Head");
            skull.CenterOrigin();
            skull.DrawOrder = 1;
            skull.UpdateOrder = 1;

            // Jaw.
            jaw = new Sprite();
            jaw.LoadTexture("Menu/GameOver Screen/Skull_Jaw");
            // The origin is at the top centre, so the jaw hangs from its upper edge. Width / 2 is
            // integer division, so a 101-pixel-wide texture gives 50.
            jaw.Origin = new Vector2(jaw.Texture.Width / 2, 0);
            jaw.DrawOrder = 0;
            jaw.UpdateOrder = 0;

            // CutOut Segments
            skullSegment = new CutOutSegment(skull, "Skull");
            jawSegment = new CutOutSegment(jaw, "Jaw");
            jawSegment.Translate(new Vector2(0, 100));
            // The skull is placed 100 pixels above screen centre. The jaw's own translation is 100
            // pixels down.
            skullSegment.Translate(World.WorldProperties.DesiredResolution / 2f - new Vector2(0, 100));

            MotionScript jawScript = new MotionScript();
            // The jaw offset closes from 140 to 135 pixels over 10 seconds. The player is paused
            // here and only starts when BackgroundApp resets and plays it.
            jawScript.AddKey(0, new Vector2(0, 140), 0, Vector2.One);
            jawScript.AddKey(10000, new Vector2(0, 135), 0, Vector2.One);

            // CutOut Animation.
            jawSegment.motionScipt = new MotionScriptPlayer(jawScript);
            jawSegment.motionScipt.Pause();

            skullAnimation = new CutOutAnimation();
            skullAnimation.AddSegment(skullSegment);
            skullAnimation.AddSegment(jawSegment);
            skullAnimation.Tack(jawSegment, skullSegment);
            skullAnimation.DrawOrder = 3500;
            skullAnimation.UpdateOrder = 3500;
            

            // Fade Screens.
            Texture2D texture = new Texture2D(Game.GraphicsDevice, 1, 1);
            texture.SetData(new[] { Color.White });

            black = new Sprite();
            black.Texture = texture;
            black.Color = Color.Black;
            black.UseRectScale = true;
            black.RectangleCoords = new Rectangle(0, 0, (int)World.WorldProperties.ScreenResolution.X, (int)World.WorldProperties.ScreenResolution.Y);

            white = new Sprite();
            white.Texture = texture;
            // White starts fully transparent so it is invisible until FlashWhite and the white
            // fade change its colour.
            white.Color = Color.TransparentWhite;
            white.UseRectScale = true;
            white.RectangleCoords = new Rectangle(0, 0, (int)World.WorldProperties.ScreenResolution.X, (int)World.WorldProperties.ScreenResolution.Y);
            white.IsLayerIndependent = true;
            #endregion

            #region ParticleParameters and Background Particles.
            // Particles.
            ParticleParameters topParam = new ParticleParameters()
            {
                startScale = Vector2.Zero,
                scaleVariance = new Vector2(0.35f),
                endScale = new Vector2(2.5f),
                lifeTime = 1400f,
                lifetimeVariance = 400f,
                Blending = ParticleParameters.BlendType.Additive,
                Texture = Game.Content.Load<Texture2D>("Menu/Tutorial/TutorialBackgroundParticle"),
                speed = 0.25f,
                speedVariance = 3.75f,
                startColor = Color.White,
                endColor = Color.White,
            };

            // Setup particle system.
            systemTop = new DynamicParticleSystem(5000, Vector2.Zero, 0, 360, 0, ref topParam, DynamicParticleSystem.Priority.Normal);
            systemTop.IsLayerIndependent = true;
            systemTop.DrawOrder = 1501;
            systemTop.UpdateOrder = 1501;
            // Particles are bounded to the full screen resolution rectangle.
            systemTop.SetParticleBounds(new Rectangle(0, 0, (int)World.WorldProperties.ScreenResolution.X, (int)World.WorldProperties.ScreenResolution.Y));
            #endregion

            // Setup all the curves for animating.
            SetUpCurves();
        }

        #region Show / Hide controls.
        /// <summary>
        /// Shows the game over screen and do all actions associated with it.
        /// </summary>
        public void Show()
        {
            // Stats are counted and saved before anything visual happens, so every showing is
            // recorded even if the sequence is later cut short.
            StatsManager.IncrementGameOverCount();
            StatsManager.WriteStatsToDisk();

            // Paired with ReleaseHold in FullyHideScreen; the hold lasts for the whole time the
            // screen is showing.
            gameScreen.RequestHold();

            sound.StopAllInstancesOf("Horror Music", AudioStopOptions.Immediate);
            sound.StopAllInstancesOf("Game Music", AudioStopOptions.Immediate);
            sound.PlaySound("BlackFlash");
            sound.PlaySound("ReverseMetal");

            isScreenShowing = true;
            isInputEnabled = false;
            // All four prompt sprites start transparent because UpdateCurves only writes their
            // colours once the matching curves are playing.
            aButton.Color = Color.TransparentWhite;
            aButtonBackgroundShine.Color = Color.TransparentWhite;
            continueText.Color = Color.TransparentWhite;
            continueBackground.Color = Color.TransparentWhite;

            gameScreen.GetElementManager.HideWarningScreen();

            // Reset the Skull Animation.
            skullAnimation.Scale(Vector2.One);
            // The skull is reset to scale 1 and added to the level, but it stays disabled and
            // hidden until BackgroundApp turns it on.
            skullAnimation.AddToLevel(0, 0);
            skullAnimation.Enabled = false;
            skullAnimation.Visible = false;

            // Reset the text details.
            textIn.Reset();
            textIn.Visible = false;
            textIn.Enabled = false;
            textBackgroundUndulate.Reset();
            textBackgroundUndulate.Pause();
            shineBackgroundUndulate.Reset();
            shineBackgroundUndulate.Pause();

            // DoFade in the start.
            blackFade.AddToLevel(0, 0);
            blackFade.Reset();
            blackFade.Play();

            // Reset Post process Effects.
            exitCurve.Reset();
            exitCurve.Pause();

            saturationIntensityCurve.Reset();
            saturationIntensityCurve.Play();

            contrastIntensityCurve.Reset();
            contrastIntensityCurve.Play();

            // Removing the exit schedular here keeps a leftover exit sequence from an earlier
            // showing from running during this one.
            aButtonClickedEventSchedular.RemoveFromWorld();

            // The intro schedular is rewound, unpaused and added again, because EnableInput
            // removed it at the end of the previous showing.
            eventSchedular.Reset();
            eventSchedular.IsPaused = false;
            eventSchedular.AddToLevel(0, 0);


            skullPlayer.AddToLevel(0, 0);

            gameOverText.Visible = false;
            gameOverText.Enabled = false;

            // Clears any white overlay left by an earlier FlashWhite before the sequence restarts.
            white.RemoveFromWorld();

            // Adding the screen itself comes last, after every part has been reset, so its first
            // Update sees a consistent starting state.
            AddToLevel(0, 0);
        }

        /// <summary>
        /// This is from the event schedular. Will show the game over text.
        /// </summary>
        void ShowGameOverText()
        {
            sound.PlaySound("DarkWhisper");

            // Clears the camera script player that BackgroundApp installed, so the camera stops
            // moving before the text appears.
            Camera.ResetCamera();
            Camera.ScriptPlayer = null;
            gameOverText.Reset();
            gameOverText.Show();
        }

        /// <summary>
        /// This is from the event schedular, will show the continue button.
        /// </summary>
        void ShowContinueButton()
        {
            textIn.Reset();
            textIn.Play();

            // The prompt's fade-in, motion and both undulations are all rewound before they play,
            // so a second showing starts from the first key.
            textScriptPlayer.Reset();
            textScriptPlayer.Play();

            textBackgroundUndulate.Reset();
            textBackgroundUndulate.Play();

            shineBackgroundUndulate.Reset();
            shineBackgroundUndulate.Play();
        }

        /// <summary>
        /// The 'A' button is pressed, set off all the required events to exit(to main menu) or resume game.
        /// </summary>
        protected void Hide()
        {
            // Starts the exit sequence, which runs on its own schedular, separate from the intro.
            aButtonClickedEventSchedular.Reset();
            aButtonClickedEventSchedular.IsPaused = false;
            aButtonClickedEventSchedular.AddToLevel(0, 0);

            // Fades the "HorrorMusic" volume to 0 over 6000 ms instead of stopping it at once.
            sound.FadeVariable("HorrorMusic", 0f, 6000, "Volume");

            // Pausing the intro schedular keeps any intro events that have not fired yet from
            // running during the exit.
            eventSchedular.IsPaused = true;
            skullPlayer.RemoveFromWorld();
            gameScreen.GetElementManager.HideWarningScreen();
            // Particles start emitting only on exit. ExitScreen freezes the system again and
            // DestroySystemTop removes it.
            systemTop.UnFreeze();
            systemTop.AddToLevel(0, 0);
        }

        /// <summary>
        /// This is from the event schedular.
        /// </summary>
        void FullyHideScreen()
        {
            // The hold is released before ExitToMainMenu, so the game screen is no longer held
            // when it handles the menu exit.
            gameScreen.ReleaseHold();

            skull.RemoveFromWorld();

            isScreenShowing = false;
            blackFade.RemoveFromWorld();
            gameScreen.ExitToMainMenu(false);

            // Removing itself last stops Update and Draw for this screen until the next Show adds
            // it again.
            RemoveFromWorld();
        }
        #endregion

        #region Updating Functions
        /// <summary>
        /// Update the input, so far there's no pressing back. 
        /// </summary>
        /// <param name="gameTime"></param>
        void UpdateInput(GameTime gameTime)
        {
            // Input counts only while the game window is active and EnableInput has set the flag.
            if(Game.IsActive)
            if (isInputEnabled && input.ButtonClicked(Buttons.A, PlayerIndex.One))
            {
                sound.PlaySound("GameOverButtonClicked");
                // The flag is cleared before Hide so that a second press cannot start the exit
                // sequence twice.
                isInputEnabled = false;
                Hide();
            }
        }

        /// <summary>
        /// Update all the curves for fading out text and fading in.
        /// </summary>
        /// <param name="gameTime"></param>
        void UpdateCurves(GameTime gameTime)
        {
            // Keeps track of time for the curves.
            textIn.Update(gameTime);
            textOut.Update(gameTime);
            textBackgroundUndulate.Update(gameTime);
            textScriptPlayer.Update(gameTime);

            // Update post process effect curve.
            saturationIntensityCurve.Update(gameTime);
            contrastIntensityCurve.Update(gameTime);

            // Update the curve for the shine background.
            shineBackgroundUndulate.Update(gameTime);

            // The order of these blocks sets which curve wins for each sprite. textIn sets the
            // prompt colours first. The shine undulation then overrides the shine sprite's colour,
            // and textOut, if playing, overrides both. continueText always copies aButton after
            // each write.
            if (!textIn.IsPaused)
            {
                aButton.Color = textIn.GetColor();
                aButtonBackgroundShine.Color = textIn.GetColor();
                continueText.Color = aButton.Color;
            }


            // Check to see whehter the shine background curve is playing, and update accordingly.
            if (!shineBackgroundUndulate.IsPaused)
            {
                aButtonBackgroundShine.Color = shineBackgroundUndulate.GetColor();
            }

            if (!textOut.IsPaused)
            {
                aButton.Color = textOut.GetColor();
                aButtonBackgroundShine.Color = textOut.GetColor();
                continueText.Color = aButton.Color;
            }

            if (!textBackgroundUndulate.IsPaused)
            {
                continueBackground.Color = textBackgroundUndulate.GetColor();
            }

            if (!textScriptPlayer.IsPaused)
            {
                // Moves the text by the script's pan, and the background follows, so the two stay
                // stacked.
                continueText.Coords = textScriptPlayer.GetPan();
                continueBackground.Coords = continueText.Coords;
            }

            // The contrast curve is only applied while the saturation curve plays. Brightness and
            // saturation share the same saturation value.
            if (!saturationIntensityCurve.IsPaused)
            {
                float temp = saturationIntensityCurve.Evaluate();

                colorAdjust.ContrastIntensity = contrastIntensityCurve.Evaluate();
                colorAdjust.BrightnessIntensity = temp;
                colorAdjust.SaturationIntensity = temp;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Input is read before the curves are advanced, so a press is handled in the same
            // frame it is detected.
            UpdateInput(gameTime);
            UpdateCurves(gameTime);
            gameOverText.Update(gameTime);
            base.Update(gameTime);
        }
        #endregion

        #region Drawing Functions
        public override void Draw(GameTime gameTime)
        {
            // Black out the background.
            Set3D();
            // Only the shine and continue background are drawn in this additive batch, between
            // Set3D and Unset3D. The button and text are drawn through their own Draw calls
            // afterwards.
            spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None);
            aButtonBackgroundShine.Draw(gameTime);
            continueBackground.Draw(gameTime);
            spriteBatch.End();
            Unset3D();
            aButton.Draw(gameTime);
            continueText.Draw(gameTime);

            // Shows the symbols on the screen.
            gameOverText.Draw(gameTime);
            // The black overlay is drawn after the prompt and text, so its alpha can cover them
            // while the fade runs.
            black.Draw(gameTime);
            base.Draw(gameTime);
        }
        #endregion

        #region Event Schedular Triggers

        void UpdateBlackFade()
        {
            // Copies the black fade curve's current colour onto the full-screen black sprite.
            black.Color = blackFade.GetColor();
        }

        void UpdateWhiteFade()
        {
            // Copies the white fade curve's current colour onto the full-screen white sprite.
            white.Color = whiteFade.GetColor();
        }

        void ShowGameOverTextAndHideSkull()
        {
            ShowGameOverText();
            skullAnimation.Visible = false;
            skullAnimation.Enabled = false;
        }

        void ScaleSkull()
        {
            // Applies a uniform scale to the whole cut-out, skull and jaw together. A curve value
            // of 1.2 gives Vector2(1.2, 1.2).
            skullAnimation.Scale(new Vector2(skullPlayer.Evaluate()));
        }

        void ApplyExitCurve()
        {
            // Applies one value to contrast, saturation and brightness alike.
            float temp = exitCurve.Evaluate();
            colorAdjust.ContrastIntensity = temp;
            colorAdjust.SaturationIntensity = temp;
            colorAdjust.BrightnessIntensity = temp;
        }

        void FlashWhite()
        {
            // Reset flashed.
            white.Color = Color.TransparentWhite;
            // The white sprite is made transparent again and re-added, then its fade curve is
            // rewound, played and added, so each flash starts from the first key.
            white.AddToLevel(0, 0);
            whiteFade.Reset();
            whiteFade.Play();
            whiteFade.AddToLevel(0, 0);
        }

        void ExitScreen()
        {
            exitCurve.Reset();
            exitCurve.Play();
            exitCurve.AddToLevel(0, 0);
            // The colour effect is set back to defaults right after the exit curve starts.
            // FullyHideScreen then hands control back to the game screen.
            colorAdjust.ResetToDefaults();
            systemTop.FreezeSystem();
            FullyHideScreen();
        }

        void StopHorrorMusic()
        {
            // Stops "HorrorMusic" immediately, after Hide has already started fading its volume.
            sound.StopAllInstancesOf("HorrorMusic", AudioStopOptions.Immediate);
        }

        void DestroySystemTop()
        {
            // Final teardown of the particles that Hide unfroze and ExitScreen froze.
            systemTop.RemoveFromWorld();
        }

        void RemoveWhiteFade()
        {
            // Both the curve and the sprite are taken out, so no white overlay is left drawn or
            // updated.
            whiteFade.RemoveFromWorld();
            white.RemoveFromWorld();
        }

        void BackgroundApp()
        {
            sound.PlaySound("HorrorMusic");
            sound.PlaySound("GameOverClang");

            // Move Foward.
            Camera.Zoom = 0.8f;
            Camera.ScriptPlayer = cameraPlayer;
            Camera.ScriptPlayer.Reset();
            Camera.ScriptPlayer.Play();

            // The jaw motion, skull visibility and skull scale curve all start together here, so
            // the jaw closing lines up with the skull's scaling.
            jawSegment.motionScipt.Reset();
            jawSegment.motionScipt.Play();

            skullAnimation.Visible = true;
            skullAnimation.Enabled = true;

            skullPlayer.Reset();
            skullPlayer.Play();
        }
        #endregion

        #region Timed Events
        /// <summary>
        /// Shows the continue button.
        /// </summary>
        void ShowContinuePrompt()
        {
            ShowContinueButton();
        }

        void EnableInput()
        {
            // From here on, A presses reach Hide through UpdateInput.
            isInputEnabled = true;

            // Stop the event schedular.
            eventSchedular.Reset();
            eventSchedular.IsPaused = true;
            eventSchedular.RemoveFromWorld();
        }
        #endregion
    }
}
