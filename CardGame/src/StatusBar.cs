/*
 * Draws an animated stat bar that pops in with a description, a value and an optional grade.
 * Show() restarts every animation player and starts delay timers for extras. An "A" grade gets a
 * blinking "EXCELLENT!" label, a sparkle burst and a bright flash over the bar. A broken record
 * gets split padlock halves that shake apart and a pulsing "New Record!!!" label. Update()
 * advances every player each frame and copies its current colour, scale, position or rotation onto
 * the sprites, and Draw() paints them. Hide() turns the bar off and detaches its texts and
 * padlocks.
 */
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class StatusBar : Sprite
    {
        //text
        Text description; Text value; Text grade;
        /// <summary>
        /// Static, so the font is looked up once for the type and shared by every bar's
        /// description, value and grade text.
        /// </summary>
        static SpriteFont font = GameFonts.GetFont("PericlesLight_Regular");

        //visual
        Spring spring; Vector2[] springForces; Vector2 desiredLocation; Text excellentText;
        ColorCurvePlayer excellentFadeOut;
        ColorCurvePlayer colorCurve;
        MotionScriptPlayer motionScript;
        /// <summary>
        /// Setter only. It recolours the bar and, in the same step, gives all three texts black
        /// with the bar's alpha, so one fade-in curve on the bar fades the texts too. Draw() writes
        /// base.Color directly to avoid this side effect.
        /// </summary>
        public Color Color { set { base.Color = value; description.Color = new Color(Color.Black, value.A); this.value.Color = new Color(Color.Black, value.A); grade.Color = new Color(Color.Black, value.A); } }
        DynamicParticleSystem excellentParticleSystem;
        ColorCurvePlayer excellentTextColorScript;
        ColorCurvePlayer brightenBarPlayer;
        Color brightenBarColor;
        Timer beginShowExcellent;
        Timer removeExcellentSystem;
        SoundManager sound;

        //container
        ObjectContainer container;

        //new record stuff
        bool wasRecordBroken;
        Text newRecordText;
        Sprite padlockLeft;
        Sprite padlockRight;
        MotionScriptPlayer padLeftScript;
        MotionScriptPlayer padRightScript;
        ColorCurvePlayer brokenLockColorCurve;
        ColorCurvePlayer recordTextColorCurve;
        Timer showBrokenLock;

        //constructor
        public StatusBar()
        {
            // Visible and Enabled start false, so nothing is drawn or updated until Show() is
            // called.
            sound = SoundManager.GetSoundManager();
            Visible = false; Enabled = false;
            var animationDictionary = Game.Content.Load<SpriteSheetRuntime.SpriteSheet>("MenuSymbolSpriteSheet");
            this.Texture = animationDictionary.Texture;
            this.SourceRectangle = animationDictionary["StatsBar"];
            // Centres the origin on the bar. Integer division drops the half pixel, so a width of
            // 301 gives an origin x of 150.
            Origin = new Vector2(SourceRectangle.Value.Width / 2, SourceRectangle.Value.Height / 2);

            this.description = new Text("", font, Vector2.Zero, Vector2.One, 0, Color.TransparentBlack);
            this.value = new Text("", font, Vector2.Zero, Vector2.One, 0, Color.TransparentBlack);
            this.grade = new Text("", font, Vector2.Zero, Vector2.One, 0, Color.TransparentBlack);

            // Half the height of "J" is used as the vertical origin, so each text is vertically
            // centred on its Coords. Show() later replaces the value and grade origins.
            description.Origin = new Vector2(0, font.MeasureString("J").Y / 2);
            value.Origin = description.Origin;
            grade.Origin = value.Origin;

            SpriteFont excellentFont = GameFonts.GetFont("PrimerPrint_Small");
            excellentText = new Text("EXCELLENT!", excellentFont, Vector2.Zero, Vector2.One, 0, Color.TransparentBlack);
            // Centres the label on its Coords. The spring in Update() moves that point.
            excellentText.Origin = excellentFont.MeasureString(excellentText.TextString) / 2;
            SpriteSheetRuntime.SpriteSheet spriteSheet = Game.Content.Load<SpriteSheetRuntime.SpriteSheet>("ExplosionParticleSpriteSheet");
            ParticleParameters settings = new ParticleParameters()
            {
                startScale = new Vector2(1.75f),
                scaleVariance = new Vector2(2.5f),
                endScale = Vector2.Zero,
                lifeTime = 300,
                lifetimeVariance = 600,
                rotationAmt = 3,
                rotationVariance = 5,
                Blending = ParticleParameters.BlendType.AlphaBlend,
                Texture = spriteSheet.Texture,
                useAsSpriteSheet = true,
                SourceRectangle = spriteSheet["SmallSparkleParticle"],
                speed = 1f,
                speedVariance = 2,
                acceleration = new Vector2(0, 10f),
                startColor = new Color(Color.White, 255),
                endColor = new Color(Color.White, 0),
            };
            excellentParticleSystem = new DynamicParticleSystem(425, Vector2.Zero, 0, 360, 0, ref settings, DynamicParticleSystem.Priority.DestroyFirstEmitLastCount);
            excellentParticleSystem.DrawOrder = 550;
            // The particle system is only attached to the level by ShowExcellent() and detached
            // again by removeExcellentSystem.
            excellentParticleSystem.IsLayerIndependent = true;
            beginShowExcellent = new Timer(300, ShowExcellent);
            // Each timer is created paused and out of the world so it cannot fire until Show() or
            // ShowExcellent() resets, resumes and adds it.
            beginShowExcellent.Pause(); beginShowExcellent.RemoveFromWorld();

            removeExcellentSystem = new Timer(1000, () =>
            {
                // The callback stops and detaches its own timer, so it fires once per excellent
                // showing.
                removeExcellentSystem.Reset(); removeExcellentSystem.Pause();
                excellentParticleSystem.RemoveFromWorld();
                removeExcellentSystem.RemoveFromWorld();
            });
            removeExcellentSystem.Pause(); removeExcellentSystem.RemoveFromWorld();

            // Receives the spring output in Update(), where only element 0 is read.
            springForces = new Vector2[2];
            spring = new Spring(0, 0.25f);

            SpriteFont recordFont = GameFonts.GetFont("PericlesLight_Small");
            newRecordText = new Text("New\nRecord!!!", recordFont, Vector2.Zero, Vector2.One, MathHelper.ToRadians(-30), Color.Black);
            // The origin is the full measured size, so the text's bottom-right corner sits on
            // Coords and the -30 degree rotation turns around that corner.
            newRecordText.Origin = recordFont.MeasureString(newRecordText.TextString);


            showBrokenLock = new Timer(550, ShowBrokenLock);
            showBrokenLock.Pause(); showBrokenLock.RemoveFromWorld();

            padlockLeft = new Sprite();
            padlockLeft.Texture = animationDictionary.Texture;
            padlockLeft.SourceRectangle = animationDictionary["PadLock_Broken_Left"];
            // The pivot is 6 px inside the right edge of the left half. The right half pivots 6 px
            // inside its left edge. Both are placed on the same point, so the halves meet at the
            // seam and rotate about it.
            padlockLeft.Origin = new Vector2(padlockLeft.SourceRectangle.Value.Width - 6, padlockLeft.SourceRectangle.Value.Height / 2);
            padlockLeft.Color = Color.TransparentWhite;

            padlockRight = new Sprite();
            padlockRight.Texture = animationDictionary.Texture;
            padlockRight.SourceRectangle = animationDictionary["PadLock_Broken_Right"];
            padlockRight.Origin = new Vector2(6, padlockRight.SourceRectangle.Value.Height / 2);
            padlockRight.Color = Color.TransparentWhite;

            container = new ObjectContainer(this);
            container.AddObject(description);
            container.AddObject(value);
            container.AddObject(grade);

            // Builds the animation players, all paused. Show() and the timers are what start them.
            SetUpScripts();
        }

        void SetUpScripts()
        {
            MotionScript popInScript = new MotionScript();
            // Keys are time, position, rotation and scale. Scale goes from (1,0) to (1,1) over 350
            // time units, so the bar and texts grow vertically out of a flat line.
            popInScript.AddKey(0, Vector2.Zero, 0, new Vector2(1f, 0f));
            popInScript.AddKey(350, Vector2.Zero, 0, new Vector2(1, 1));
            motionScript = new MotionScriptPlayer(popInScript);
            motionScript.Pause();

            ColorCurve fadeIn = new ColorCurve();
            fadeIn.AddColorKey(Color.TransparentWhite, 0);
            fadeIn.AddColorKey(Color.White, 275);
            colorCurve = new ColorCurvePlayer(fadeIn);
            colorCurve.Pause();
            colorCurve.ScriptCompletedEvent += () =>
                {
                    // Pins the bar and its texts to fully opaque white once the fade-in ends.
                    Color = Color.White;
                };

            ColorCurve goAwayNicely = new ColorCurve();
            goAwayNicely.AddColorKey(Color.Black, 0);
            goAwayNicely.AddColorKey(Color.TransparentBlack, 250);
            excellentFadeOut = new ColorCurvePlayer(goAwayNicely);
            excellentFadeOut.Pause();
            excellentFadeOut.ScriptCompletedEvent += () =>
                {
                    // Leaves the label fully transparent after fading out, so it stays hidden
                    // until the next blink.
                    excellentText.Color = Color.TransparentBlack;
                };

            //do blinking
            ColorCurve blinkCurve = new ColorCurve();
            blinkCurve.AddColorKey(Color.Black, 0);
            blinkCurve.AddColorKey(Color.TransparentBlack, 50);
            blinkCurve.AddColorKey(Color.Black, 100);
            excellentTextColorScript = new ColorCurvePlayer(blinkCurve);
            // Each play is one 100-unit blink from black to transparent and back. With PlayCount
            // 5, completion then starts excellentFadeOut.
            excellentTextColorScript.PlayCount = 5;
            excellentTextColorScript.Pause();
            excellentTextColorScript.ScriptCompletedEvent += excellentFadeOut.Play;

            //brighten bar player
            ColorCurve brightBarCurve = new ColorCurve();
            brightBarCurve.AddColorKey(Color.TransparentWhite, 0);
            brightBarCurve.AddColorKey(Color.White, 200);
            // The flash rises to white at 200 and falls back to transparent at 400. Draw() paints
            // it additively over the bar.
            brightBarCurve.AddColorKey(Color.TransparentWhite, 400);
            brightenBarPlayer = new ColorCurvePlayer(brightBarCurve);
            brightenBarPlayer.Pause();
            brightenBarPlayer.ScriptCompletedEvent += () =>
                {
                    // Forces alpha to 0 at the end so Draw() stops adding the overlay.
                    brightenBarColor = Color.TransparentWhite;
                };
            //new record stuff
            ColorCurve brokenColorCurve = new ColorCurve();
            brokenColorCurve.AddColorKey(Color.TransparentWhite, 0);
            brokenColorCurve.AddColorKey(Color.White, 150);
            brokenColorCurve.AddColorKey(Color.White, 400);
            // The padlock halves fade in by 150, hold until 400, and are transparent by 750, while
            // their motion scripts finish at 575.
            brokenColorCurve.AddColorKey(Color.TransparentWhite, 750);
            brokenLockColorCurve = new ColorCurvePlayer(brokenColorCurve);
            brokenLockColorCurve.Pause();

            ColorCurve recordTextCurve = new ColorCurve();
            recordTextCurve.AddColorKey(Color.Black, 0);
            recordTextCurve.AddColorKey(Color.TransparentBlack, 1000);
            recordTextCurve.AddColorKey(Color.Black, 2000);
            recordTextColorCurve = new ColorCurvePlayer(recordTextCurve);
            recordTextColorCurve.Pause();
            // The label pulses from black to transparent and back over 2000 units. Update() copies
            // the colour only while this player is not paused.
            recordTextColorCurve.PlayCount = -1;
        }

        #region show
        public void Show(Vector2 coords, string description, string value, string grade, bool wasRecordBroken = false, float centerOffset = 0)
        {
            sound.PlaySound("ShowStat");
            // Stored for Draw(), which only paints the record label when this flag is set.
            this.wasRecordBroken = wasRecordBroken;
            // The bar sits at zero while the container is rebuilt, and is moved to coords only
            // after that.
            Coords = Vector2.Zero;
            // A new container is needed on each call because Hide() removes the three texts from
            // the old one.
            container = new ObjectContainer(this);
            container.AddObject(this.description);
            container.AddObject(this.value);
            container.AddObject(this.grade);
            this.Visible = true; this.Enabled = true;
            motionScript.Reset(); motionScript.Play();
            colorCurve.Reset(); colorCurve.Play();
            Coords = coords;
            brightenBarColor = Color.TransparentWhite;

            // Exact string match. Only "A" starts the excellent effect, 300 ms later through
            // beginShowExcellent.
            if (grade == "A")
            {
                beginShowExcellent.Reset(); beginShowExcellent.Resume(); beginShowExcellent.AddToLevel(0, 0);
                // The label starts 65 px past the bar's half width, and desiredLocation is 35 px
                // above it, so the spring in Update() drifts it upward.
                excellentText.Coords = coords + new Vector2(Origin.X + 65, 0);
                desiredLocation = excellentText.Coords - new Vector2(0, 35);
                // The particle bounds are the label's on-screen rectangle: top-left at Coords
                // minus Origin, size from MeasureString.
                Rectangle textureBounds = new Rectangle((int)(excellentText.Coords.X - excellentText.Origin.X),
                                                 (int)(excellentText.Coords.Y - excellentText.Origin.Y),
                                                 (int)excellentText.Font.MeasureString(excellentText.TextString).X,
                                                 (int)excellentText.Font.MeasureString(excellentText.TextString).Y);
                excellentParticleSystem.SetParticleBounds(textureBounds);
                excellentParticleSystem.Burst(coords, excellentParticleSystem.ParticleCount);
            }
            if (wasRecordBroken)
            {
                // The lock breaks 550 ms later in ShowBrokenLock().
                showBrokenLock.Reset(); showBrokenLock.Resume(); showBrokenLock.AddToLevel(0, 0);
                padlockRight.Coords = coords;
                padlockLeft.Coords = coords;
                // Half the bar width to the left of coords is the bar's left edge, because the
                // bar's origin is its centre.
                newRecordText.Coords = coords - new Vector2(Origin.X, 0);

                // Both halves wobble through alternating rotations of ±2, ±3 and ±4. By 575 they
                // have slid 15 px apart (left goes left, right goes right) and tilted 5. Update()
                // reads the rotations as degrees.
                MotionScript fallOff = new MotionScript();
                fallOff.AddKey(0, coords, 0, Vector2.One);
                fallOff.AddKey(100, coords, 2, Vector2.One);
                fallOff.AddKey(150, coords, -2, Vector2.One);
                fallOff.AddKey(200, coords, 3, Vector2.One);
                fallOff.AddKey(250, coords, -3, Vector2.One);
                fallOff.AddKey(300, coords, 4, Vector2.One);
                fallOff.AddKey(350, coords, -4, Vector2.One);
                fallOff.AddKey(575, coords - new Vector2(15, 0), 5, Vector2.One);
                // This player is created only on a record-breaking Show(). Update() checks it for
                // null before using it.
                padLeftScript = new MotionScriptPlayer(fallOff);
                padLeftScript.Pause();
                fallOff = new MotionScript();
                fallOff.AddKey(0, coords, 0, Vector2.One);
                fallOff.AddKey(100, coords, 2, Vector2.One);
                fallOff.AddKey(150, coords, -2, Vector2.One);
                fallOff.AddKey(200, coords, 3, Vector2.One);
                fallOff.AddKey(250, coords, -3, Vector2.One);
                fallOff.AddKey(300, coords, 4, Vector2.One);
                fallOff.AddKey(350, coords, -4, Vector2.One);
                fallOff.AddKey(575, coords + new Vector2(15, 0), 5, Vector2.One);
                padRightScript = new MotionScriptPlayer(fallOff);
                padRightScript.Pause();

            }
            // Resets scale and colours to the first frame of the pop-in and fade-in, so nothing
            // from a previous showing flashes before Update() runs.
            this.Scale = new Vector2(1f, 0f);
            this.description.Scale = new Vector2(1, 0);
            this.value.Scale = this.description.Scale;
            this.grade.Scale = this.description.Scale;
            Color = Color.TransparentWhite;
            this.description.Color = Color.TransparentBlack;
            this.value.Color = Color.TransparentBlack;
            this.grade.Color = Color.TransparentBlack;
            excellentText.Color = Color.TransparentBlack;
            padlockLeft.Color = Color.TransparentWhite;
            padlockRight.Color = Color.TransparentWhite;
            this.description.TextString = description;
            this.value.TextString = ": " + value;
            // With an empty grade, the grade text keeps whatever string it already held, which is
            // empty on the first call.
            if (grade != "")
            {
                this.grade.TextString = "Grade: " + grade;
            }
            this.value.Origin = new Vector2(25, (font.MeasureString(this.value.TextString).Y / 2));
            // The grade origin's x is its full width, so its Coords mark its right edge, matching
            // the bottom-right alignment below.
            this.grade.Origin = new Vector2(font.MeasureString(this.grade.TextString).X, (font.MeasureString(this.grade.TextString).Y / 2));

            Rectangle bounds = SourceRectangle.Value.AddRect(new Rectangle((int)Coords.X, (int)Coords.Y, 0, 0));
            bounds.X = bounds.X - ((int)(SourceRectangle.Value.Width + Origin.X) - 15);
            // The layout box spans the bar's height centred on zero and is 60 px narrower than the
            // adjusted source rectangle.
            bounds.Y = -bounds.Height / 2;
            bounds.Width = bounds.Width - 60;
            this.description.AlignTo(bounds, Text.AlignmentType.TopLeft);
            this.value.AlignTo(bounds, Text.AlignmentType.Right);
            this.grade.AlignTo(bounds, Text.AlignmentType.BottomRight);
            // Only the value text is shifted, by centerOffset pixels horizontally.
            this.value.Coords += new Vector2(centerOffset, 0);
        }
        #endregion

        void ShowExcellent()
        {
            // Stops and detaches the one-shot timer that called this method, so it does not fire
            // again.
            beginShowExcellent.Reset(); beginShowExcellent.Pause();
            beginShowExcellent.RemoveFromWorld();

            excellentTextColorScript.Reset();
            excellentTextColorScript.Play();

            brightenBarPlayer.Reset();
            brightenBarPlayer.Play();

            // The particles become part of the level now, and removeExcellentSystem detaches them
            // 1000 ms later.
            excellentParticleSystem.AddToLevel(0, 0);
            removeExcellentSystem.Reset();
            removeExcellentSystem.Resume();
            removeExcellentSystem.AddToLevel(0, 0);
        }

        void ShowBrokenLock()
        {
            showBrokenLock.Reset();
            showBrokenLock.Pause();
            showBrokenLock.RemoveFromWorld();
            recordTextColorCurve.Reset();
            recordTextColorCurve.Play();

            brokenLockColorCurve.Reset();
            brokenLockColorCurve.Play();

            // The halves are drawn at order 1350, independent of layer, and stay in the world
            // until Hide().
            padlockLeft.DrawOrder = 1350;
            padlockLeft.AddToLevel(0, 0);
            padlockLeft.IsLayerIndependent = true;
            padlockRight.DrawOrder = 1350;
            padlockRight.AddToLevel(0, 0);
            padlockRight.IsLayerIndependent = true;

            recordTextColorCurve.Reset();
            recordTextColorCurve.Play();

            padLeftScript.Play();
            padRightScript.Play();
        }

        #region hide
        public void Hide()
        {
            // Disabling stops Update() from advancing any player, and hiding stops Draw().
            Visible = false; Enabled = false;
            description.Coords = Vector2.Zero;
            value.Coords = Vector2.Zero;
            grade.Coords = Vector2.Zero;
            container.RemoveObject(description);
            container.RemoveObject(value);
            container.RemoveObject(grade);

            // The padlocks are the only effect pieces Hide() detaches from the world.
            padlockRight.RemoveFromWorld();
            padlockLeft.RemoveFromWorld();
        }
        #endregion

        public override void Update(GameTime gameTime)
        {
            // A disabled bar advances nothing, so every player and the spring stay frozen.
            if (Enabled == false) { return; }
            motionScript.Update(gameTime);
            colorCurve.Update(gameTime);
            excellentTextColorScript.Update(gameTime);
            excellentFadeOut.Update(gameTime);
            brightenBarPlayer.Update(gameTime);
            brokenLockColorCurve.Update(gameTime);
            recordTextColorCurve.Update(gameTime);
            // While paused, the label keeps its last colour rather than being reset.
            if (recordTextColorCurve.IsPaused == false)
            {
                newRecordText.Color = recordTextColorCurve.GetColor();
            }
            if (padLeftScript != null)
            {

                padLeftScript.Update(gameTime); padRightScript.Update(gameTime);
                // Both halves share one fade colour, and their position and rotation come from
                // their own scripts.
                Color c = brokenLockColorCurve.GetColor();

                padlockLeft.Coords = padLeftScript.GetPan();
                padlockLeft.Rotation = MathHelper.ToRadians(padLeftScript.GetRotation());
                padlockLeft.Color = c;
                padlockRight.Coords = padRightScript.GetPan();
                padlockRight.Rotation = MathHelper.ToRadians(padRightScript.GetRotation());
                padlockRight.Color = c;
            }
            // The same pop-in scale is applied to the bar and all three texts each frame.
            Scale = motionScript.GetScale();
            description.Scale = motionScript.GetScale();
            value.Scale = motionScript.GetScale();
            grade.Scale = motionScript.GetScale();
            Color = colorCurve.GetColor();
            if (excellentTextColorScript.IsPaused == false)
            {
                excellentText.Color = excellentTextColorScript.GetColor();
            }
            // This check comes after the blink check, so when both players run the fade-out colour
            // wins.
            if (excellentFadeOut.IsPaused == false)
            {
                excellentText.Color = excellentFadeOut.GetColor();
            }
            if (brightenBarPlayer.IsPaused == false)
            {
                brightenBarColor = brightenBarPlayer.GetColor();
            }
            spring.CalculateForce(excellentText.Coords, desiredLocation, ref springForces);
            // The spring force is divided by the frame's elapsed milliseconds. With a 16 ms frame
            // the label moves one sixteenth of the force.
            excellentText.Coords += springForces[0] / gameTime.ElapsedGameTime.Milliseconds;
            container.Update(gameTime);

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (Visible == false) { return; }
            base.Draw(gameTime);
            // The overlay pass runs only while the flash has some alpha.
            if (brightenBarColor.A > 0)
            {
                Set3D();
                spriteBatch.Begin(SpriteBlendMode.Additive);
                // The colour is swapped through base.Color, not the Color property, so the texts
                // keep their colour. The bar's own colour is restored for the next frame.
                Color tmp = base.Color;
                base.Color = brightenBarColor;
                base.Draw(gameTime);
                base.Color = tmp;
                spriteBatch.End();
                Unset3D();
            }
            description.Draw(gameTime);
            value.Draw(gameTime);
            grade.Draw(gameTime);
            excellentText.Draw(gameTime);
            // The record label is drawn from the stored flag even though it is never added to the
            // world.
            if (wasRecordBroken)
                newRecordText.Draw(gameTime);
        }
    }
}
