/*
 * Drives an escalating danger warning made of a pulsing screen-edge sprite, a bloom flash,
 * heartbeat and alert sounds, controller vibration, and dark cloud particles drawn around the
 * screen edges. Callers raise and lower a warning level held between 0 and 4. Level 1 resumes a
 * timer that calls PlayWarning and starts a chain of color players. Level 2 adds a heartbeat sound
 * and springs the cloud alpha toward 1. PreDraw renders the particles into a small render target,
 * and Draw stretches that texture over all four screen edges.
 */
using Microsoft.Xna.Framework;
using PixelBurst_Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

namespace CardGame
{
    public class WarningScreen : PBComponent
    {
        private GameScreen gameScreen;
        private SoundManager sound;
        private InputManager input;
        private Bloom bloom;

        private Sprite warningEdges;
        private Timer playWarningTimer;

        private ColorCurvePlayer fadePlayer;
        private ColorCurvePlayer warningTextFadeIn;
        private ColorCurvePlayer warningTextFadeOut;
        private ColorCurvePlayer warningTextUndulate;
        private GenericScriptPlayer bloomPlayer;

        private DynamicParticleSystem darknessSystem;
        /// <summary>
        /// The render target is this many times smaller per axis. For example, a 1280x720 screen
        /// gives a 160x90 target, which is then stretched back to full size, so the clouds come out
        /// soft.
        /// </summary>
        private readonly int DOWN_SAMPLE_AMT = 8;

        private RenderTarget2D target;
        private Texture2D darknessTexture;
        private Rectangle upSampleRectangle;

        private Spring spring;
        private Color cloudColor;
        private float currentAlpha;
        private float desiredAlpha;

        private int warningLevel;

        public WarningScreen(GameScreen gameScreen)
        {
            this.bloom = PBComponent.Game.Services.GetService(typeof(Bloom)) as Bloom;

            UpdateOrder = 50000;
            DrawOrder = 50000;

            sound = SoundManager.GetSoundManager();
            input = InputManager.GetInputManager();
            this.gameScreen = gameScreen;

            warningEdges = new Sprite();
            warningEdges.Texture = Game.Content.Load<Texture2D>("Game/ScreenWarning");
            warningEdges.Origin = new Vector2(warningEdges.Texture.Width / 2, warningEdges.Texture.Height / 2);
            warningEdges.Coords = World.WorldProperties.DesiredResolution * 0.5f;
            warningEdges.Color = Color.TransparentWhite;


            // The cloud particles start as faint black (alpha 15) and fade to transparent as they
            // shrink.
            ParticleParameters p = new ParticleParameters();
            p.startScale = new Vector2(1f);
            p.scaleVariance = new Vector2(2.5f);
            p.endScale = new Vector2(0.1f);
            p.lifeTime = 1050; 
            p.lifetimeVariance = 875;
            p.rotationAmt = -0.5f;
            p.rotationVariance = 1.5f;
            p.Blending = ParticleParameters.BlendType.AlphaBlend;
            p.Texture = Game.Content.Load<Texture2D>("Clouds/Clouds3");
            p.speed = 0.3f;
            p.speedVariance = 0.25f;
            p.startColor = new Color(Color.Black, (byte)15);
            p.endColor = Color.TransparentBlack;

            Rectangle r = new Rectangle();
            darknessSystem = new DynamicParticleSystem(250, Vector2.Zero, 270, 270, 0, ref p, DynamicParticleSystem.Priority.Normal);
            darknessSystem.IsInfinite = true;
            darknessSystem.DrawOrder = 3750;
            darknessSystem.UpdateOrder = 3750;
            // The particles spawn in a strip across the full screen width near the top edge.
            // DrawDoomedSystem mirrors and rotates this strip onto the other three edges.
            r = new Rectangle();
            r.X = 0;
            r.Y = -25;
            r.Width = (int)World.WorldProperties.ScreenResolution.X;
            r.Height = 125;
            darknessSystem.SetParticleBounds(r);
            darknessSystem.RenderMethod = DynamicParticleSystem.RenderTechnique.Circular;

            // The render target and the upsample rectangle both depend on the current screen size,
            // so World_DeviceChangedEvent rebuilds them.
            target = new RenderTarget2D(Game.GraphicsDevice, World.WorldProperties.ScreenWidth / DOWN_SAMPLE_AMT, World.WorldProperties.ScreenHeight / DOWN_SAMPLE_AMT, 1, SurfaceFormat.Color);
            upSampleRectangle = new Rectangle(0, 0, World.WorldProperties.ScreenWidth, World.WorldProperties.ScreenHeight);
            World.DeviceChangedEvent += new World.DeviceChangedHandler(World_DeviceChangedEvent);

            // PlayWarning fires after an interval of 645 × 5 = 3225. The timer stays paused until
            // IncrementWarningLevel reaches level 1.
            playWarningTimer = new Timer(645f * 5, PlayWarning);
            playWarningTimer.Pause();

            gameScreen.GamePausedEvent += new GameScreen.GamePaused(gameScreen_GamePausedEvent);
            gameScreen.GameResumedEvent += new GameScreen.GameResumed(gameScreen_GameResumedEvent);

            SetUpCurves();

            spring = new Spring(0, 0.5f);

            // PreDraw is registered here. It fills darknessTexture, which is read later in
            // DrawDoomedSystem.
            PreResolver.AddMethod(PreDraw);
        }

