/*
 * Runs the pause overlay: a background sprite that swings and fades in, three menu buttons that
 * appear one after another, and a menu that takes input once the entrance settles. Show starts
 * fade-in, rotation, staggered button reveal, desaturation, quieter music and a blur post-effect,
 * and Hide reverses each of these; when the fade-out completes the component disables itself.
 * Update advances the rotation and main fade players by elapsed milliseconds and applies whichever
 * are running to the background. The allowMenu flag gates input and is set when the bring-in
 * rotation or the post-instructions fade-in completes. ForceSelectInstructions only raises a flag,
 * which Update turns into a timed scripted walk to the instructions button.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using PixelBurst_Core;

namespace CardGame
{
    public class PauseScreen : PBComponent
    {
        InputManager input;

        Menu menu;

        Sprite background;

        /// <summary>
        /// fadeInCurve and fadeOutCurve are advanced in Update and applied to the background; the
        /// two instruction fades are not, and are instead added to the level while they run.
        /// </summary>
        ColorCurvePlayer fadeInCurve, fadeOutCurve,
                         instructionsFadeIn, instructionsFadeOut;

        /// <summary>
        /// All three rotate the background; Update applies each one that is not paused.
        /// </summary>
        MotionScriptPlayer bringInScript, bringOutScript;
        MotionScriptPlayer idleScript;

        GaussianBlur blur;

        /// <summary>
        /// Cleared on Hide and when B or Back is pressed, so no menu input is read while the screen
        /// is animating.
        /// </summary>
        internal bool allowMenu;

        /// <summary>
        /// Captured in Show and faded back to in Hide.
        /// </summary>
        float saturationBeforePause;

        SoundManager sound;

        GameScreen gameScreen;

        ResumeButton resumeButton;
        InstructionsButton instructionsButton;
        ExitGameButton exitGameButton;

        /// <summary>
        /// Each timer works through a chain by swapping its RingingEvent after each ring, so one
        /// timer handles all three buttons.
        /// </summary>
        Timer displayButtonTimer;
        Timer hideButtonTimer;

        EventSchedular forceSelectInstructionsSchedular;

        /// <summary>
        /// Set by ForceSelectInstructions and read in Update only while the menu is allowed.
        /// </summary>
        bool forceSelectInstructions;

        public PauseScreen(GameScreen gameScreen)
            : base()
        {
            // Hidden and inert until Show is called.
            Enabled = false;
            Visible = false;

            allowMenu = false;

            this.gameScreen = gameScreen;

            sound = SoundManager.GetSoundManager();

            input = InputManager.GetInputManager();

            background = new Sprite();
            background.Texture = Game.Content.Load<Texture2D>("Menu/Pause Screen/PauseScreen");
            // The origin is the bottom centre of the texture, so the rotations applied in Update
            // swing the sprite about that point.
            background.Origin = new Vector2(background.Texture.Width / 2, background.Texture.Height);
            background.Coords = new Vector2(World.WorldProperties.DesiredResolution.X * 0.85f,
                                            World.WorldProperties.DesiredResolution.Y * 0.5f);
            
            SetUpCurves();

            // Button positions are offsets from 55% of the screen width and from the background's
            // vertical position.
            float xPos = World.WorldProperties.DesiredResolution.X * 0.55f;

            resumeButton = new ResumeButton(new Vector2(xPos - 35, background.Coords.Y + 85), this, gameScreen);
            instructionsButton = new InstructionsButton(new Vector2(xPos + 120, background.Coords.Y + 30 + 135), this, gameScreen);
            instructionsButton.DrawOrder = resumeButton.DrawOrder + 1;

            exitGameButton = new ExitGameButton(new Vector2(xPos - 10, background.Coords.Y + 100 + 135), this, gameScreen);

            menu = new Menu();
            menu.AddItem(resumeButton);
            menu.AddItem(instructionsButton);
            menu.AddItem(exitGameButton);


            // Paused until Show; 125 is the gap between successive button reveals.
            displayButtonTimer = new Timer(125, DisplayResume);
            displayButtonTimer.Pause();

            // Created with a zero limit; HideResume and HideInstructions set it to 125, and it
            // keeps that value for later hides.
            hideButtonTimer = new Timer(0, HideResume);
            hideButtonTimer.Pause();

            blur = new GaussianBlur();
            
            IsLayerIndependent = true;
            AddToLevel(0, 0);

            DrawOrder = 35000;



            // The three steps fire at offsets 500, 1550 and 2000: move the selection down from
            // Resume to Instructions, click Instructions, then move back up. The last step resets
            // the scheduler and removes it from the world, so Update can add it again the next
            // time it is forced.
            forceSelectInstructionsSchedular = new EventSchedular();
            forceSelectInstructionsSchedular.Schedule(() => 
            {
                menu.MenuList.MoveSelectionDown();
            }, 500);

            forceSelectInstructionsSchedular.Schedule(() =>
            {
                instructionsButton.Clicked();
            }, 500 + 1050);

            forceSelectInstructionsSchedular.Schedule(() =>
            {
                menu.MenuList.MoveSelectionUp();
                forceSelectInstructionsSchedular.Reset();
                forceSelectInstructionsSchedular.RemoveFromWorld();
            }, 500 + 1050 + 450);
        }

        private void DisplayResume()
        {
            resumeButton.Show();

            // Resetting before swapping the event restarts the 125 countdown, so after Show the
            // buttons appear at 125, 250 and 375.
            displayButtonTimer.Reset();
            displayButtonTimer.RingingEvent = DisplayInstructions;
        }

        private void DisplayInstructions()
        {
            instructionsButton.Show();

            displayButtonTimer.Reset();
            displayButtonTimer.RingingEvent = DisplayExit;
        }

        private void DisplayExit()
        {
            exitGameButton.Show();

            displayButtonTimer.Reset();
            // Pausing ends the chain; Show sets RingingEvent back to DisplayResume before
            // resuming.
            displayButtonTimer.Pause();
        }


        private void HideResume()
        {
            resumeButton.Hide();

            hideButtonTimer.TimeLimit = 125;
            hideButtonTimer.Reset();
            hideButtonTimer.RingingEvent = HideInstructions;
        }

        private void HideInstructions()
        {
            instructionsButton.Hide();

            hideButtonTimer.TimeLimit = 125;
            hideButtonTimer.Reset();
            hideButtonTimer.RingingEvent = HideExit;
        }

        private void HideExit()
        {
            exitGameButton.Hide();

            hideButtonTimer.Reset();
            hideButtonTimer.Pause();
        }

        private void SetUpCurves()
        {
            ColorCurve cc = new ColorCurve();
            // Transparent to opaque over 250.
            cc.AddColorKey(Color.TransparentWhite, 0);
            cc.AddColorKey(Color.White, 250);

            fadeInCurve = new ColorCurvePlayer(cc);
            fadeInCurve.Pause();
            // Sets exact White at completion rather than relying on the last evaluated curve
            // colour.
            fadeInCurve.ScriptCompletedEvent += () =>
                {
                    background.Color = Color.White; 
                };

            cc = new ColorCurve();
            // Holds opaque until 150, then fades out by 250; completion calls HideScreen.
            cc.AddColorKey(Color.White, 0);
            cc.AddColorKey(Color.White, 150);
            cc.AddColorKey(Color.TransparentWhite, 250f);

            fadeOutCurve = new ColorCurvePlayer(cc);
            fadeOutCurve.Pause();
            fadeOutCurve.ScriptCompletedEvent += HideScreen;

            cc = new ColorCurve();
            cc.AddColorKey(Color.TransparentWhite, 0);
            cc.AddColorKey(Color.White, 250);

            instructionsFadeIn = new ColorCurvePlayer(cc);
            instructionsFadeIn.Pause();
            // Copies the background's alpha to all three buttons so they fade together with the
            // background.
            instructionsFadeIn.EvaluateAction = () =>
                {
                    background.Color = instructionsFadeIn.GetColor();

                    resumeButton.SetAlphaColor(background.Color.A);
                    instructionsButton.SetAlphaColor(background.Color.A);
                    exitGameButton.SetAlphaColor(background.Color.A);
                };

            // Re-enables menu input and takes the player back out of the world after
            // FadeInAfterInstructions added it.
            instructionsFadeIn.ScriptCompletedEvent += () =>
                {
                    allowMenu = true;
                    instructionsFadeIn.RemoveFromWorld();
                };

            cc = new ColorCurve();
            cc.AddColorKey(Color.White, 0);
            cc.AddColorKey(Color.TransparentWhite, 250);

            instructionsFadeOut = new ColorCurvePlayer(cc);
            instructionsFadeOut.Pause();
            instructionsFadeOut.EvaluateAction = () =>
                {
                    background.Color = instructionsFadeOut.GetColor();

                    resumeButton.SetAlphaColor(background.Color.A);
                    instructionsButton.SetAlphaColor(background.Color.A);
                    exitGameButton.SetAlphaColor(background.Color.A);
                };
            instructionsFadeOut.ScriptCompletedEvent += () =>
                {
                    instructionsFadeOut.RemoveFromWorld();
                };


            // Swings from 0 past -82 at 200 and settles at -76 at 400, the rest angle that the
            // idle and bring-out scripts start from.
            MotionScript ms = new MotionScript();
            ms.AddKey(0, Vector2.Zero, 0, Vector2.One);
            ms.AddKey(200, Vector2.Zero, -82, Vector2.One);
            ms.AddKey(400, Vector2.Zero, -76, Vector2.One);

            bringInScript = new MotionScriptPlayer(ms);
            bringInScript.Pause();
            // Input is allowed only once the swing-in finishes, and the idle sway then starts.
            bringInScript.ScriptCompletedEvent += AllowMenuInteraction;

            ms = new MotionScript();
            // Swings from the rest angle of -76 to 5 over 250.
            ms.AddKey(0, Vector2.Zero, -76, Vector2.One);
            ms.AddKey(250, Vector2.Zero, 5, Vector2.One);

            bringOutScript = new MotionScriptPlayer(ms);
            bringOutScript.Pause();

            Spring spring = new Spring(0, 0.75f);

            ms = new MotionScript();
            // Sways between -75 and -77 over 18000, starting and ending at -76 so repeated plays
            // join without a jump.
            ms.AddKey(0, Vector2.Zero, -76, Vector2.One);
            ms.AddKey(3000, Vector2.Zero, -75, Vector2.One);
            ms.AddKey(9000, Vector2.Zero, -77, Vector2.One);
            ms.AddKey(15000, Vector2.Zero, -75, Vector2.One);
            ms.AddKey(18000, Vector2.Zero, -76, Vector2.One);

            idleScript = new MotionScriptPlayer(ms, spring);
            idleScript.PlayCount = -1;
            idleScript.Pause();
        }

        private void AllowMenuInteraction()
        {
            allowMenu = true;

            idleScript.Reset();
            idleScript.Play();
        }

        public void Show()
        {
            // Read before the saturation fade below changes it.
            saturationBeforePause = World.PostProcessEffects.GetEffect<ColorAdjust>().SaturationIntensity;

            sound.PlaySound("Woosh");

            Enabled = true;
            Visible = true;

            // Clears any forced selection requested during an earlier pause.
            forceSelectInstructions = false;

            // Pausing the opposite fade and rotation lets a Show that arrives during a hide take
            // over, since Update applies every player that is not paused.
            fadeOutCurve.Pause();

            fadeInCurve.Reset();
            fadeInCurve.Play();

            bringOutScript.Pause();

            bringInScript.Reset();
            bringInScript.Play();

            displayButtonTimer.RingingEvent = DisplayResume;
            displayButtonTimer.Reset();
            displayButtonTimer.Resume();

            // Point.Zero selects Resume, the first item added; the forced sequence relies on this
            // start to reach Instructions with one move down.
            menu.SelectAt(Point.Zero);

            // Saturation is only lowered, never raised: a scene already below 0.5 stays as it is.
            if (ColorManager.ColorAdjust.SaturationIntensity >= 0.5f)
            {
                ColorManager.FadeSaturation(0.5f, 500);
            }

            // Music drops to a quarter of the allowed maximum over 1500.
            VolumeManager.FadeMusicVolume(VolumeManager.MaxAllowedMusicVolume / 4, 1500);

            World.PostProcessEffects.AddEffect(blur);
        }

        public void Hide()
        {
            sound.PlaySound("Woosh");

            // Blocks input for the whole exit animation.
            allowMenu = false;

            fadeInCurve.Pause();

            fadeOutCurve.Reset();
            fadeOutCurve.Play();

            bringInScript.Pause();

            bringOutScript.Reset();
            bringOutScript.Play();

            // Stops the reveal chain in case Hide comes before all three buttons are shown.
            displayButtonTimer.Reset();
            displayButtonTimer.Pause();

            hideButtonTimer.RingingEvent = HideResume;
            hideButtonTimer.Reset();
            hideButtonTimer.Resume();

            // Reset returns the sway to its start so the next AllowMenuInteraction begins from
            // -76.
            idleScript.Pause();
            idleScript.Reset();

            ColorManager.FadeSaturation(saturationBeforePause, 500);
            World.PostProcessEffects.RemoveEffect(blur);

            VolumeManager.FadeMusicVolume(VolumeManager.MaxAllowedMusicVolume, 2000);
        }

        /// <summary>
        /// Simulates a key press that will automatically navigate the user to view instructions
        /// </summary>
        public void ForceSelectInstructions()
        {
            forceSelectInstructions = true;
        }

        internal void FadeOutForInstructions()
        {
            instructionsFadeOut.Reset();
            instructionsFadeOut.Play();
            // Adding it to the level lets it update itself; its completion handler removes it
            // again.
            instructionsFadeOut.AddToLevel(0, 0);
        }

        internal void FadeInAfterInstructions()
        {
            instructionsFadeIn.Reset();
            instructionsFadeIn.Play();
            instructionsFadeIn.AddToLevel(0, 0);
        }

        private void HideScreen()
        {
            Visible = false;
            Enabled = false;
        }

        float time;
        
        public override void Update(GameTime gameTime)
        {
            time += gameTime.ElapsedGameTime.Milliseconds;

            // Players are advanced manually here, so they only move while this component is
            // enabled.
            bringInScript.Update(gameTime.ElapsedGameTime.Milliseconds);
            bringOutScript.Update(gameTime.ElapsedGameTime.Milliseconds);
            idleScript.Update(gameTime.ElapsedGameTime.Milliseconds);

            fadeInCurve.Update(gameTime.ElapsedGameTime.Milliseconds);
            fadeOutCurve.Update(gameTime.ElapsedGameTime.Milliseconds);
            
            if (!bringInScript.IsPaused)
            {
                background.Rotate(bringInScript.GetRotation());
            }

            if (!idleScript.IsPaused)
            {
                background.Rotate(idleScript.GetRotation());
            }

            if (!bringOutScript.IsPaused)
            {
                background.Rotate(bringOutScript.GetRotation());
            }

            if (!fadeInCurve.IsPaused) 
            {
                background.Color = fadeInCurve.GetColor();
            }

            if (!fadeOutCurve.IsPaused)
            {
                background.Color = fadeOutCurve.GetColor();
            }

            background.Update(gameTime);

            // Menu input is read only while the game window is active.
            if (Game.IsActive && allowMenu)
            {
                if (!forceSelectInstructions)
                {
                    menu.Update(gameTime);

                    if (input.ButtonClicked(Buttons.B, PlayerIndex.One) ||
                        input.ButtonClicked(Buttons.Back, PlayerIndex.One))
                    {
                        // Clearing allowMenu first stops a held or repeated press from clicking
                        // Resume again on later frames.
                        allowMenu = false;
                        resumeButton.Clicked();
                    }
                }
                else
                {
                    // Both flags are cleared so the scripted sequence starts once; unpausing and
                    // resetting make it run from offset 0 each time it is added.
                    allowMenu = false;
                    forceSelectInstructions = false;
                    forceSelectInstructionsSchedular.IsPaused = false;
                    forceSelectInstructionsSchedular.Reset();
                    forceSelectInstructionsSchedular.AddToLevel(0, 0);
                }
            }
            
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            background.Draw(gameTime);

            base.Draw(gameTime);
        }
    }
}
