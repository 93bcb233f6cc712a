/*
 * A row-clearing effect. ExplodeRow brightens and jitters every card in the row, shows four god
 * rays per card, and restarts a scheduler. At scheduler time 2000, the scheduler plays the camera
 * script, vibration and sounds, and releases the refract, burst and spark effects at the row. It
 * then explodes the row's cards and hides the rays and brightening. At 5000 it cleans up, removes
 * itself and reports through explosionCompleted. Update and Draw drive the sub-effects unless the
 * game is paused.
 */
using PixelBurst_Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace CardGame
{
    public class RowExplosion : PBComponent
    {
        SoundManager sound;
        GameScreen gameScreen;
        int row;
        GodRay[] godRays;
        FullCardBrighten[] cardBrighten;
        ColumnRefract columnRefract;
        ColumnBurst columnBurst;
        DynamicParticleSystem purpleSparkleSystem;
        EventSchedular eventSchedular;

        /// <summary>
        /// CleanUp calls this with no null check, so it must be assigned before the event at 5000
        /// fires.
        /// </summary>
        public System.Action<RowExplosion> explosionCompleted;
        public RowExplosion(GameScreen gameScreen)
        {
            DrawOrder = 750;
            UpdateOrder = 750;
            Visible = false;
            Enabled = false;

            this.sound = SoundManager.GetSoundManager();
            this.gameScreen = gameScreen;

            // BrightenCards uses indices i*4 to i*4+3 for each column, so these 20 rays cover at
            // most 5 columns.
            godRays = new GodRay[20];
            for (int i = 0; i < godRays.Length; i++)
            {
                godRays[i] = new GodRay();
            }
            // One brightening effect per board column, indexed by column in BrightenCards.
            cardBrighten = new FullCardBrighten[GameBoard.BOARD_COLUMNS];
            for (int i = 0; i < cardBrighten.Length; i++)
            {
                cardBrighten[i] = new FullCardBrighten();
            }
            columnRefract = new ColumnRefract();
            columnBurst = new ColumnBurst();
            SpriteSheetRuntime.SpriteSheet spriteSheet = Game.Content.Load<SpriteSheetRuntime.SpriteSheet>("ExplosionParticleSpriteSheet");

            ParticleParameters purpleSparkle = new ParticleParameters()
            {
                startScale = new Vector2(.25f),
                scaleVariance = new Vector2(.3f),
                endScale = Vector2.Zero,
                lifeTime = 500,
                lifetimeVariance = 1750,
                rotationAmt = 1f,
                rotationVariance = 5.5f,
                Blending = ParticleParameters.BlendType.AlphaBlend,
                Texture = spriteSheet.Texture,
                useAsSpriteSheet = true,
                SourceRectangle = spriteSheet["LightningParticle"],
                speed = .5f,
                speedVariance = 1.5f,
                startColor = new Color(Color.White, (byte)255),
                endColor = Color.TransparentWhite
            };
            
            // The system is built once and reused; each explosion bursts its full ParticleCount.
            purpleSparkleSystem = new DynamicParticleSystem(4625, Vector2.Zero, 0, 360, 0, ref purpleSparkle, DynamicParticleSystem.Priority.High);
            
            eventSchedular = new EventSchedular();
            eventSchedular.Schedule(() =>
                {
                    CameraScripts.PlayRowColScript();
                    InputManager.GetInputManager().SetVibration(Microsoft.Xna.Framework.PlayerIndex.One, .45f, .35f, 550);
                    sound.PlaySound("HardExplosion");
                    sound.PlaySound("RowColExplosion");
                    sound.PlaySound("FlangExplosion");
                    // The first remaining card of the exploding row fixes the vertical position
                    // for the refract, burst and spark bounds.
                    Point pos = new Point(0, row);
                    // The scan stops at column 4. If columns 0 and 1 are empty, pos.X ends at 2;
                    // if columns 0 to 4 are all empty, card stays null.
                    Card card = gameScreen.GetGameBoard.GetCard(ref pos);
                    while (card == null && pos.X < 4)
                    {
                        pos.X++;
                        card = gameScreen.GetGameBoard.GetCard(ref pos);
                    }
                    if (card != null)
                    {
                        columnRefract.ReleaseRow(card.Coords.X);
                        columnBurst.ReleaseRow(card);

                        // The spark band spans the full screen width and is 175 tall, starting 75
                        // above the card: a card at Y 400 gives 325 to 500.
                        purpleSparkleSystem.SetParticleBounds(new Rectangle(0,
                                                               (int)(card.Coords.Y - 75),
                                                               World.WorldProperties.ScreenWidth,
                                                               175));
                        purpleSparkleSystem.Burst(card.Coords, purpleSparkleSystem.ParticleCount);
                        purpleSparkleSystem.DrawOrder = 3500;
                        purpleSparkleSystem.AddToLevel();
                    }
                    // The row's cards explode and the rays hide whether or not a card was found
                    // above.
                    FinishRowExplosion();
                    EndExplosion();
                }, 2000);
            eventSchedular.Schedule(() =>
            {
                CleanUp();
                // Pausing and removing the scheduler keeps it idle until the next ExplodeRow
                // resets and unpauses it.
                eventSchedular.IsPaused = true;
                eventSchedular.RemoveFromWorld();
            }, 5000);

            // Paused at construction, so neither event runs before ExplodeRow.
            eventSchedular.IsPaused = true;
        }

        public void ForceEndExplosion()
        {
            // Unlike CleanUp, this path neither hides the component nor raises explosionCompleted.
            eventSchedular.Reset();
            eventSchedular.RemoveFromWorld();
            RemoveFromWorld();
        }

        void CleanUp()
        {
            Visible = false;
            Enabled = false;
            purpleSparkleSystem.RemoveFromWorld();
            RemoveFromWorld();
            // Raised last, after the component is hidden and removed from the world.
            explosionCompleted(this);
        }

        void EndExplosion()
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
        void FinishRowExplosion()
        {
            Point pos = new Point();
            pos.Y = row;
            // Every slot in the row is checked, and empty ones (null) are skipped.
            for (int x = 0; x < GameBoard.BOARD_COLUMNS; x++)
            {
                pos.X = x;
                Card card = gameScreen.GetGameBoard.GetCard(ref pos);
                if (card != null)
                {
                    card.Explode(Vector2.One, 100, 1, 1);
                }
            }
        }

        public void ExplodeRow(int row)
        {
            // Each row explosion raises the chain multiplier by 14 through the element manager.
            gameScreen.GetElementManager.IncreaseChainMultiplier(14);
            eventSchedular.AddToLevel();
            sound.PlaySound("RowColChoir");
            Visible = true;
            Enabled = true;
            // The row must be stored before BrightenCards and before the event at 2000 reads it.
            this.row = row;
            BrightenCards();

            // Reset followed by unpausing restarts the timeline, so both events are timed from
            // this call.
            eventSchedular.Reset();
            eventSchedular.IsPaused = false;

            AddToLevel();
        }

        void BrightenCards()
        {
            Point pos = new Point(0, row);
            for (int i = 0; i < GameBoard.BOARD_COLUMNS; i++)
            {
                pos.X = i;
                Card card = gameScreen.GetGameBoard.GetCard(ref pos);
                // Every slot in the row must hold a card here, because Jitter is called on the
                // result without a null check.
                cardBrighten[i].Show(card);
                card.Jitter(5500, 2, null);
                for (int j = (i * 4); j < (i * 4) + 4; j++)
                {
                    godRays[j].Show(card);
                }
            }
        }

        void UpdateGodRays(GameTime gameTime)
        {
            for (int i = 0; i < godRays.Length; i++)
            {
                godRays[i].Update(gameTime);
            }
        }
        void UpdateCardBrighten(GameTime gameTime)
        {
            for (int i = 0; i < cardBrighten.Length; i++)
            {
                cardBrighten[i].Update(gameTime);
            }
        }
        public override void Update(GameTime gameTime)
        {
            // While the game is paused, the sub-effects freeze and base.Update is skipped as well.
            if (gameScreen.GetGameState == GameScreen.GameState.Paused)
                return;
            UpdateGodRays(gameTime);
            UpdateCardBrighten(gameTime);
            columnBurst.Update(gameTime);
            columnRefract.Update(gameTime);
            base.Update(gameTime);
        }

        void DrawGodRays(GameTime gameTime)
        {
            for (int i = 0; i < godRays.Length; i++)
            {
                godRays[i].Draw(gameTime);
            }
        }
        void DrawCardBrighten(GameTime gameTime)
        {
            for (int i = 0; i < cardBrighten.Length; i++)
            {
                cardBrighten[i].Draw(gameTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // The god rays, the brightening and the burst share one additive batch inside the 3D
            // setup; the base drawing follows after Unset3D.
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