        private void World_DeviceChangedEvent(PreparingDeviceSettingsEventArgs e)
        {
            // The old target is disposed before being replaced, because its size may no longer
            // match the new screen dimensions.
            target.Dispose();
            target = new RenderTarget2D(Game.GraphicsDevice, World.WorldProperties.ScreenWidth / DOWN_SAMPLE_AMT, World.WorldProperties.ScreenHeight / DOWN_SAMPLE_AMT, 1, SurfaceFormat.Color);
            upSampleRectangle = new Rectangle(0, 0, World.WorldProperties.ScreenWidth, World.WorldProperties.ScreenHeight);
        }

        private void gameScreen_GamePausedEvent()
        {
            // The timer and vibration are touched only while a warning is active. Resetting the
            // timer means that after a resume, the next PlayWarning waits a full interval.
            if (warningLevel > 0)
            {
                input.SetVibration(PlayerIndex.One, 0f);
                playWarningTimer.Reset();
                playWarningTimer.Pause();
            }
        }

        private void gameScreen_GameResumedEvent()
        {
            if (warningLevel > 0)
            {
                playWarningTimer.Resume();
            }
        }

        private void SetUpCurves()
        {
            // The edge sprite's alpha rises from 0 to 155 in 150 and then fades out by 3000. It
            // plays once per PlayWarning call.
            ColorCurve colorCurve = new ColorCurve();
            colorCurve.AddColorKey(Color.TransparentWhite, 0);
            colorCurve.AddColorKey(new Color(Color.White, (byte)155), 150);
            colorCurve.AddColorKey(Color.TransparentWhite, 3000);
            fadePlayer = new ColorCurvePlayer(colorCurve);
            fadePlayer.PlayCount = 1;
            fadePlayer.Pause();
            fadePlayer.EvaluateAction = delegate()
            {
                warningEdges.Color = fadePlayer.GetColor();
            };

            // The player removes itself when finished, so PlayWarning must add it back each time.
            fadePlayer.ScriptCompletedEvent += new ScriptCompleted(delegate()
            {
                fadePlayer.RemoveFromWorld();
            });

            colorCurve = new ColorCurve();
            colorCurve.AddColorKey(Color.TransparentBlack, 0);
            colorCurve.AddColorKey(Color.Black, 1500);
            warningTextFadeIn = new ColorCurvePlayer(colorCurve);
            warningTextFadeIn.Pause();
            // When the fade-in finishes, the undulation loops indefinitely (PlayCount -1) until
            // DecrementWarningLevel limits it. Its completion then starts the fade-out, so the
            // three players run as fade-in, undulate, fade-out.
            warningTextFadeIn.ScriptCompletedEvent += new ScriptCompleted(delegate()
            {
                warningTextUndulate.PlayCount = -1;
                warningTextUndulate.Reset();
                warningTextUndulate.Play();
            });

            colorCurve = new ColorCurve();
            colorCurve.AddColorKey(Color.Black, 0);
            colorCurve.AddColorKey(Color.TransparentBlack, 1500);
            warningTextFadeOut = new ColorCurvePlayer(colorCurve);
            warningTextFadeOut.Pause();

            colorCurve = new ColorCurve();
            colorCurve.AddColorKey(Color.Black, 0);
            colorCurve.AddColorKey(new Color(Color.Black, (byte)75), 1000);
            colorCurve.AddColorKey(Color.Black, 2000);
            warningTextUndulate = new ColorCurvePlayer(colorCurve);
            warningTextUndulate.Pause();
            warningTextUndulate.ScriptCompletedEvent += new ScriptCompleted(delegate()
            {
                warningTextFadeOut.Reset();
                warningTextFadeOut.Play();
            });

            // Both bloom values peak at 150 (extract 0.55, bloom 1) and return to 0 by 600, which
            // makes a short flash per heartbeat.
            GenericScript script = new GenericScript(new PixelBurst_Core.CurveBinding[] { new CurveBinding("ExtractIntensity"), new CurveBinding("BloomIntensity") }, Microsoft.Xna.Framework.CurveLoopType.Linear);
            script.AddKey("ExtractIntensity", new float[] { 0 }, 0);
            script.AddKey("ExtractIntensity", new float[] { 0.55f }, 150);
            script.AddKey("ExtractIntensity", new float[] { 0 }, 600);
            script.AddKey("BloomIntensity", new float[] { 0 }, 0);
            script.AddKey("BloomIntensity", new float[] { 1f }, 150);
            script.AddKey("BloomIntensity", new float[] { 0 }, 600);
            bloomPlayer = new GenericScriptPlayer(script);
            bloomPlayer.EvaluateAction = delegate()
            {
                bloom.ExtractIntensity = bloomPlayer.Evaluate("ExtractIntensity")[0];
                bloom.BloomIntensity = bloomPlayer.Evaluate("BloomIntensity")[0];
            };
            // Bloom is hidden only after the curve has brought its intensities back to 0, so it
            // doesn't cut off mid-flash.
            bloomPlayer.ScriptCompletedEvent += new ScriptCompleted(delegate()
            {
                bloom.Visible = false;
                bloomPlayer.RemoveFromWorld();
            });
        }

