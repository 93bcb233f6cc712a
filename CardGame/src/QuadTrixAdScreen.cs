/*
 * Plays an in-game advertisement video inside a framed player, with a B-button "Return" prompt
 * that grows in on a spring. Show enables the screen, fades a sound variable and the music out and
 * adds the screen to the world. DisplayScreen resets the prompt and starts the playback timer and
 * the text fade. The one playBackTimer serves as a small sequence: 2000 ms in, it calls Play; Play
 * re-arms it to call Stop after the video length plus 100 ms; Stop re-arms it to switch to the
 * main menu 500 ms later. Hide restores the timer's first stage. Before drawing, PreDraw renders
 * the frame, the prompt and the current video frame into backgroundTarget, and Draw blits that
 * texture. Pressing B while the menu is enabled returns to the main menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CardGame
{
    public class QuadTrixAdScreen : DidgeryScreen
    {
        #region Purpose
        PixelBurst_Core.InputManager input;
        Sprite backgroundMenu;
        HarmonicSpring bButtonSpring;
        Sprite bButton;
        ColorCurvePlayer returnTextColorCurve;

        Video video;
        VideoPlayer videoPlayer;
        Vector2 playLoc;

        Vector2[] springForces;

        Timer playBackTimer;
        bool isTransitioningIn;

        Text returnText;
        #endregion

        Texture2D tex;

        /// <summary>
        /// Used as a velocity: spring output is accumulated here and added to the button's scale
        /// every frame.
        /// </summary>
        Vector2 bButtonAcceleration;


        public QuadTrixAdScreen() : base(0)
        {
            Game curGame = PBComponent.Game;
            this.Enabled = false;
            this.Visible = false;
            input = InputManager.GetInputManager();
            Vector2 center;

            // The center of the back buffer, in pixels.
            center.X = curGame.GraphicsDevice.PresentationParameters.BackBufferWidth / 2;
            center.Y = curGame.GraphicsDevice.PresentationParameters.BackBufferHeight / 2;


            backgroundMenu = new Sprite();
            backgroundMenu.Texture = curGame.Content.Load<Texture2D>("QuadTrix Ad/QuadTrixVideoPlayer");
            backgroundMenu.Origin = new Vector2(backgroundMenu.Texture.Width / 2, backgroundMenu.Texture.Height / 2);
            backgroundMenu.Coords = center;
            backgroundMenu.Scale = Vector2.One;


            SetUpColorCurves();

            bButton = new Sprite();
            bButton.Texture = curGame.Content.Load<Texture2D>("Controller Images/xboxControllerButtonB");
            bButton.Origin = new Vector2(bButton.Texture.Width / 2, bButton.Texture.Height / 2);
            // With the origin at half size and the coordinates at the center, Coords + Origin is
            // the frame's bottom-right corner; the button sits 30 px left of it and 85 px above
            // it.
            bButton.Coords = backgroundMenu.Coords + backgroundMenu.Origin - new Vector2(30, 85);

            returnText = new Text("Return", GameFonts.GetFont("PrimerPrint_Small"), Vector2.Zero, Vector2.One,0,Color.TransparentBlack);
            // The text is right-aligned to the button: its left edge is the button's x minus the
            // text width minus half the button's width.
            returnText.Coords = bButton.Coords - new Vector2(returnText.Font.MeasureString(returnText.TextString).X + bButton.Origin.X, 0);
            returnText.Origin = new Vector2(0, returnText.Font.MeasureString(returnText.TextString).Y / 2);
            // The text has zero scale, so it stays invisible until Update sets it to one during
            // the transition.
            returnText.Scale = Vector2.Zero;

            springForces = new Vector2[2];
            bButtonSpring = new HarmonicSpring();
            bButtonSpring.mass = 1;
            bButtonSpring.SpringStiffness = 1.75f;

            video = curGame.Content.Load<Video>("QuadTrix Ad/InGameAdvertising");
            videoPlayer = new VideoPlayer();
            // The top-left position that centers the video in the frame, moved 25 px down. For
            // example, a 640x360 video in a frame centered at (640,360) starts at (320,205).
            playLoc = backgroundMenu.Coords - new  Vector2(video.Width, video.Height) / 2;
            playLoc.Y += 25;

            playBackTimer = new Timer(2000, Play);
            // Paused until DisplayScreen resumes it, so the 2000 ms lead-in is counted from when
            // the screen is displayed.
            playBackTimer.Pause();

            // PreDraw is registered to render the off-screen texture that Draw uses.
            PreResolver.AddMethod(PreDraw);
        }

        public override void Show()
        {
            this.Enabled = true;
            this.Visible = true;
            // This sound variable's volume fades to 0 over 1500 ms, and the music fades over 2000
            // ms, so the video plays without other audio.
            SoundManager.GetSoundManager().FadeVariable("VelnovikChant", 0.0f, 1500f, "Volume");
            this.IsLayerIndependent = true;
            VolumeManager.FadeMusicVolume(0f, 2000f);
            DrawOrder = 5000;
            UpdateOrder = DrawOrder;
            AddToWorld();
            base.Show();
        }

        private void Play()
        {
            videoPlayer.Play(video);
            playBackTimer.Reset();
            // The second stage waits for the video's length plus 100 ms, then calls Stop; a 30 s
            // video gives 30100 ms.
            playBackTimer.TimeLimit = (float)video.Duration.TotalMilliseconds + 100f;
            playBackTimer.RingingEvent = Stop;
        }

        private void Stop()
        {
            videoPlayer.Stop();
            playBackTimer.Reset();
            // The third stage waits 500 ms after the video ends, then leaves for the main menu.
            playBackTimer.TimeLimit = 500f;
            playBackTimer.RingingEvent = delegate 
            {
                MenuManager.SwitchScreen(typeof(MainMenuScreen));
            };
        }

        private void SetUpColorCurves()
        {
            ColorCurve curve = new ColorCurve();

            curve = new ColorCurve();
            // The return text fades from transparent to opaque black over 850 ms; the curve stays
            // paused until DisplayScreen plays it.
            curve.AddColorKey(Color.TransparentBlack, 0);
            curve.AddColorKey(Color.Black, 850);
            returnTextColorCurve = new ColorCurvePlayer(curve);
            returnTextColorCurve.Pause();
        }
        internal override void DisplayScreen()
        {
            returnText.Color = Color.TransparentBlack;
            // The button starts at zero scale so the spring can grow it toward 0.45.
            bButton.Scale = Vector2.Zero;
            bButton.Color = Color.White;

            isTransitioningIn = true;
            playBackTimer.Resume();
            returnTextColorCurve.Play();
            base.DisplayScreen();
        }


        public override void Hide()
        {
            // Music returns to its maximum allowed volume over 2000 ms, undoing the fade from
            // Show.
            VolumeManager.FadeMusicVolume(VolumeManager.MaxAllowedMusicVolume, 2000);
            isTransitioningIn = false;
            // The timer goes back to its first stage (2000 ms, then Play) and is paused, so the
            // next display starts the same sequence again.
            playBackTimer.RingingEvent = Play;
            playBackTimer.TimeLimit = 2000;
            playBackTimer.Reset();
            playBackTimer.Pause();

            returnTextColorCurve.Reset();
            returnTextColorCurve.Pause();

            videoPlayer.Stop();
            base.Hide();
        }

        #region Transitioning
        public void TransitionOutCompleted()
        {
            this.Enabled = false;
            this.Visible = false;
        }
        #endregion

        #region Input

        void UpdateInput()
        {
            if (input.ButtonClicked(Buttons.B, PlayerIndex.One))
            {
                MenuManager.SwitchScreen(typeof(MainMenuScreen));
            }
        }
        #endregion



        public override void Update(GameTime gameTime)
        {
            if (IsMenuEnabled)
            {
                UpdateInput();
            }
            // The prompt only animates while the screen is transitioning in and the video is
            // actually playing.
            if (isTransitioningIn && videoPlayer.State == MediaState.Playing)
            {
                // The spring pulls the scale toward 0.45. Its first output force is divided by the
                // frame's milliseconds and accumulated into bButtonAcceleration, which is then
                // added to the scale.
                bButtonSpring.CalculateForce(bButton.Scale, new Vector2(0.45f), 1.2f, ref springForces);
                bButtonAcceleration += springForces[0] / gameTime.ElapsedGameTime.Milliseconds;
                bButton.Scale += bButtonAcceleration;

                returnTextColorCurve.Update(gameTime.ElapsedGameTime.Milliseconds);
                returnText.Scale = Vector2.One;
                // The RGB of the text stays unchanged and its alpha follows the color curve.
                returnText.Color = new Color(returnText.Color, returnTextColorCurve.GetAlpha());

            }
            returnText.Update(gameTime);
            bButton.Update(gameTime);
            base.Update(gameTime);
        }

        void PreDraw(GameTime gameTime)
        {
            if (!this.Visible)
                return;

            Set3D();
            // The whole screen is composed into backgroundTarget, cleared to transparent first, so
            // Draw can place and tint it as one texture.
            Game.GraphicsDevice.SetRenderTarget(0, backgroundTarget);
            Game.GraphicsDevice.Clear(ClearOptions.Target, Color.TransparentWhite, 0, 0);
            PBComponent.spriteBatch.Begin(SpriteBlendMode.AlphaBlend,SpriteSortMode.Deferred,SaveStateMode.None);

            backgroundMenu.Draw(gameTime);
            bButton.Draw(gameTime);
            returnText.Draw(gameTime);
            
            // A video frame is drawn only while the player reports Playing; otherwise the frame
            // shows empty.
            if(videoPlayer.State == MediaState.Playing)
            {
                PBComponent.spriteBatch.Draw(videoPlayer.GetTexture(), playLoc, Color.White);
            }
            
            PBComponent.spriteBatch.End();
            Unset3D();
            // The back buffer is restored before the target's texture is taken, so tex holds this
            // frame's composed image.
            Game.GraphicsDevice.SetRenderTarget(0, (RenderTarget2D)null);
            tex = backgroundTarget.GetTexture();

        }

        public override void Draw(GameTime gameTime)
        {
            // The composed texture is drawn centered on Coords and tinted with the menu color; tex
            // is only set by PreDraw, so PreDraw must run before the first Draw.
            spriteBatch.Draw(tex, Coords, null, GetMenuColor, 0.0f, new Vector2(tex.Width / 2, tex.Height / 2), Vector2.One,
                SpriteEffects.None, 0.0f);
            base.Draw(gameTime);
        }
    }
}
