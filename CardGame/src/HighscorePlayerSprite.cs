/*
 * One row of the highscore table: a card image at a fixed height, a rank number and a
 * name-and-score line, plus a one-shot sparkle burst over the card. The owning screen builds it
 * hidden and disabled and calls Show to fill the text and start the fade. After that it must call
 * Update and Draw each frame, and DrawParticles separately. The fade-in curve drives the card's
 * color, and Update copies its alpha onto both text lines, so card and text fade in together over
 * 450 ms. FreezeParticles stops the burst and Hide stops the row, and neither clears the text.
 */
using CardGame;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;
using SpriteSheetRuntime;

namespace CardGame
{
    class HighscorePlayerSprite : PBComponent
    {
        /// <summary>
        /// Card image for the row; in Show its Coords and Origin also give the rectangle that
        /// places the texts and bounds the particles.
        /// </summary>
        Sprite highscorePlayer;
        Text initialText;
        Text numText;
        /// <summary>
        /// Plays the 0 to 450 ms fade from transparent to white, and stays paused until Show resets
        /// and plays it.
        /// </summary>
        ColorCurvePlayer fadeInPlayer;
        DynamicParticleSystem showSystem;

        public HighscorePlayerSprite(float yCoord)
        {
            Visible = false;
            Enabled = false;

            Game game = Game;
            // Horizontal center of the design resolution, moved 15 pixels right; the card is
            // centered on this X at the given yCoord.
            Vector2 screenCenter = PixelBurst_Core.World.WorldProperties.DesiredResolution / 2;
            screenCenter.X += 15;

            SpriteSheetRuntime.SpriteSheet sheet = game.Content.Load<SpriteSheetRuntime.SpriteSheet>("MenuSymbolSpriteSheet");
            highscorePlayer = new Sprite();
            highscorePlayer.Texture = sheet.Texture;
            highscorePlayer.SourceRectangle = sheet["HighscorePlayer2"];
            highscorePlayer.CenterSourceRectOrigin();
            highscorePlayer.Coords = new Vector2(screenCenter.X, yCoord);
            // Starts fully transparent so nothing shows before the fade-in begins.
            highscorePlayer.Color = Color.TransparentWhite;

            SpriteSheetRuntime.SpriteSheet starSheet = game.Content.Load<SpriteSheetRuntime.SpriteSheet>("ExplosionParticleSpriteSheet");
            
            ParticleParameters parameters = new ParticleParameters
            {
                startScale = new Vector2(0.55f),
                endScale = new Vector2(0.75f),
                lifeTime = 1500,
                lifetimeVariance = 275,
                rotationAmt = -0.10f,
                rotationVariance = 0.3f,
                Blending = ParticleParameters.BlendType.Additive,
                Texture = starSheet.Texture,
                useAsSpriteSheet = true,
                SourceRectangle = starSheet["SmallSparkleParticle"],
                speed = 0.50f,
                speedVariance = 1.5f,
                acceleration = new Vector2(0f, 0f),
                startColor = new Color(Color.White, (byte)175),
                endColor = Color.TransparentWhite
            };

            showSystem = new DynamicParticleSystem(650, Vector2.Zero, 0, 360, 100, ref parameters, DynamicParticleSystem.Priority.Normal);
            // Not infinite, so particles come out only when Show calls Burst rather than
            // continuously.
            showSystem.IsInfinite = false;

            SpriteFont font = GameFonts.GetFont("PericlesLight_Small");

            numText = new Text("", font, Vector2.Zero, Vector2.One, 0, Color.TransparentBlack);
            // Starts at the card coordinates but is realigned to the card's left edge in Show.
            initialText = new Text("", font, highscorePlayer.Coords, Vector2.One, 0, Color.Black);

            SetUpColorCurves();
        }

        void SetUpColorCurves()
        {
            ColorCurve fadeIn = new ColorCurve();
            fadeIn.AddColorKey(Color.TransparentWhite, 0);
            fadeIn.AddColorKey(Color.White, 450);
            fadeInPlayer = new ColorCurvePlayer(fadeIn);
            // Paused at creation so the curve does not advance before the row is shown.
            fadeInPlayer.Pause();
        }