        private void PlayWarning()
        {
            // The horror camera script starts only when the camera player is idle, so repeated
            // warnings don't restart a script already running.
            if (Camera.ScriptPlayer.IsCompleted || Camera.ScriptPlayer.IsPaused)
            {
                CameraScripts.PlayHorrorScript();
            }

            // Power is 1 at a weakest-element charge of 0 and 0 at a charge of 15. For example, a
            // charge of 6 gives 0.06, power 0.6, intensity 0.18 + 0.10 = 0.28, and maxIntensity
            // 0.24 + 0.10 = 0.34. MathHelper.Lerp does not clamp, so charges above 15 make power
            // negative.
            float charge = gameScreen.GetElementManager.FindWeakestElement().Charge / 100.0f;
            float power = 1 - (charge / 0.15f);

            float intensity = MathHelper.Lerp(0f, 0.30f, power) + 0.10f;
            float maxIntensity = MathHelper.Lerp(0f, 0.4f, power) + 0.10f;

            input.SetVibration(PlayerIndex.One, intensity, maxIntensity, 250.0f);

            bloom.ColorAdjust.ContrastIntensity = 1f;
            // BloomIntensity is zeroed before bloom becomes visible, so no stale intensity shows
            // before bloomPlayer's first evaluation.
            bloom.BloomIntensity = 0f;
            bloom.Visible = true;
            bloomPlayer.Reset();
            bloomPlayer.Play();
            // The player is added back because its completion handler removed it from the world.
            bloomPlayer.AddToLevel(0, 0);

            fadePlayer.Reset();
            fadePlayer.Play();
            fadePlayer.AddToLevel(0, 0);

            sound.PlaySound("HeartbeatHeavy");
        }

        public void IncrementWarningLevel()
        {
            Visible = true;
            Enabled = true;
            warningLevel++;

            // Levels 3 and 4 have no case of their own. They only keep the component active and
            // may replay the alert.
            if (warningLevel > 4)
            {
                warningLevel = 4;
            }

            switch (warningLevel)
            {
                case 1:
                    playWarningTimer.Resume();
                    warningTextFadeIn.Reset();
                    warningTextFadeIn.Play();
                    break;
                case 2:
                    sound.PlaySound("HeartBeat2");
                    desiredAlpha = 1.0f;
                    break;
            }

            // The alert is skipped while one is still playing, so rapid increments don't stack
            // copies of the sound.
            if (!sound.IsPlaying("Alert"))
            {
                sound.PlaySound("Alert");
            }
        }

        public void DecrementWarningLevel()
        {
            // The level is clamped at 0, so a call at level 0 repeats the level-0 teardown
            // harmlessly.
            warningLevel--;

            if (warningLevel < 0)
            {
                warningLevel = 0;
            }

            switch (warningLevel)
            {
                case 0:
                    playWarningTimer.Reset();
                    playWarningTimer.Pause();
                    // Pausing the fade-in stops the chain from reaching the undulation if it
                    // hasn't started yet.
                    warningTextFadeIn.Pause();
                    // This sets PlayCount to 1, so an undulation that is already playing completes
                    // after its current cycle and the fade-out starts.
                    warningTextUndulate.PlayCount = 1;
                    break;
                case 1:
                    // Dropping from 2 to 1 stops the heartbeat loop and sends the cloud alpha
                    // springing back toward 0.
                    sound.StopAllInstancesOf("HeartBeat2", AudioStopOptions.AsAuthored);
                    desiredAlpha = 0;
                    break;
            }
        }

