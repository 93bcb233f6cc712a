/*
 * Plays a timed board-cleared banner: Show resets and unpauses a paused EventSchedular and starts
 * a glow curve, and the scheduled callbacks then reveal the title text, pop a bonus label, award
 * the bonus and fade everything out. The constructor builds every sprite, curve, particle system
 * and callback up front. Update advances the scheduler, title effect and particles by hand, while
 * the curve players are added to the level and write their colour or scale into the sprites
 * through their EvaluateAction callbacks. Draw layers the bar, its glow, the title, the particles
 * and the bonus label in that order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;
using CardGame;
using SpriteSheetRuntime;

namespace CardGame
{
    public class BoardClearedText : PBComponent
    {
        #region Delegates
        public delegate void Completed();
        /// <summary>
        /// Raised from the last scheduled callback, 8000 ms after Show, once the component has
        /// removed itself from the world.
        /// </summary>
        public event Completed CompletedEvent;
        #endregion

        #region Members
        private SoundManager sound;

        private TextEffect textEffect;
        /// <summary>
        /// Holds the timeline of the whole sequence; every scheduled time is in milliseconds after
        /// Show resets it.
        /// </summary>
        private EventSchedular eventSchedular;
        private Sprite textBar;
        /// <summary>
        /// Blurred copy of the bar, 550 pixels taller, whose alpha is driven by textBarAddPlayer to
        /// give a glow that peaks 200 ms in and fades out by 2000 ms.
        /// </summary>
        private Sprite textBarAdd;
        private ColorCurvePlayer textBarAddPlayer;
        private ColorCurvePlayer textBarFadePlayer;

        private GameScreen gameScreen;

        private DynamicParticleSystem appearSystem;

        private Text bonusText;
        private ColorCurvePlayer textColorCurve;
        private PBCurvePlayer textScaleCurve;
        #endregion

        public BoardClearedText(GameScreen gameScreen)
        {
            // A draw and update order of 1000 places the banner after components with lower
            // orders.
            this.DrawOrder = 1000;
            this.UpdateOrder = 1000;
            sound = SoundManager.GetSoundManager();

            this.gameScreen = gameScreen;

            textBar = new Sprite();
            textBar.LoadTexture("Menu/NoMovesTextBar");
            textBar.CenterOrigin();
            textBar.UseRectScale = true;
            // The origin is centred, so X and Y here are the bar's centre: the bar spans the full
            // screen width around the screen centre while keeping the texture's own height.
            textBar.RectangleCoords = new Rectangle((int)WorldProperties.ScreenCenter.X,
                                                    (int)WorldProperties.ScreenCenter.Y,
                                                    (int)WorldProperties.ScreenResolution.X,
                                                    textBar.RectangleCoords.Height);


            textBarAdd = (Sprite)textBar.Clone();
            textBarAdd.LoadTexture("Menu/NoMovesTextBar_Blur");
            textBarAdd.CenterOrigin();
            // Rectangle is a struct, so the copy is edited and assigned back; only the height
            // grows, and with the centred origin the glow extends 275 pixels above and below the
            // bar.
            Rectangle add = textBar.RectangleCoords;
            add.Height += 550;
            textBarAdd.RectangleCoords = add;

            SpriteFont largeHeaderFont = GameFonts.GetFont("Lindsey_XLarge");
            Text boardClearedText = new Text("Board Cleared!", largeHeaderFont, WorldProperties.ScreenCenter);
            boardClearedText.Origin = largeHeaderFont.MeasureString(boardClearedText.TextString) / 2f;
            boardClearedText.Coords -= new Vector2(boardClearedText.Origin.X, 0);

            ColorCurve backgroundFadeInCurve = new ColorCurve();
            backgroundFadeInCurve.AddColorKey(Color.TransparentBlack, 0);
            backgroundFadeInCurve.AddColorKey(Color.Black, 350);

            ColorCurve backgroundFadeOutCurve = new ColorCurve();
            backgroundFadeOutCurve.AddColorKey(Color.Black, 0);

            ColorCurve textFadeOutCurve = new ColorCurve();
            textFadeOutCurve.AddColorKey(Color.Black, 0);
            textFadeOutCurve.AddColorKey(Color.TransparentBlack, 750);

            MotionScript textScaleInMotionScript = new MotionScript();
            textScaleInMotionScript.AddKey(0, new Vector2(0, -10), MathHelper.ToRadians(0), new Vector2(1f));
            textScaleInMotionScript.AddKey(350, new Vector2(0, 0), MathHelper.ToRadians(0), new Vector2(1f));
            textScaleInMotionScript.SetTangentType(CurveTangent.Smooth);

            MotionScript textScaleStayMotionScript = new MotionScript();
            textScaleStayMotionScript.AddKey(0, new Vector2(0, 0), MathHelper.ToRadians(0), Vector2.One);

            MotionScript textScaleOutMotionScript = new MotionScript();
            textScaleOutMotionScript.AddKey(0, Vector2.Zero, 0, Vector2.One);
            textScaleOutMotionScript.AddKey(750, new Vector2(0, 10), MathHelper.ToRadians(0), new Vector2(1f));

            // The keys give a 350 ms entrance (moving from a 10-unit upward offset to rest,
            // transparent to black) and a 750 ms exit (black to transparent, drifting 10 units
            // down), with scale held at 1 throughout.
            textEffect = new TextEffect(boardClearedText,
                backgroundFadeInCurve,
                textFadeOutCurve,
                backgroundFadeOutCurve,
                textScaleInMotionScript,
                textScaleOutMotionScript,
                textScaleStayMotionScript,
                TextEffect.SplitType.FontMeasure,
                0, //When to start the effect
                125, //the delay between letters fading in 
                65); //delay between words to fade in
            // Starts hidden, so nothing shows before the scheduler's 1100 ms callback resets and
            // shows it.
            textEffect.Hide();

            eventSchedular = new EventSchedular();
            // Show sets the bar transparent; at 200 ms it snaps to opaque white, matching the
            // glow's peak.
            eventSchedular.Schedule(() => { textBar.Color = Color.White; }, 200);
            eventSchedular.Schedule(() =>
            {
                textEffect.Reset();
                textEffect.Show();
            }, 1100);
            eventSchedular.Schedule(() => { textEffect.Hide(); }, 3500);
            // At 4500 ms the bonus label's scale and colour players are restarted and added to the
            // level; together they fade it in over 750 ms while it overshoots to 1.05 and settles
            // at 1.0.
            eventSchedular.Schedule(() =>
            { 
                sound.PlaySound("HarmonyBonus"); 
                textScaleCurve.Reset();
                textScaleCurve.Play();
                textScaleCurve.AddToLevel(0, 0);
                textColorCurve.Reset();
                textColorCurve.Play();
                textColorCurve.AddToLevel(0, 0);
            }, 4500);
            eventSchedular.Schedule(() => 
            { 
                // The bonus is awarded one second after the label starts, inside the window where
                // its colour curve holds black (750 to 1750 ms).
                gameScreen.GetElementManager.GiveBonus(1000); 
            }, 5500);
            // Hide runs twice: at 6500 ms it starts the 750 ms bar fade, and at 8000 ms it
            // restarts that fade just before the component leaves the world.
            eventSchedular.Schedule(() => { Hide(); }, 6500);
            eventSchedular.Schedule(() =>
            {
                Hide();
                this.RemoveFromWorld();
                CompletedEvent();
            }, 8000);
            // Paused until Show resets and unpauses it, so building the component does not start
            // the timeline.
            eventSchedular.IsPaused = true;
     
            SpriteSheet sheet = PBComponent.Game.Content.Load<SpriteSheet>("ExplosionParticleSpriteSheet");

            ParticleParameters p = new ParticleParameters();
            p.startScale = Vector2.One;
            p.scaleVariance = new Vector2(0.2f);
            p.endScale = Vector2.Zero;
            p.lifeTime = 1000f;
            p.lifetimeVariance = 1750f;
            p.rotationAmt = 3f;
            p.rotationVariance = 5f;
            p.Blending = ParticleParameters.BlendType.Additive;
            p.Texture = sheet.Texture;
            p.useAsSpriteSheet = true;
            p.SourceRectangle = sheet["ExplosionSparkle"];
            p.speed = 1f;
            p.speedVariance = 1.5f;
            p.startColor = new Color(Color.White, (byte)150);
            p.endColor = new Color(Color.LightBlue, (byte)0);

            // 2250 particles spread over the full 0 to 360 degree range; Show fires all of them in
            // one Burst.
            appearSystem = new DynamicParticleSystem(2250, //Number
                                                    Vector2.Zero,
                                                    0f, 360f, //angle
                                                    0f, ref p);
            // Converts the centred bar rectangle to a top-left one by subtracting half its size;
            // for example, a 1280-wide bar centred at X 640 gives bounds starting at X 0.
            Rectangle particleBounds = textBar.RectangleCoords;
            particleBounds.X -= textBar.RectangleCoords.Width / 2;
            particleBounds.Y -= textBar.RectangleCoords.Height / 2;
            appearSystem.SetParticleBounds(particleBounds);

            bonusText = new Text("+1000 harmony", largeHeaderFont, WorldProperties.ScreenCenter, new Vector2(0.85f));
            // Centring the origin makes the scale curve grow the label about its middle; its
            // starting scale of 0.85 matches the scale curve's first key.
            bonusText.Origin = bonusText.Font.MeasureString(bonusText.TextString) / 2f;

            SetUpCurves();

          
        }

        private void SetUpCurves()
        {
            // Glow colour: transparent to white in 200 ms, then back to transparent by 2000 ms.
            ColorCurve barAdd = new ColorCurve();
            barAdd.AddColorKey(Color.TransparentWhite, 0);
            barAdd.AddColorKey(Color.White, 200);
            barAdd.AddColorKey(Color.TransparentWhite, 2000);
            textBarAddPlayer = new ColorCurvePlayer(barAdd);
            textBarAddPlayer.Pause();
            textBarAddPlayer.EvaluateAction = () => { textBarAdd.Color = textBarAddPlayer.GetColor(); };

            ColorCurve barFade = new ColorCurve();
            barFade.AddColorKey(Color.White, 0);
            barFade.AddColorKey(Color.TransparentWhite, 750);
            textBarFadePlayer = new ColorCurvePlayer(barFade);
            // The player removes itself from the world when its curve completes; Hide re-adds it
            // with Reset and AddToLevel each time it runs.
            textBarFadePlayer.ScriptCompletedEvent += delegate
            {
                textBarFadePlayer.RemoveFromWorld();
            };
            textBarFadePlayer.EvaluateAction = () => { textBar.Color = textBarFadePlayer.GetColor(); };
            textBarFadePlayer.Pause();

            // Bonus label colour: fades in over 750 ms, holds black until 1750 ms, then fades out
            // by 2550 ms.
            ColorCurve bonusTextCurve = new ColorCurve();
            bonusTextCurve.AddColorKey(Color.TransparentBlack, 0);
            bonusTextCurve.AddColorKey(Color.Black, 750);
            bonusTextCurve.AddColorKey(Color.Black, 1750);
            bonusTextCurve.AddColorKey(Color.TransparentBlack, 2550);
            textColorCurve = new ColorCurvePlayer(bonusTextCurve);
            textColorCurve.EvaluateAction = () => { bonusText.Color = textColorCurve.GetColor(); };
            textColorCurve.ScriptCompletedEvent += delegate
            {
                textColorCurve.RemoveFromWorld();
            };
            textColorCurve.Pause();

            // Scale rises from 0.85 to 1.05 at 500 ms, dips to 0.98 at 600 ms and settles at 1.00
            // at 675 ms, giving a small bounce.
            PBCurve bonusTextScaleCurve = new PBCurve();
            bonusTextScaleCurve.AddKey(new CurveKey(0, 0.85f));
            bonusTextScaleCurve.AddKey(new CurveKey(500, 1.05f));
            bonusTextScaleCurve.AddKey(new CurveKey(600, 0.98f));
            bonusTextScaleCurve.AddKey(new CurveKey(675, 1.00f));
            textScaleCurve = new PBCurvePlayer(bonusTextScaleCurve);
            textScaleCurve.EvaluateAction = () => { bonusText.Scale = new Vector2(textScaleCurve.Evaluate()); };
            textScaleCurve.ScriptCompletedEvent += delegate { textScaleCurve.RemoveFromWorld(); };
            textScaleCurve.Pause();
        }

        public void Show()
        {
            gameScreen.GetElementManager.StatScreenReset();
            sound.PlaySound("NoMovesAppear");

            // The title is kept hidden and disabled here; the scheduler reveals it at 1100 ms.
            textEffect.Visible = false;
            textEffect.Enabled = false;
            // Resetting before unpausing starts the timeline from zero, so every scheduled
            // callback fires relative to this call.
            eventSchedular.Reset();
            eventSchedular.IsPaused = false;
            textBarAddPlayer.Reset();
            textBarAddPlayer.Play();
            textBarAddPlayer.AddToLevel(0, 0);
            textBar.Color = Color.TransparentWhite;

            appearSystem.Burst(appearSystem.Coords, appearSystem.ParticleCount);
            // The component adds itself to the level last, after all state is reset, so its first
            // Update sees a fresh timeline.
            AddToLevel(0, 0);
        }

        /// <summary>
        /// Fades the bar over 750 ms through textBarFadePlayer, hides the title and removes the
        /// glow player; the bonus label is left to finish on its own curves.
        /// </summary>
        private void Hide()
        {
            textBarFadePlayer.Reset();
            textBarFadePlayer.Play();
            textBarFadePlayer.AddToLevel(0, 0);

            textEffect.Hide();

            textBarAddPlayer.RemoveFromWorld();

        }

        #region Inherited Members
        /// <summary>
        /// The scheduler, title effect and particles are not added to the level, so they are
        /// advanced here; the curve players were added to the level themselves and are not updated
        /// here.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            eventSchedular.Update(gameTime);
            textEffect.Update(gameTime);
            appearSystem.Update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// Drawn back to front: bar, glow over it, title, particles, then the bonus label on top.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            textBar.Draw(gameTime);
            textBarAdd.Draw(gameTime);
            textEffect.Draw(gameTime);
            appearSystem.Draw(gameTime);

            bonusText.Draw(gameTime);

            base.Draw(gameTime);
        }
        #endregion
    }
}
