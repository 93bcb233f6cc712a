/*
 * Plays a timed effect on one board column. ExplodeColumn raises the chain multiplier, brightens
 * each card, shows four god rays per card and starts a scheduler. At 2000 the scheduler shakes the
 * camera, plays sounds, releases the refract, burst and sparkle effects, explodes the column's
 * cards and hides the rays and glows. At 5000 it hides and removes this component and its
 * sparkles, stops itself and calls explosionCompleted. Between these events, Update and Draw drive
 * the helper effects unless the game is paused, and each call reuses the same helpers and
 * overwrites the column field.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpriteSheetRuntime;

using PixelBurst_Core;

namespace CardGame
{
    public class ColumnExplosion2 : PBComponent
    {
        private SoundManager sound;

        private GameScreen gameScreen;

        private int column;

        private GodRay[] godRays;
        private FullCardBrighten[] cardBrighten;
        private ColumnRefract columnRefract;
        private ColumnBurst columnBurst;
        private DynamicParticleSystem purpleSparkleSystem;

        private EventSchedular eventSchedular;

        /// <summary>
        /// Invoked by CleanUp without a null check, so a handler must be attached before the 5000
        /// event fires.
        /// </summary>
        public Action<ColumnExplosion2> explosionCompleted;

        public ColumnExplosion2(GameScreen gameScreen)
        {
            // Starts hidden and disabled; ExplodeColumn switches both on and CleanUp switches them
            // off again.
            DrawOrder = UpdateOrder = 750;

            Visible = false;
            Enabled = false;

            sound = SoundManager.GetSoundManager();

            this.gameScreen = gameScreen;

            // Four rays per board row, indexed by row times four; BrightenCards fills slots c*4 to
            // c*4+3 for row c.
            godRays = new GodRay[4 * GameBoard.BOARD_ROWS];
            for (int i = 0; i < godRays.Length; i++)
            {
                godRays[i] = new GodRay();
            }

            cardBrighten = new FullCardBrighten[GameBoard.BOARD_ROWS];
            for (int i = 0; i < cardBrighten.Length; i++)
            {
                cardBrighten[i] = new FullCardBrighten();
            }

            columnRefract = new ColumnRefract();
            columnBurst = new ColumnBurst();

            SpriteSheet spriteSheet = Game.Content.Load<SpriteSheet>("ExplosionParticleSpriteSheet");

            ParticleParameters purpleSparklesGenerator = new ParticleParameters();
            purpleSparklesGenerator.startScale = new Vector2(0.25f);
            purpleSparklesGenerator.scaleVariance = new Vector2(0.3f);
            purpleSparklesGenerator.endScale = Vector2.Zero;
            purpleSparklesGenerator.lifeTime = 500;
            purpleSparklesGenerator.lifetimeVariance = 1750;
            purpleSparklesGenerator.rotationAmt = 1;
            purpleSparklesGenerator.rotationVariance = 5.5f;
            purpleSparklesGenerator.Blending = ParticleParameters.BlendType.Additive;

            purpleSparklesGenerator.Texture = spriteSheet.Texture;
            purpleSparklesGenerator.useAsSpriteSheet = true;
            purpleSparklesGenerator.SourceRectangle = spriteSheet["LightningParticle"];

            purpleSparklesGenerator.speed = .5f;
            purpleSparklesGenerator.speedVariance = 1.5f;
            purpleSparklesGenerator.startColor = new Color(Color.White, (byte)255);
            purpleSparklesGenerator.endColor = Color.TransparentWhite;

            purpleSparkleSystem = new DynamicParticleSystem(2625, Vector2.Zero, 0, 360, 0, ref purpleSparklesGenerator, DynamicParticleSystem.Priority.Highest);

            eventSchedular = new EventSchedular();
            eventSchedular.Schedule(() =>
            {
                //do 3D shake!!
                CameraScripts.PlayRowColScript();
                InputManager.GetInputManager().SetVibration(PlayerIndex.One, .45f, .35f, 550);
                sound.PlaySound("HardExplosion");
                sound.PlaySound("RowColExplosion");
                sound.PlaySound("FlangExplosion");

                // The first remaining card of the column is the reference card for the burst
                // position.
                Point point = new Point(column, 0);
                Card card = gameScreen.GetGameBoard.GetCard(ref point);
                // Scans rows 0 to 3 down the column for the first card still present. If none is
                // found, the refract, burst and sparkles are skipped, but the cards still explode
                // and the rays are still hidden.
                while (card == null && point.Y < 3)
                {
                    point.Y++;
                    card = gameScreen.GetGameBoard.GetCard(ref point);
                }
                if (card != null)
                {
                    columnRefract.ReleaseCol(card.Coords.X);
                    columnBurst.ReleaseCol(card);

                    // do 666 Magnetic Burst
                    Rectangle rect = new Rectangle();
                    // Sparkles are held to a strip 150 wide and 720 tall whose left edge is the
                    // card's x minus its origin x. For example, a card at x 400 with origin 75
                    // gives a strip from 325 to 475.
                    rect.X = (int)(card.Coords.X - card.Origin.X);
                    rect.Y = 0;
                    rect.Width = 150;
                    rect.Height = 720;
                    purpleSparkleSystem.SetParticleBounds(rect);
                    purpleSparkleSystem.Burst(card.Coords, purpleSparkleSystem.ParticleCount);

                    purpleSparkleSystem.DrawOrder = 3500;
                    purpleSparkleSystem.AddToLevel();
                }

                FinishColumnExplosion();
                EndExplosion();
            }, 2000
            );


            eventSchedular.Schedule(() =>
            {
                CleanUp();

                // After cleanup the scheduler leaves the world and pauses, so its events cannot
                // fire again until ExplodeColumn resets and unpauses it.
                eventSchedular.RemoveFromWorld();
                eventSchedular.IsPaused = true;
            }, 5000
            );
            // Paused from the start; ExplodeColumn resets it, unpauses it and adds it to the
            // level.
            eventSchedular.IsPaused = true;
        }

        public void ForceEndExplosion()
        {
            // Cancels both pending events by resetting and removing the scheduler. Unlike CleanUp,
            // it neither hides the effects nor calls explosionCompleted.
            eventSchedular.Reset();
            eventSchedular.RemoveFromWorld();
            RemoveFromWorld();
        }

        private void CleanUp()
        {
            Visible = false;
            Enabled = false;

            purpleSparkleSystem.RemoveFromWorld();
            RemoveFromWorld();

            explosionCompleted(this);
        }

        private void EndExplosion()
        {
            for (int i = 0; i < godRays.Length; i++)
            {
                godRays[i].Hide();
            }
            for (int i = 0; i < cardBrighten.Length; i++)
            {
                cardBrighten[i].Hide();
            }
        }

        private void FinishColumnExplosion()
        {
            Point point = new Point();
            point.X = column;

            for (int r = 0; r < GameBoard.BOARD_ROWS; r++)
            {
                point.Y = r;
                Card card = gameScreen.GetGameBoard.GetCard(ref point);
                if (card != null)
                {
                    card.Explode(Vector2.One, 100f, 1f, 1);
                }
            }
        }

        public void ExplodeColumn(int column)
        {
            Visible = true;
            Enabled = true;

            // The multiplier rises as soon as the column is triggered, 2000 before the cards
            // actually explode.
            gameScreen.GetElementManager.IncreaseChainMultiplier(10);

            sound.PlaySound("RowColChoir");

            this.column = column;
            BrightenCards();

            // Reset first so both scheduled events count from this call. The component is added
            // afterwards so its Update and Draw drive the effects.
            eventSchedular.Reset();
            eventSchedular.IsPaused = false;
            eventSchedular.AddToLevel();

            AddToLevel();
        }

        private void BrightenCards()
        {
            Point point = new Point(column, 0);
            // Loop variable c walks the column's rows. Each row must hold a card here, since
            // card.Jitter is called on it directly.
            for (int c = 0; c < GameBoard.BOARD_ROWS; c++)
            {
                point.Y = c;
                Card card = gameScreen.GetGameBoard.GetCard(ref point);
                cardBrighten[c].Show(card);
                card.Jitter(5500, 2);

                for (int i = c * 4; i < c * 4 + 4; i++)
                {
                    godRays[i].Show(card);
                }
            }
        }

        private void UpdateGodRays(GameTime gameTime)
        {
            for (int i = 0; i < godRays.Length; i++)
            {
                godRays[i].Update(gameTime);
            }
        }

        private void UpdateCardBrighten(GameTime gameTime)
        {
            for (int i = 0; i < cardBrighten.Length; i++)
            {
                cardBrighten[i].Update(gameTime);
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Returning early also skips base.Update, so the rays, glows, burst and refract stay
            // frozen while the game is paused.
            if (gameScreen.GetGameState == GameScreen.GameState.Paused)
            {
                return;
            }

            UpdateGodRays(gameTime);
            UpdateCardBrighten(gameTime);
            columnBurst.Update(gameTime);
            columnRefract.Update(gameTime);

            base.Update(gameTime);
        }

        private void DrawGodRays(GameTime gameTime)
        {
            for (int i = 0; i < godRays.Length; i++)
            {
                godRays[i].Draw(gameTime);
            }
        }

        private void DrawCardBrighten(GameTime gameTime)
        {
            for (int i = 0; i < cardBrighten.Length; i++)
            {
                cardBrighten[i].Draw(gameTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // The ray, glow and burst Draw calls all run inside this one additive batch;
            // columnRefract is updated in Update but has no draw call here.
            Set3D();
            spriteBatch.Begin(SpriteBlendMode.Additive);

            DrawGodRays(gameTime);
            DrawCardBrighten(gameTime);
            columnBurst.Draw(gameTime);
            spriteBatch.End();
            Unset3D();
            base.Draw(gameTime);
        }
    }
}