        /// <summary>
        /// The rank is 1-based, and the screen passes 1 to 10. A null entry shows "???" for an
        /// empty slot. Calling this again restarts the fade and the burst from the start.
        /// </summary>
        public void Show(HighscorePlayer highscore, int index)
        {
            Enabled = true;
            Visible = true;

            highscorePlayer.Color = Color.TransparentWhite;

            fadeInPlayer.Reset();
            fadeInPlayer.Play();

            // Rectangle covering the card on screen. Coords minus Origin give its top-left; for
            // example, coords (655,130) with origin (50,20) give a top-left of (605,110).
            var rect = new Rectangle((int)highscorePlayer.Coords.X, (int)highscorePlayer.Coords.Y,
                highscorePlayer.SourceRectangle.Value.Width,
                highscorePlayer.SourceRectangle.Value.Height);

            rect.X -= (int)highscorePlayer.Origin.X;
            rect.Y -= (int)highscorePlayer.Origin.Y;

            // UnFreeze undoes a FreezeParticles from an earlier hide before the new burst.
            showSystem.UnFreeze();
            showSystem.SetParticleBounds(rect);
            showSystem.Burst(showSystem.Coords, showSystem.ParticleCount);

            if (highscore != null)
            {
                // The score is truncated to an int and formatted with the invariant culture, so
                // the digits do not depend on the machine's culture settings.
                initialText.TextString = highscore.name + " with a harmony of " + ((int)highscore.score).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            else
            {
                initialText.TextString = "???";
            }

            // Text alpha is reset to zero so the text fades in with the card; UpdateTransitions
            // raises it.
            initialText.Color = Color.TransparentBlack;
            // Origin is recomputed on every Show because the measured string changes.
            initialText.Origin = initialText.Font.MeasureString(initialText.TextString) / 2;

            numText.TextString = index.ToString();

            if (numText.TextString.Length < 2)
            {
                // For single-digit ranks the origin X is minus half the width of "10", which
                // shifts 1 to 9 right so they line up with 10. If "10" measures 20 wide, the
                // origin is (-10, h/2).
                numText.Origin = new Vector2((-numText.Font.MeasureString("10").X / 2), numText.Font.MeasureString(numText.TextString).Y / 2);
            }

            else
            {
                // Two-digit ranks, which here means only 10, get a small fixed offset instead.
                numText.Origin = new Vector2(-4, numText.Font.MeasureString(numText.TextString).Y / 2);
            }

            numText.AlignTo(rect, Text.AlignmentType.Middle);
            // Adds an extra 8-pixel shift right after the number is centered on the card.
            numText.Coords += new Vector2(8, 0);
            numText.Color = Color.TransparentBlack;
            initialText.AlignTo(rect, Text.AlignmentType.Left);
        }

        public void FreezeParticles()
        {
            showSystem.FreezeSystem();
        }

        public void Hide()
        {
            Visible = false;
            Enabled = false;
        }

        void UpdateTransitions(GameTime gameTime)
        {
            fadeInPlayer.Update(gameTime);
            highscorePlayer.Color = fadeInPlayer.GetColor();
            // Keeps the text's RGB but takes the card's current alpha, so text and card fade in
            // together.
            initialText.Color = new Color(initialText.Color, highscorePlayer.Color.A);
            // The rank copies the name text's color, so it ends up black with the same alpha.
            numText.Color = initialText.Color;
        }

        public override void Update(GameTime gameTime)
        {
            // A disabled row skips fade and particle updates, so a hidden row's burst stays where
            // it stopped.
            if (Enabled == false)
                return;

            UpdateTransitions(gameTime);

            highscorePlayer.Update(gameTime);
            initialText.Update(gameTime);
            numText.Update(gameTime);
            showSystem.Update(gameTime);
        }

        /// <summary>
        /// Kept apart from Draw so the owner can draw particles outside its sprite batch.
        /// </summary>
        public void DrawParticles(GameTime gameTime)
        {
            if (!Visible)
                return;

            showSystem.Draw(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
                return;

            // The card is drawn first so both text lines sit on top of it.
            highscorePlayer.Draw(gameTime);
            numText.Draw(gameTime);
            initialText.Draw(gameTime);
        }
    }
}