        public void ResetWarningLevel()
        {
            // The loop makes warningLevel + 1 calls. For example, from level 3 the levels go 3→2,
            // 2→1 (heartbeat stopped), 1→0 (timer stopped), and 0→0. Every level-specific teardown
            // therefore runs in order.
            for (int i = warningLevel; i >= 0; i--)
            {
                DecrementWarningLevel();
            }
        }

        public void UpdateCloudColor(GameTime gameTime)
        {
            // This is one explicit step of the spring: the spring's X force toward desiredAlpha is
            // scaled by the frame time divided by 1000, then added to currentAlpha. Alpha
            // therefore eases toward 0 or 1 over several frames instead of jumping.
            currentAlpha += spring.CalculateForce(currentAlpha, desiredAlpha).X * (gameTime.ms() / 1000f);
            cloudColor = new Color(Color.White, currentAlpha);
        }

        public override void Update(GameTime gameTime)
        {
            if (!Enabled)
            {
                return;
            }

            // When no warning is active and the clouds have fully faded, all updating stops,
            // including the color players and the spring.
            if (warningLevel == 0 && cloudColor.A == 0)
            {
                return;
            }

            fadePlayer.Update(gameTime);
            warningTextFadeIn.Update(gameTime);
            warningTextFadeOut.Update(gameTime);
            warningTextUndulate.Update(gameTime);

            UpdateCloudColor(gameTime);

            // The particles only advance while the clouds have some visible alpha.
            if (currentAlpha > 0)
            {
                darknessSystem.Update(gameTime);
            }

            base.Update(gameTime);
        }

        private void PreDraw(GameTime gameTime)
        {
            // The off-screen pass is skipped when the clouds are fully transparent.
            // darknessTexture then keeps its last contents, but DrawDoomedSystem won't draw it
            // while cloudColor's alpha is 0.
            if (currentAlpha == 0)
            {
                return;
            }

            Game.GraphicsDevice.SetRenderTarget(0, target);
            // The target is cleared to transparent so that only the particles carry alpha into the
            // upsampled texture.
            Game.GraphicsDevice.Clear(ClearOptions.Target, Color.TransparentBlack, 0, 0);
            darknessSystem.Draw(gameTime);
            Game.GraphicsDevice.SetRenderTarget(0, null);
            darknessTexture = target.GetTexture();
        }

        private void DrawDoomedSystem(GameTime gameTime)
        {
            if (cloudColor.A == 0) return;

            // darknessTexture stays null until PreDraw has run at least once with a nonzero alpha.
            if (darknessTexture == null) return;

            Set3D();
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
            // With Immediate sort mode, render states set after Begin apply to the following
            // draws. One / InverseSourceAlpha blends the texture as premultiplied alpha.
            Game.GraphicsDevice.RenderState.SourceBlend = Blend.One;
            Game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            // The first draw covers the top edge, and the flipped copy covers the bottom. The last
            // two draws are rotated 90 degrees about their top-left corner, which swings them to
            // the left of their position, so an X offset brings them onto the right and left
            // edges.
            spriteBatch.Draw(darknessTexture, upSampleRectangle, cloudColor);
            spriteBatch.Draw(darknessTexture, upSampleRectangle, null, cloudColor, 0, Vector2.Zero, SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically, 1);
            spriteBatch.Draw(darknessTexture, upSampleRectangle.AddRect(new Rectangle(World.WorldProperties.ScreenHeight, 0, 0, 0)), null, cloudColor, MathHelper.ToRadians(90), Vector2.Zero, SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically, 1);
            spriteBatch.Draw(darknessTexture, upSampleRectangle.AddRect(new Rectangle(World.WorldProperties.ScreenWidth, 0, 0, 0)), null, cloudColor, MathHelper.ToRadians(90), Vector2.Zero, SpriteEffects.None, 1);
            spriteBatch.End();
            Unset3D();
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
            {
                return;
            }

            // Drawing is skipped only when both the clouds and the edge sprite are fully
            // transparent.
            if (cloudColor.A == 0)
            {
                if (warningEdges.Color.A == 0)
                {
                    return;
                }
            }

            DrawDoomedSystem(gameTime);

            Set3D();
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            warningEdges.Draw(gameTime);
            spriteBatch.End();
            Unset3D();
            base.Draw(gameTime);
        }
    }
}
