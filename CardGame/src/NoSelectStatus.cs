/*
 * Provides card-game UI pieces: cursor overlays that animate only in one cursor state, a
 * classifier that labels a rejected card placement, a timed banner with a particle burst, and a
 * spring-animated main menu button. The two cursor overlays check the parent cursor's state on
 * every Update and Draw, so they stay frozen and invisible in any other state. InformationText
 * runs a paused event schedule that Show restarts; the schedule reveals the text, fades the bar,
 * removes the banner from the world and then raises CompletedEvent. MainMenuButton advances its
 * curve players by frame milliseconds each Update, and springs pull its text and symbol toward
 * targets that depend on IsSelected.
 */
using System;
using PixelBurst_Core;
using SpriteSheetRuntime;
using IntermediateStructs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    /// <summary>
    /// Cursor overlay for the CantSelect state. Both overrides return before calling the base, so
    /// the base animation does not advance while the cursor is in any other state.
    /// </summary>
    public class NoSelectStatus : CursorStatus
    {
        public NoSelectStatus(Cursor cursor) : base(cursor, "NoSelection")
        {
        }

        public override void Update(GameTime gameTime)
        {
            if (parent.GetCursorStatusState != Cursor.CursorStatusState.CantSelect)
                return;

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (parent.GetCursorStatusState != Cursor.CursorStatusState.CantSelect)
                return;

            base.Draw(gameTime);
        }
    }

    public class ErrorStatusMoveManager
    {
        public enum ErrorStatusState { Misc, InvalidSuite, InvalidFace };
        /// <summary>
        /// The checks run in order and the first match wins. Examples: a 9 of spades on a 7 of
        /// hearts differs in both suite and face, so it gives InvalidSuite. A 9 of hearts on a 7 of
        /// hearts passes the suite test and 9 &gt; 7, so it gives InvalidFace. A 7 of spades on a 7
        /// of hearts matches on face, so it falls through to Misc. Both cards are dereferenced, so
        /// neither may be null.
        /// </summary>
        public static ErrorStatusState GetErrorStatusState(Card lastCard, Card newCard)
        {
            // A special card on either side skips the suite and face tests entirely.
            if (newCard.IsSpecial || lastCard.IsSpecial)
                return ErrorStatusState.Misc;

            if ((newCard.Suite != lastCard.Suite) && (newCard.FaceValue != lastCard.FaceValue))
                return ErrorStatusState.InvalidSuite;

            if (newCard.FaceValue > lastCard.FaceValue)
                return ErrorStatusState.InvalidFace;

            return ErrorStatusState.Misc;
        }
    }

    public class BurstStatus : CursorStatus
    {
        private PixelBurst_Core.Sprite aButton;
        private PBCurvePlayer scaleCurve;

        /// <summary>
        /// The scale curve holds at 0.55 for 2000 ms, dips to 0.5 at 2100 ms and returns to 0.55 at
        /// 2200 ms. This gives the A button a brief shrink-and-return pulse.
        /// </summary>
        public BurstStatus(Cursor cursor) : base(cursor, "Burst")
        {
            aButton = new Sprite();
            aButton.LoadTexture("Controller Images/xboxControllerButtonA");
            aButton.CenterOrigin();

            PBCurve scaleCurveTemp = new PBCurve();
            scaleCurveTemp.AddKey(new CurveKey(0, 0.55f));
            scaleCurveTemp.AddKey(new CurveKey(2000, 0.55f));
            scaleCurveTemp.AddKey(new CurveKey(2100, 0.5f));
            scaleCurveTemp.AddKey(new CurveKey(2200, 0.55f));
            scaleCurveTemp.ComputeTangents(CurveTangent.Linear);

            scaleCurve = new PBCurvePlayer(scaleCurveTemp);
            scaleCurve.PlayCount = -1;
        }

        public override void Update(GameTime gameTime)
        {
            if(parent.GetCursorStatusState != Cursor.CursorStatusState.Burst)
                return;

            scaleCurve.Update(gameTime);
            base.Update(gameTime);

            // Spins at 10 degrees per second scaled by frame time. For example, a 16 ms frame adds
            // 10° × 0.016 = 0.16°, converted to radians.
            rotation += MathHelper.ToRadians(10) * (gameTime.ElapsedGameTime.Milliseconds / 1000.0f);
            // The A button follows the cursor and takes its scale from the curve, so it pulses in
            // place over the cursor.
            aButton.Coords = parent.Coords;
            aButton.Scale = new Vector2(scaleCurve.Evaluate());
        }

        public override void Draw(GameTime gameTime)
        {
            if (parent.GetCursorStatusState != Cursor.CursorStatusState.Burst)
                return;

            // The first pass draws the sprite spinning the opposite way. The rotation is restored
            // right after, so Update keeps accumulating from the real value.
            float originalRotation = Rotation;
            Rotation = -Rotation;
            base.Draw(gameTime);
            Rotation = originalRotation;

            Set3D();

            // The second pass is a glow layer. It uses a separate additive batch with the camera
            // matrix, inside Set3D/Unset3D, at 0.25 larger scale. The scale is subtracted back
            // before End so later passes and Update see the original size.
            spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None, Camera.CameraPositionMatrix);
            Scale += new Vector2(0.25f);
            base.Draw(gameTime);
            Scale -= new Vector2(0.25f);
            spriteBatch.End();

            Unset3D();

            // The third pass draws normal rotation over the two layers, and the A button is drawn
            // last so it sits on top.
            base.Draw(gameTime);
            aButton.Draw(gameTime);
        }
    }
    /// <summary>
    /// Full-width banner that plays a fixed timeline once Show is called: a glow flash with
    /// sparkles, the text fading in, then everything fading out. It ends by removing itself from
    /// the world and raising CompletedEvent.
    /// </summary>
    public class InformationText : PBComponent
    {
        public delegate void Completed();
        public event Completed CompletedEvent;
        private GameScreen gameScreen;
        private SoundManager sound;

        private TextEffect textEffect;
        private EventSchedular eventSchedular;
        private Sprite textBar;
        private Sprite textBarAdd;
        private ColorCurvePlayer textBarAddPlayer;
        private ColorCurvePlayer textBarFadePlayer;
        private DynamicParticleSystem appearSystem;

        public InformationText(GameScreen gameScreen, string str)
        {
            DrawOrder = 1000;
            UpdateOrder = 1000;

            sound = SoundManager.GetSoundManager();
            this.gameScreen = gameScreen;

            textBar = new Sprite();
            textBar.LoadTexture("Menu/NoMovesTextBar");
            textBar.CenterOrigin();
            textBar.UseRectScale = true;
            // The centered origin means these coords place the bar's middle at the screen center.
            // It spans the full desired width and keeps the texture's own height.
            textBar.RectangleCoords = new Rectangle((int)(World.WorldProperties.DesiredResolution.X * 0.5f), (int)(World.WorldProperties.DesiredResolution.Y * 0.5f), (int)World.WorldProperties.DesiredResolution.X, textBar.RectangleCoords.Height);

            // The blur copy shares the bar's center and width but is 550 taller, so its glow
            // spills above and below the bar.
            textBarAdd = (Sprite)textBar.Clone();
            textBarAdd.LoadTexture("Menu/NoMovesTextBar_Blur");
            textBarAdd.CenterOrigin(); 
            Rectangle temp = textBar.RectangleCoords;
            temp.Height += 550;
            textBarAdd.RectangleCoords = temp;

            SpriteFont f = GameFonts.GetFont("Lindsey_XLarge");
            Text t = new Text(str, f, World.WorldProperties.DesiredResolution * 0.5f, Vector2.One, 0, Color.TransparentBlack);
            // The origin is set to half the measured string size. The X offset of that origin is
            // then also subtracted from the coords.
            t.Origin = f.MeasureString(t.TextString) / 2.0f;
            t.Coords -= new Vector2(t.Origin.X, 0.0f);

            // The text fades from transparent to black over 350 ms, stays black, and fades back
            // out over 750 ms on exit.
            ColorCurve entryColor = new ColorCurve();
            entryColor.AddColorKey(Color.TransparentBlack, 0);
            entryColor.AddColorKey(Color.Black, 350);

            ColorCurve mainColor = new ColorCurve();
            mainColor.AddColorKey(Color.Black, 0);

            ColorCurve exitColor = new ColorCurve();
            exitColor.AddColorKey(Color.Black, 0);
            exitColor.AddColorKey(Color.TransparentBlack, 750);


            // Entry drops the text from 10 up to rest over 350 ms. Exit moves it 10 down over 750
            // ms, matching the exit fade length.
            MotionScript entryMotion = new MotionScript();
            entryMotion.AddKey(0, new Vector2(0.0f, -10), MathHelper.ToRadians(0.0f), new Vector2(1.0f));
            entryMotion.AddKey(350, new Vector2(0.0f, 0.0f), 0.0f, new Vector2(1.0f));
            entryMotion.SetTangentType(CurveTangent.Smooth);

            MotionScript mainMotion = new MotionScript();
            mainMotion.AddKey(0, new Vector2(0.0f, 0), 0, Vector2.One);

            MotionScript exitMotion = new MotionScript();
            exitMotion.AddKey(0, new Vector2(0.0f), 0, Vector2.One);
            exitMotion.AddKey(750, new Vector2(0.0f, 10), MathHelper.ToRadians(0.0f), new Vector2(1.0f));

            textEffect = new TextEffect(t, entryColor, exitColor, mainColor, entryMotion, exitMotion, mainMotion, TextEffect.SplitType.JustWord, 0.0f, 125, 65 );
            // The text stays hidden until the 1100 ms step shows it.
            textEffect.Hide();

            // Times are measured from the Reset in Show. At 200 ms the bar becomes opaque, at 1100
            // ms the text appears, at 3500 ms the text and glow are removed, at 5000 ms the bar
            // fades over 750 ms, and at 6000 ms the banner leaves the world. The schedule stays
            // paused until Show.
            eventSchedular = new EventSchedular();
            eventSchedular.Schedule(() => { textBar.Color = Color.White; }, 200);
            eventSchedular.Schedule(() => { textEffect.Reset(); textEffect.Show(); }, 1100);
            eventSchedular.Schedule(() => { Hide(); }, 3500);
            // textBarFadePlayer is assigned later in SetUpCurves. The lambda reads the field only
            // when it fires, so the player exists by then.
            eventSchedular.Schedule(() => { textBarFadePlayer.Reset(); textBarFadePlayer.Play(); textBarFadePlayer.AddToLevel(0, 0); }, 5000);
            // CompletedEvent is invoked without a null check, so a handler has to be subscribed
            // before this step runs.
            eventSchedular.Schedule(() => { RemoveFromWorld(); CompletedEvent(); }, 6000);
            eventSchedular.IsPaused = true;

            SpriteSheet explosionParticles = Game.Content.Load<SpriteSheet>(@"ExplosionParticleSpriteSheet");
            ParticleParameters parameters = new ParticleParameters();
            parameters.startScale = Vector2.One;
            parameters.scaleVariance = new Vector2(0.2f);
            parameters.endScale = Vector2.Zero;
            parameters.lifeTime = 1000f;
            parameters.lifetimeVariance = 1750f;
            parameters.rotationAmt = 3.0f;
            parameters.rotationVariance = 3.0f + 2.0f;
            parameters.Blending = ParticleParameters.BlendType.Additive;
            parameters.Texture = explosionParticles.Texture;
            parameters.SourceRectangle = explosionParticles["ExplosionSparkle"];
            parameters.useAsSpriteSheet = true;
            parameters.speed = 1.0f;
            parameters.speedVariance = 1.0f + 0.5f;
            // Sparkles start white at alpha 150 and end as fully transparent light blue, shrinking
            // from scale 1 to 0 with additive blending.
            parameters.startColor = new Color(Color.White, 150);
            parameters.endColor = new Color(Color.LightBlue, 0);

            appearSystem = new DynamicParticleSystem(2250, Vector2.Zero, 0, 360, 0, ref parameters, DynamicParticleSystem.Priority.LOW);
            // Converts the bar's centered rectangle to a top-left one. For example, width 1280
            // centered at 640 gives X = 0. Particles are therefore bounded by the bar's visible
            // area.
            Rectangle rec = textBar.RectangleCoords;
            rec.X -= textBar.RectangleCoords.Width / 2;
            rec.Y -= textBar.RectangleCoords.Height / 2;
            appearSystem.SetParticleBounds(rec);

            SetUpCurves();
        }

        /// <summary>
        /// The glow player fades textBarAdd in over 200 ms and out by 2000 ms. The fade player
        /// takes the bar from white to transparent over 750 ms and removes itself when done. Both
        /// write colors through EvaluateAction and start paused.
        /// </summary>
        private void SetUpCurves()
        {
            ColorCurve cur = new ColorCurve();
            cur.AddColorKey(Color.TransparentWhite, 0);
            cur.AddColorKey(Color.White, 200);
            cur.AddColorKey(Color.TransparentWhite, 2000);
            textBarAddPlayer = new ColorCurvePlayer(cur);
            textBarAddPlayer.Pause();
            textBarAddPlayer.EvaluateAction = delegate { textBarAdd.Color = textBarAddPlayer.GetColor(); };

            cur = new ColorCurve();
            cur.AddColorKey(Color.White, 0);
            cur.AddColorKey(Color.TransparentWhite, 750);
            textBarFadePlayer = new ColorCurvePlayer(cur);
            textBarFadePlayer.ScriptCompletedEvent += delegate { textBarFadePlayer.RemoveFromWorld(); };
            textBarFadePlayer.EvaluateAction = delegate { textBar.Color = textBarFadePlayer.GetColor(); };
            textBarFadePlayer.Pause();
        }

        /// <summary>
        /// Restarts the whole timeline, so calling it again replays the banner from the start. The
        /// bar is made transparent here and only turns white at the 200 ms step, which leaves the
        /// glow flash visible first. All particles burst at once.
        /// </summary>
        public void Show()
        {
            gameScreen.GetElementManager.StatScreenReset();
            sound.PlaySound("NoMovesAppear");

            textEffect.Visible = false;
            textEffect.Enabled = false;
            eventSchedular.Reset();
            eventSchedular.IsPaused = false;
            textBarAddPlayer.Reset();
            textBarAddPlayer.Play();
            textBarAddPlayer.AddToLevel(0, 0);

            textBar.Color = Color.TransparentWhite;
            appearSystem.Burst(appearSystem.Coords, appearSystem.ParticleCount);
            AddToLevel(0, 0);
        }

        /// <summary>
        /// Runs from the 3500 ms step. It removes the glow player so textBarAdd keeps its last
        /// color.
        /// </summary>
        private void Hide()
        {
            textEffect.Hide();
            textBarAddPlayer.RemoveFromWorld();
        }


        public override void Update(GameTime gameTime)
        {
            // The schedule runs before the text effect, so a step that shows or hides the text
            // takes effect in the same frame.
            eventSchedular.Update(gameTime);
            textEffect.Update(gameTime);
            appearSystem.Update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// Draw order is bar, glow, text, then particles, so the sparkles appear over the text.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            textBar.Draw(gameTime);
            textBarAdd.Draw(gameTime);

            textEffect.Draw(gameTime);
            appearSystem.Draw(gameTime);

            base.Draw(gameTime);
        }
    }

    /// <summary>
    /// Menu entry whose text slides in 55 px from the left while fading to translucent black. When
    /// selected, a symbol fades in, rocks back and forth and springs toward the text. Meanwhile the
    /// text springs 10 px right and turns fully opaque.
    /// </summary>
    public class MainMenuButton : PBComponent, ISelectable
    {
        private bool isSelected;
        // Text to be displayed
        private Text buttonText;
        private Vector2 selectedDesiredLocation;
        private Vector2 unselectedDesiredLocation;

        // Little symbol to appear when selected
        private Sprite symbol;
        private MotionScriptPlayer symbolPlayer;
        private ColorCurvePlayer symbolColorPlayer;
        private Vector2 symbolDesiredLocation;
        private Vector2 symbolStartLocation;
        /// <summary>
        /// Static, so every button constructed reassigns the shared instance.
        /// </summary>
        private static SoundManager sound;

        private MotionScriptPlayer bringTextInPlayer;

        /// <summary>
        /// Static scratch array that every button shares and each constructor replaces. It only
        /// carries a result from CalculateForce to the line that uses it.
        /// </summary>
        private static Vector2[] springForces;
        private Spring symbolSpring;
        private Spring textSpring;
        
        public Action ClickedAction;

        protected bool playDefaultClickedSound = true;

        /// <summary>
        /// Black at alpha 175 of 255, the resting look of an unselected button.
        /// </summary>
        private static Color unselectedTextColor = new Color((byte)0, (byte)0, (byte)0, (byte)175);
        private ColorCurvePlayer textFadeInCurve;
        private ColorCurvePlayer bringTextInFade;

        private float elapsedTime;

        public MainMenuButton(string text, string symbolName, Vector2 textLocation, Color color)
        {
            sound = SoundManager.GetSoundManager();
            buttonText = new Text( text, GameFonts.GetFont("PrimerPrint_Regular"), textLocation, Vector2.One,0, Color.TransparentBlack );
            // The origin sits at the left edge, vertically centered, so textLocation marks where
            // the text starts at its mid-height.
            buttonText.Origin = new Vector2(0.0f, buttonText.Font.MeasureString(text).Y / 2.0f);

            SetUpTextCurves();
            selectedDesiredLocation = buttonText.Coords + new Vector2(10,0);
            unselectedDesiredLocation = buttonText.Coords;

            SpriteSheet menuSymbols = Game.Content.Load<SpriteSheet>(@"MenuSymbolSpriteSheet");
            symbol = new Sprite();
            symbol.Enabled = false;
            symbol.Texture = menuSymbols.Texture;
            Vector2 size = menuSymbols.GetSize(symbolName);
            symbol.SourceRectangle = menuSymbols.SourceRectangle(symbolName);
            symbol.Origin = size / 2.0f;
            symbol.Color = Color.TransparentWhite;

            // The symbol starts 75 px left of the text and springs toward 35 px left once enabled.
            symbolStartLocation = new Vector2(textLocation.X - 75, textLocation.Y);
            symbol.Coords = symbolStartLocation;
            symbolDesiredLocation = new Vector2(textLocation.X - 35, textLocation.Y);

           SetUpSymbolScripts();

           springForces = new Vector2[2];
           symbolSpring = new Spring(0, 0.8f);
           textSpring = new Spring(0, 1.95f);
        }

        /// <summary>
        /// The select fade raises alpha from 175 to 255 over 375 ms and waits for Selected. The
        /// entry fade goes from transparent to 175 over 400 ms and is not paused, so it starts with
        /// the first Update. The entry slide uses the constructor-time coords.
        /// </summary>
        private void SetUpTextCurves()
        {
            ColorCurve cur = new ColorCurve();
            cur.AddColorKey(unselectedTextColor,0);
            cur.AddColorKey(new Color(0,0,0,255), 375);
            textFadeInCurve = new ColorCurvePlayer(cur);
            textFadeInCurve.Pause();

            cur = new ColorCurve();
            cur.AddColorKey(Color.TransparentBlack, 0);
            cur.AddColorKey(unselectedTextColor, 400);
            bringTextInFade = new ColorCurvePlayer(cur);

            MotionScript entryMotion = new MotionScript();
            entryMotion.AddKey(0, buttonText.Coords - new Vector2(55, 0), 0, Vector2.One);
            entryMotion.AddKey(200, buttonText.Coords, 0, Vector2.One);
            bringTextInPlayer = new MotionScriptPlayer(entryMotion); 
        }
        /// <summary>
        /// The symbol fades in over 250 ms. Its rotation cycles -30, -20, -40, -30 over 4000 ms,
        /// and it waits paused until Selected.
        /// </summary>
        private void SetUpSymbolScripts()
        {
            ColorCurve cur = new ColorCurve();
            cur.AddColorKey(Color.TransparentWhite, 0);
            cur.AddColorKey(Color.White, 250);
            symbolColorPlayer = new ColorCurvePlayer(cur);
            symbolColorPlayer.Pause();

            MotionScript mc = new MotionScript();
            mc.AddKey(0, Vector2.Zero, -30, Vector2.One);
            mc.AddKey(1000, Vector2.Zero, -20, Vector2.One);
            mc.AddKey(3000, Vector2.Zero, -40, Vector2.One);
            mc.AddKey(4000, Vector2.Zero, -30, Vector2.One);
            symbolPlayer = new MotionScriptPlayer(mc);
            symbolPlayer.PlayCount = -1;
            symbolPlayer.Pause();
        }

        /// <summary>
        /// Moves the spring targets and snaps the symbol back to its start. The entry slide keeps
        /// the keys built in the constructor.
        /// </summary>
        public virtual void ChangeCoords(Vector2 textLocation)
        {
            buttonText.Coords = textLocation;
            selectedDesiredLocation = buttonText.Coords + new Vector2(10, 0);
            unselectedDesiredLocation = buttonText.Coords;

            symbolStartLocation = new Vector2(textLocation.X - 75, textLocation.Y);
            symbol.Coords = symbolStartLocation;
            symbolDesiredLocation = new Vector2(textLocation.X - 35, textLocation.Y);

        }

        public override void Update(GameTime gameTime)
        {
            if (!Enabled)
                return;

            elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
            // Every player advances by the frame's milliseconds, whether or not it is playing.
            bringTextInPlayer.Update(gameTime.ElapsedGameTime.Milliseconds);
            bringTextInFade.Update(gameTime.ElapsedGameTime.Milliseconds);
            textFadeInCurve.Update(gameTime.ElapsedGameTime.Milliseconds);
            symbolColorPlayer.Update(gameTime.ElapsedGameTime.Milliseconds);
            symbolPlayer.Update(gameTime.ElapsedGameTime.Milliseconds);

            // While the entry slide plays it overrides only X. The Y value comes from the coords.
            if (!bringTextInPlayer.IsPaused)
                buttonText.Coords = new Vector2(bringTextInPlayer.GetPan().X, buttonText.Coords.Y);

            if(!textFadeInCurve.IsPaused)
                buttonText.Color = textFadeInCurve.GetColor();

            // The select fade takes precedence. The entry fade writes color only while the select
            // fade is paused.
            if (!bringTextInFade.IsPaused && textFadeInCurve.IsPaused)
                buttonText.Color = bringTextInFade.GetColor();

            if (symbol.Enabled)
            {
                symbol.Color = symbolColorPlayer.GetColor();
                symbol.Rotate(symbolPlayer.GetRotation());
                // The spring's force toward the symbol target is divided by frame milliseconds and
                // added to the position, so the symbol eases from 75 to 35 px left of the text.
                symbolSpring.CalculateForce(symbol.Coords, symbolDesiredLocation, ref springForces);
                symbol.Coords += springForces[0] / (float)gameTime.ElapsedGameTime.Milliseconds;
            }
            
            // Only IsSelected picks the text target. Selected and Deselected leave the flag
            // unchanged, so callers set both.
            if (isSelected)
            {
                buttonText.Coords += new Vector2(textSpring.CalculateForce(buttonText.Coords.X, selectedDesiredLocation.X).X / gameTime.ElapsedGameTime.Milliseconds, 0);
            }
            else
            {
                buttonText.Coords += new Vector2(textSpring.CalculateForce(buttonText.Coords.X, unselectedDesiredLocation.X).X / gameTime.ElapsedGameTime.Milliseconds, 0);            
            }

            buttonText.Update(gameTime);
            symbol.Update(gameTime);

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
                return;

            buttonText.Draw(gameTime);
            symbol.Draw(gameTime);

            base.Draw(gameTime);
        }
        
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

        /// <summary>
        /// Starts the symbol's fade and rocking. It also pauses the entry fade so it cannot
        /// overwrite the opacity fade.
        /// </summary>
        public virtual void Selected()
        {
            elapsedTime = 0;
            sound.PlaySound("Select2");

            symbolPlayer.Play();
            symbolColorPlayer.Play();
            symbol.Enabled = true;
            textFadeInCurve.Play();
            bringTextInFade.Pause();
        }

        private void ResetSymbol()
        {
            symbol.Coords = symbolStartLocation;
            symbolColorPlayer.Reset();
            symbolColorPlayer.Pause();
            symbolPlayer.Reset();
            symbolPlayer.Pause();
            symbol.Color = Color.TransparentWhite;
            symbol.Enabled = false;
        }
        private void ResetText()
        {
            buttonText.Color = unselectedTextColor;
            textFadeInCurve.Reset();
            textFadeInCurve.Pause();
        }
        
        /// <summary>
        /// Snaps the symbol back hidden at its start and the text to translucent. The text position
        /// is left to the spring in Update.
        /// </summary>
        public virtual void Deselected()
        {
            ResetSymbol();
            ResetText();
        }
        /// <summary>
        /// Does nothing when no ClickedAction is assigned.
        /// </summary>
        public virtual void Clicked()
        {
            if (ClickedAction != null)
                ClickedAction();
        }
    }
}
