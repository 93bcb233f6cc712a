/*
 * Shows a quote over the game while raising screen contrast, then calls back when the quote ends.
 * Show picks a quote, sizes a contrast curve and a finish timer to its display length, fades a
 * sound variable, and adds itself and the curve player to the level; the timer calls Hide when it
 * runs out. Update fades in a Start-button skip prompt shortly after the quote begins and lets
 * Start or A end it early, restoring contrast. Hide stops the timer, removes the component and
 * invokes the stored callback.
 */
using System;
using PixelBurst_Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CardGame
{
    public class QuoteDisplayer : PBComponent
    {
        #region Types
        /// <summary>
        /// Called from Hide once the quote is gone, whether it timed out or was skipped.
        /// </summary>
        public delegate void QuoteCompletedMethod();
        #endregion

        /// <summary>
        /// Quote length in milliseconds; the contrast curve's keys are computed from it.
        /// </summary>
        private float duration;

        private QuoteText quote;

        private QuoteCompletedMethod completedMethod;

        private InputManager input;
        private Random random;

        private PBCurve contrastIntensityCurve;
        private PBCurvePlayer contrastIntensityPlayer;

        private ColorAdjust colorAdjust;

        /// <summary>
        /// Built with a zero limit and paused; Show sets the limit and resumes it.
        /// </summary>
        private Timer quoteFinishedTimer;

        private SoundManager sound;

        private Sprite skipTexture;
        private ColorCurve skipFade;
        /// <summary>
        /// Milliseconds since the skip prompt started fading in; glowTime starts counting once that
        /// fade ends.
        /// </summary>
        private float skipTime = 0f;

        private Sprite skipGlow;
        private ColorCurve glowUndulate;
        private float glowTime = 0f;

        #region Constructors

        public QuoteDisplayer()
        {
            Game game = Game;

            sound = SoundManager.GetSoundManager();

            Enabled = false;
            Visible = false;

            input = InputManager.GetInputManager();
            random = new Random();

            colorAdjust = (ColorAdjust)game.Services.GetService(typeof(ColorAdjust));

            // Lets the constructor build a curve before any quote is chosen; Show replaces that
            // curve.
            duration = 6500; // default but will be overriden below

            SetUpFadeScript();

            Vector2 quoteCoords = new Vector2();
            quoteCoords.X = game.GraphicsDevice.PresentationParameters.BackBufferWidth / 2;
            quoteCoords.Y = game.GraphicsDevice.PresentationParameters.BackBufferHeight / 2;

            quoteFinishedTimer = new Timer(0, new Timer.Action(Hide));
            quoteFinishedTimer.Pause();


            #region Skip Sprite

            skipTexture = new Sprite();

            skipTexture.Texture = game.Content.Load<Texture2D>("Controller Images/xboxControllerStart");
            skipTexture.Origin = new Vector2(skipTexture.Texture.Width / 2, skipTexture.Texture.Height / 2);

            Vector2 coords = new Vector2();
            coords.X = game.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.85f;
            coords.Y = game.GraphicsDevice.PresentationParameters.BackBufferHeight * 0.87f;
            skipTexture.Coords = coords;

            skipTexture.Scale = new Vector2(0.65f);

            skipTexture.Color = Color.TransparentWhite;

            // The clone keeps the prompt's coords, scale and transparent color; only the texture
            // and origin are replaced.
            skipGlow = (Sprite)skipTexture.Clone();
            skipGlow.Texture = game.Content.Load<Texture2D>("Game/xboxControllerStartGlow");
            skipGlow.Origin = new Vector2(skipGlow.Texture.Width / 2, skipGlow.Texture.Height / 2);

            #endregion

            coords.X += skipTexture.Origin.X; 

            SetUpSkipCurves();

            IsLayerIndependent = true;
        }

        private void SetUpSkipCurves()
        {
            skipFade = new ColorCurve();
            skipFade.AddColorKey(Color.TransparentWhite, 0);
            skipFade.AddColorKey(Color.White, 350);

            glowUndulate = new ColorCurve();
            // Teal alpha goes 0, full, 0 over 2000 ms, and Cycle repeats this for as long as
            // glowTime grows.
            glowUndulate.AddColorKey(new Color(Color.Teal, (byte)0), 0);
            glowUndulate.AddColorKey(Color.Teal, 1000);
            glowUndulate.AddColorKey(new Color(Color.Teal, (byte)0), 2000);
            glowUndulate.PostLoopType = CurveLoopType.Cycle;
        }

        private void SetUpFadeScript()
        {
            CreateContrastIntensityCurve();
        }

        /// <summary>
        /// Contrast starts at 1, rises to 2 by a quarter of the duration, holds until three
        /// quarters, and returns to 1 at the end; with 6500 ms the hold runs from 1625 to 4875.
        /// </summary>
        private void CreateContrastIntensityCurve()
        {
            contrastIntensityCurve = new PBCurve();
            contrastIntensityCurve.AddKey(new CurveKey(0, 1));
            contrastIntensityCurve.AddKey(new CurveKey(duration * 0.25f, 2));
            contrastIntensityCurve.AddKey(new CurveKey(duration * 0.75f, 2));
            contrastIntensityCurve.AddKey(new CurveKey(duration, 1));

            contrastIntensityPlayer = new PBCurvePlayer(contrastIntensityCurve);
            // Writes the curve value into the shared ColorAdjust service on each evaluation, so
            // the contrast change is screen-wide.
            contrastIntensityPlayer.EvaluateAction = delegate
            {
                colorAdjust.ContrastIntensity = contrastIntensityPlayer.Evaluate();
            };
            // The player removes itself from the world when its curve ends.
            contrastIntensityPlayer.ScriptCompletedEvent += delegate
            {
                contrastIntensityPlayer.RemoveFromWorld();
            };
            contrastIntensityPlayer.Pause();
        }

        #endregion

        #region Callbacks

        private void fadePlayer_ColorCurveCompletedEvent()
        {
            Hide();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the chosen quote's display length so the caller knows how long it will run.
        /// </summary>
        public float Show(QuoteCompletedMethod completedMethod)
        {
            Visible = true;
            Enabled = true;

            glowTime = 0f;
            skipTime = 0f;
            skipTexture.Color = Color.TransparentWhite;
            skipGlow.Color = Color.TransparentWhite;

            this.completedMethod = completedMethod;

            // duration must be set before CreateContrastIntensityCurve and the timer limit,
            // because both use it.
            quote = Quotes.RequestQuote();
            duration = quote.DisplayLength;

            CreateContrastIntensityCurve();

            quoteFinishedTimer.TimeLimit = duration;
            quoteFinishedTimer.Reset();
            quoteFinishedTimer.Resume();

            sound.FadeVariable("DidgeryChant", 0f, 1500, "Volume");

            // Re-adds the component on each Show because Hide removes it from the world.
            AddToLevel(0, 0);
            
            contrastIntensityPlayer.Play();
            contrastIntensityPlayer.AddToLevel(0, 0);

            return duration;
        }

        public void Hide()
        {
            quoteFinishedTimer.Reset();
            quoteFinishedTimer.Pause();

            Visible = false;
            Enabled = false;
            RemoveFromWorld();

            // The callback may be null, in which case Hide only hides.
            if (completedMethod != null)
            {
                completedMethod();
            }
        }

        #endregion

        #region GameLoop

        public override void Update(GameTime gameTime)
        {
            quote.Update(gameTime);
            skipGlow.Update(gameTime);

            // The prompt starts after 1/25 of the time limit, which is 260 ms of a 6500 ms quote.
            if (quoteFinishedTimer.CurrentTime > quoteFinishedTimer.TimeLimit / 25)
            {
                skipTime += gameTime.ElapsedGameTime.Milliseconds;

                // For the first 350 ms the icon fades in; after that, the glow pulses.
                if (skipTime <= skipFade.Timeline)
                {
                    skipTexture.Color = new Color(skipTexture.Color, skipFade.GetAlpha(skipTime));
                }
                else
                {
                    glowTime += gameTime.ElapsedGameTime.Milliseconds;
                    skipGlow.Color = glowUndulate.GetColor(glowTime);
                }

                if (input.ButtonClicked(Buttons.Start, PlayerIndex.One) || input.ButtonClicked(Buttons.A, PlayerIndex.One))
                {
                    // Hide runs first and invokes the callback; contrast is then set to the
                    // curve's value at its Timeline, because the player is stopped before it gets
                    // there.
                    Hide();
                    colorAdjust.ContrastIntensity = contrastIntensityCurve.Evaluate(contrastIntensityCurve.Timeline);

                    contrastIntensityPlayer.Reset();
                    contrastIntensityPlayer.Pause();
                    contrastIntensityPlayer.RemoveFromWorld();

                    sound.PlaySound("SkipQuote");
                }
            }
           

            base.Update(gameTime);
        }

        /// <summary>
        /// The glow sits under the quote, and the start icon is drawn on top.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            skipGlow.Draw(gameTime);
            quote.Draw(gameTime);
            skipTexture.Draw(gameTime);
            base.Draw(gameTime);
        }

        #endregion
    }
}
