/*
 * Owns and drives the card-explosion visuals, either as object pools or as single instances, and
 * exposes methods that take an effect from a pool and show it. Ring explosions are returned to
 * their pools by Update once they turn invisible. Row and column explosions, holy card explosions
 * and particles come back through completion callbacks. Two timers are paused and detached at
 * construction and advanced by hand from Update, which does nothing while the game is paused. One
 * of them drives ExplodeSurrounding's staged sequence: levels are pushed onto a stack and popped
 * one per firing. Draw renders particles in a 3D pass, then alpha-blended ring bodies, holy
 * explosions with one/inverse-source-alpha blending, additive ring overlays, and finally the
 * flames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    public class ExplosionManager : PBComponent
    {
        GameScreen gameScreen;

        ObjectPool<Lv1Explosion> rings;
        ObjectPool<Lv2Explosion> largeRings;
        ObjectPool<Lv3Explosion> lv3Rings;

        ObjectPool<HolyExplosion> holyCardExplosions;
        ObjectPool<CardExplodeParticle> cardExplodeParticles;

        Lv4Explosion lv4Explosion;

        HolyFlame[] holyFlames;
        HolyFlameExplosion holyExplosion;
        HolyExplosionManager holyExplosionMgr;

        ObjectPool<ColumnExplosion2> colExplosionPool;
        ObjectPool<RowExplosion> rowExplosionPool;
        /// <summary>
        /// Fires FinishRowExplosion after 350 timer units, which then explodes every card in row
        /// rowToExplode.
        /// </summary>
        Timer explodeRow;
        int rowToExplode;

        SoundManager sound;
        /// <summary>
        /// beginLevelExplosions, delayOffset, referenceCard, levelsToExplode and adjacentCards
        /// together hold the state of one ExplodeSurrounding sequence; a new call overwrites the
        /// reference card and delay and pushes more levels.
        /// </summary>
        Timer beginLevelExplosions;
        float delayOffset;
        Card referenceCard;
        Stack<int> levelsToExplode;
        /// <summary>
        /// Reused on every level, filled by reference by FindAdjacentCardsHollow.
        /// </summary>
        List<Card> adjacentCards;

        FlareManager flareManager;
        PlasmaManager plasmaManager;
        BurstStateGlowManager burstGlowManager;

        /// <summary>
        /// Only supplies the random start heights of the holy flames.
        /// </summary>
        Random random = new Random();

        public ExplosionManager(GameScreen gScreen) 
        {
            sound = SoundManager.GetSoundManager();
            gameScreen = gScreen;

            holyExplosionMgr = new HolyExplosionManager();

            rings = new ObjectPool<Lv1Explosion>(21, delegate()
            {
                return new Lv1Explosion();
            });
            largeRings = new ObjectPool<Lv2Explosion>(1, delegate()
            {
                return new Lv2Explosion();
            });
            lv3Rings = new ObjectPool<Lv3Explosion>(1, delegate()
            {
                return new Lv3Explosion();
            });
            holyCardExplosions = new ObjectPool<HolyExplosion>(20, delegate()
            {
                return new HolyExplosion(holyExplosionMgr);
            });
            lv4Explosion = new Lv4Explosion();

            cardExplodeParticles = new ObjectPool<CardExplodeParticle>(7, delegate()
            {
                CardExplodeParticle p = new CardExplodeParticle();
                // A particle returns itself to the pool when its hidden event fires, so
                // ReleaseLv1Explosion needs no matching return call.
                p.ParticleHiddenEvent += new CardExplodeParticle.ParticleHidden(ex_ParticleHiddenEvent);
                return p;
            });

            // These factories set explosionCompleted, so each instance returns itself to its pool
            // when it finishes.
            colExplosionPool = new ObjectPool<ColumnExplosion2>(2, ConstructColumnExplosion);
            rowExplosionPool = new ObjectPool<RowExplosion>(2, ConstructRowExplosion);

            explodeRow = new Timer(350, new Timer.Action(FinishRowExplosion));
            // Paused and removed from the world so it advances only through UpdateTimers.
            explodeRow.Pause();
            explodeRow.RemoveFromWorld();

            levelsToExplode = new Stack<int>(5);
            adjacentCards = new List<Card>(20);
            // A zero time limit means the first level explodes on the first update after a
            // sequence starts.
            beginLevelExplosions = new Timer(0f, ExplodeLevel);
            beginLevelExplosions.Pause();
            beginLevelExplosions.RemoveFromWorld();

            flareManager = new FlareManager();
            plasmaManager = new PlasmaManager();
            burstGlowManager = new BurstStateGlowManager();

            holyFlames = new HolyFlame[2];
            holyFlames[0] = new HolyFlame(this);
            holyFlames[1] = new HolyFlame(this);

            holyExplosion = new HolyFlameExplosion(gameScreen);

            DrawOrder = 2000;
            UpdateOrder = 2000;
            IsLayerIndependent = false;
        }

        public ColumnExplosion2 ConstructColumnExplosion()
        {
            return new ColumnExplosion2(gameScreen)
            {
                explosionCompleted = delegate(ColumnExplosion2 c)
                {
                    // The delegate captures the pool field, tying every constructed instance back
                    // to this pool.
                    colExplosionPool.Return(c);
                }
            };
        }
        public RowExplosion ConstructRowExplosion()
        {
            return new RowExplosion(gameScreen)
            {
                explosionCompleted = delegate(RowExplosion e)
                {
                    rowExplosionPool.Return(e);
                }
            };
        }
        /// <summary>
        /// Holy flames fly in from offscreen. This function sets them up to fly at the middle of the screen at which
        /// point they should be created as explosions
        /// </summary>
        public void ReleaseHolyFlamesAsExplosions()
        {
            // if either flame is visible, don't do anything
            if (holyFlames[0].Visible || holyFlames[1].Visible)
            {
                return;
            }
            if (holyExplosion.Visible)
            {
                return;
            }

            // position 1
            Vector2 pos1 = new Vector2();
            // Starts 500 pixels left of the screen at a random height from 0 to ScreenHeight minus
            // 1, since Random.Next excludes its upper bound.
            pos1.X = -500;
            pos1.Y = random.Next(0, WorldProperties.ScreenHeight);

            // velocity direction 1, aimed towards the center of the screen
            Vector2 velDir1 = WorldProperties.DesiredResolution * 0.5f - pos1;
            // Example: with a 1280x720 resolution and start (-500, 100), the vector to the centre
            // (640, 360) is (1140, 260), which normalises to about (0.975, 0.222).
            velDir1.Normalize();


            // position 2
            Vector2 pos2 = new Vector2();
            pos2.X = WorldProperties.ScreenWidth + 500;
            pos2.Y = random.Next(0, WorldProperties.ScreenHeight);

            // velocity direction 2, aimed towards the center of the screen
            Vector2 velDir2 = WorldProperties.DesiredResolution * 0.5f - pos2;
            velDir2.Normalize();


            // Each flame receives the other as its partner, so the two are linked while flying
            // towards the centre.
            holyFlames[0].ShowAsExplosion(pos1, velDir1, holyFlames[1]);
            holyFlames[1].ShowAsExplosion(pos2, velDir2, holyFlames[0]);

            sound.PlaySound("Holy Flame Explosion_Pt2");
        }
        /// <summary>
        /// Holy explosion are created when the player clicks on the aura counter, causing all cards on the map
        /// to explode. (They're silver, sparkling circles
        /// </summary>
        public void ReleaseHolyExplosion()
        {
            holyExplosion.Show();
        }

        /// <summary>
        /// Releases a ring
        /// </summary>
        public void IssueRing(Vector2 coords, Vector2 size, float intensity, int explosionLevel)
        {
            // Levels other than 1 to 4 fall through every branch and show nothing.
            if( explosionLevel == 1 ) // standard ring explosion
                IssueLv1Ring( coords, size, intensity );
            else if (explosionLevel == 2) // grows bigger and is emitted by more significant card events
                IssueLv2Ring( coords, size, intensity );
            else if( explosionLevel == 3 ) // a highly charged oval booms out from the card
                IssueLv3Ring( coords, size, intensity );
            else if( explosionLevel == 4 ) // level 4 explosion (used as pre-explosion for level 4 burst states and 'holy' cards in a burst state)
                lv4Explosion.Show( coords, size, intensity );
        }
        private void IssueLv1Ring(Vector2 coords, Vector2 size, float intensity)
        {
            // create a new ring, and execute it
            rings.Dequeue().Show(coords, size, intensity);
        }
        private void IssueLv2Ring(Vector2 coords, Vector2 size, float intensity)
        {
            // create a new ring, and execute it
            largeRings.Dequeue().Show(coords, size, intensity);
        }
        private void IssueLv3Ring(Vector2 coords, Vector2 size, float intensity)
        {
            lv3Rings.Dequeue().Show(coords, size, intensity);
        }
        /// <summary>
        /// Returns true if explosions are queued up to happen on the board
        /// </summary>
        public bool IsHoldIssued()
        {
            // The final level is popped before it explodes, so this turns false as soon as the
            // last level fires, even though the timer pauses only on the next firing.
            return levelsToExplode.Count > 0;
        }
        /// <summary>
        /// The timer is stopped and any pending levels are dropped, so IsHoldIssued reports false.
        /// </summary>
        public void BreakExplosions()
        {
            // Pausing, resetting and clearing the stack together stop any remaining levels from
            // firing.
            beginLevelExplosions.Pause();
            beginLevelExplosions.Reset();
            levelsToExplode.Clear();

            burstGlowManager.ForceEndAll();

            // Detaches this component and the glow and plasma managers; the flare manager stays
            // attached. EnableExplosions re-adds the same three.
            RemoveFromWorld();
            burstGlowManager.RemoveFromWorld();
            plasmaManager.RemoveFromWorld();

            foreach (var rowExplosion in rowExplosionPool.GetActiveObjects)
                rowExplosion.ForceEndExplosion();

            foreach (var explosion in colExplosionPool.GetActiveObjects)
                explosion.ForceEndExplosion();
        }
        public void EnableExplosions()
        {
            AddToLevel(0, 0);
            burstGlowManager.AddToLevel(0, 0);
            plasmaManager.AddToLevel(0, 0);
        }
        /// <summary>
        /// Explodes cards surrounding the 'card' paramter, in a box formation (or 'levels' worth of cards on the level)
        /// </summary>
        public void ExplodeSurrounding(Card card, int levels, float delayOffset)
        {
            // Pushing from high to low makes pops return 1 first, so rings expand outward: levels
            // 3 pushes 3, 2, 1 and explodes 1, 2, 3. Zero or negative levels push nothing, and the
            // timer then pauses itself on its first firing.
            for (int i = levels; i >= 1; i--)
                levelsToExplode.Push(i);

            // record our information and begin the burst explode sequence
            referenceCard = card;
            this.delayOffset = delayOffset;
            // A zero limit fires the innermost level on the next update; ExplodeLevel switches the
            // limit to delayOffset for the later levels.
            beginLevelExplosions.TimeLimit = 0f;
            beginLevelExplosions.Reset();
            beginLevelExplosions.Resume();
        }
        /// <summary>
        /// Finds the cards on the boxed level determined by the explode surrounding function, and explode the cards
        /// on that level
        /// </summary>
        private void ExplodeLevel()
        {
            // Resetting on each firing restarts the countdown. Example: levels 3 with delayOffset
            // 200 fires level 1 at once, level 2 about 200 units later and level 3 about 400 units
            // later, then pauses on the following firing.
            beginLevelExplosions.Reset();
            if (levelsToExplode.Count > 0)
            {
                beginLevelExplosions.TimeLimit = delayOffset;
                int level = levelsToExplode.Pop();

                // Fills adjacentCards with the hollow ring of cards at distance level around the
                // reference card.
                gameScreen.GetGameBoard.FindAdjacentCardsHollow(referenceCard, ref adjacentCards, level);

                bool exploded = false;
                foreach (var refCard in adjacentCards)
                {
                    refCard.BulkExplode(new Vector2(
                        3f), 1f);

                    exploded = true;
                }
                // The sound plays once per level, and only when that ring held at least one card.
                if (exploded)
                {
                    Microsoft.Xna.Framework.Audio.Cue cue = sound.PlaySound("BulkExplosion");
                    if (cue != null)
                        cue.SetVariable("Volume", 45f);
                }
            }
            else
                beginLevelExplosions.Pause();
        }

        /// <summary>
        /// Shows a 'cross' type explosion going across a column
        /// </summary>
        public void ExplodeColumn(int x)
        {
            ColumnExplosion2 e = colExplosionPool.Dequeue();
            // A null from the pool is skipped, so no column explosion is shown in that case.
            if(e != null)
            e.ExplodeColumn(x);
        }
        /// <summary>
        /// Shows a cross type explosion going accross a row
        /// </summary>
        public void ExplodeRow(int y)
        {
            RowExplosion e = rowExplosionPool.Dequeue();
            if(e != null)
                e.ExplodeRow(y);
        }
        private void FinishRowExplosion()
        {
            // Reset and Pause make this a one-shot: the timer fires once for each time it is
            // resumed.
            explodeRow.Reset();
            explodeRow.Pause();
            Point coords = new Point(0, rowToExplode);

            // Cells holding no card are skipped; every other card in the row across BOARD_COLUMNS
            // explodes.
            for (int i = 0; i < GameBoard.BOARD_COLUMNS; i++)
            {
                coords.X = i;
                Card card = gameScreen.GetGameBoard.GetCard(ref coords);
                if (card != null)
                    card.Explode(Vector2.One, 100, 1f, 1);
            }
        }

        /// <summary>
        /// Called only from Update, so both timers freeze while the game is paused.
        /// </summary>
        private void UpdateTimers(GameTime gameTime)
        {
            beginLevelExplosions.Update(gameTime);
            explodeRow.Update(gameTime);
        }
        public void ReleaseFlare(Card parent)
        {
            flareManager.ReleaseFlare(parent);
        }
        public void ReleasePlasma(Card parent)
        {
            plasmaManager.ReleasePlasma(parent);
        }
        public void ReleaseBurstStateGlow(Card parent)
        {
            burstGlowManager.Release(parent);
        }
        public void SpeedUpStatBurstGlows(float amt)
        {
            burstGlowManager.SpeedUp(amt);
        }

        public void ReleaseBurstStateGlowAsExplosion(Card parent)
        {
            burstGlowManager.ReleaseAsExplosion(parent);
        }

        public void ReleaseHolyCardExplosion(Vector2 coords)
        {
            // The holy explosion manager is shown when the first instance becomes active, and
            // ReturnHolyExplosionInstance hides it when the last one returns; the active count
            // acts as a reference count.
            if (holyCardExplosions.ActiveObjectCount == 0)
                holyExplosionMgr.Show();

            holyCardExplosions.Dequeue().Show(coords, ReturnHolyExplosionInstance);
        }

        void ReturnHolyExplosionInstance(HolyExplosion explosion)
        {
            holyCardExplosions.Return(explosion);
            if (holyCardExplosions.ActiveObjectCount == 0)
                holyExplosionMgr.Hide();
        }
        public void ReleaseLv1Explosion(Card card)
        {
            cardExplodeParticles.Dequeue().Show(card);
        }
        void ex_ParticleHiddenEvent(CardExplodeParticle particle)
        {
            cardExplodeParticles.Return(particle);
        }

        public override void Update(GameTime gameTime)
        {
            // A paused game advances nothing here, including the timers and the flames.
            if (gameScreen.GetGameState == GameScreen.GameState.Paused)
                return;

            UpdateTimers(gameTime);

            holyFlames[0].Update(gameTime);
            holyFlames[1].Update(gameTime);

            holyExplosion.Update(gameTime);

            holyExplosionMgr.Update(gameTime);

            for (int i = rings.ActiveObjectCount - 1; i >= 0; i--)
            {
                rings.GetActiveObjects[i].Update(gameTime);
            }
            for (int i = largeRings.ActiveObjectCount - 1; i >= 0; i--)
            {
                largeRings.GetActiveObjects[i].Update(gameTime);
            }
            for (int i = lv3Rings.ActiveObjectCount - 1; i >= 0; i--)
            {
                lv3Rings.GetActiveObjects[i].Update(gameTime);
            }
            for (int i = holyCardExplosions.ActiveObjectCount - 1; i >= 0; i--)
            {
                holyCardExplosions.GetActiveObjects[i].Update(gameTime);
            }

            // Visibility is checked in a separate pass after all updates. Iterating from the end
            // keeps the indices of unvisited entries valid if Return removes the item from the
            // active list.
            for (int i = rings.ActiveObjectCount - 1; i >= 0; i--)
            {
                if( !rings.GetActiveObjects[i].Visible )
                    rings.Return(rings.GetActiveObjects[i]);
            }
            for (int i = largeRings.ActiveObjectCount - 1; i >= 0; i--)
            {
                if( !largeRings.GetActiveObjects[i].Visible )
                    largeRings.Return(largeRings.GetActiveObjects[i]);
            }
            for (int i = lv3Rings.ActiveObjectCount - 1; i >= 0; i--)
            {
                if( !lv3Rings.GetActiveObjects[i].Visible )
                    lv3Rings.Return(lv3Rings.GetActiveObjects[i]);
            }
            // Particles are not returned here; they go back through ParticleHiddenEvent.
            for (int i = 0; i < cardExplodeParticles.ActiveObjectCount; i++)
            {
                cardExplodeParticles.GetActiveObjects[i].Update(gameTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            Set3D();
            // The shared particle render states are set once, and only when at least one particle
            // is active.
            if (cardExplodeParticles.ActiveObjectCount > 0)
            {
                ParticleParameters dp = CardExplodeParticle.ExplosionParticleParamters;
                DynamicParticleSystem.SetSystemRenderStates(ref dp);
            }
            for (int i = cardExplodeParticles.ActiveObjectCount - 1; i >= 0; i--)
            {
                cardExplodeParticles.GetActiveObjects[i].Draw(gameTime);
            }
            Unset3D();


            // Draw SOLIDS
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred,
                         SaveStateMode.None, Camera.CameraPositionMatrix);

            // Solid pass: draws each ring's body with alpha blending before the additive pass
            // draws its overlay on top.
            for (int i = 0; i < rings.GetActiveObjects.Count; i++)
            {
                rings.GetActiveObjects[i].DrawExplosion(gameTime);
            }
            for (int i = 0; i < largeRings.GetActiveObjects.Count; i++)
            {
                largeRings.GetActiveObjects[i].DrawExplosion(gameTime);
            }
            for (int i = 0; i < lv3Rings.GetActiveObjects.Count; i++)
            {
                lv3Rings.GetActiveObjects[i].DrawExplosion(gameTime);
            }

            spriteBatch.End();

            if (holyCardExplosions.ActiveObjectCount > 0)
            {
                // Immediate sort mode applies the blend states set right after Begin to these
                // draws, giving one/inverse-source-alpha (premultiplied) blending.
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate,
                    SaveStateMode.None, Camera.CameraPositionMatrix);
                Game.GraphicsDevice.RenderState.SourceBlend = Blend.One;
                Game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

                for (int i = holyCardExplosions.ActiveObjectCount - 1; i >= 0; i--)
                {
                    holyCardExplosions.GetActiveObjects[i].Draw(gameTime);
                }
                spriteBatch.End();
            }

            // Draw Transparencies
            spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred,
                    SaveStateMode.None, Camera.CameraPositionMatrix);

            // Additive pass over the same ring pools, in the same order as the solid pass.
            for (int i = 0; i < rings.GetActiveObjects.Count; i++)
            {
                rings.GetActiveObjects[i].Draw(gameTime);
            }
            for (int i = 0; i < largeRings.GetActiveObjects.Count; i++)
            {
                largeRings.GetActiveObjects[i].Draw(gameTime);
            }
            for (int i = 0; i < lv3Rings.GetActiveObjects.Count; i++)
            {
                lv3Rings.GetActiveObjects[i].Draw(gameTime);
            }
            spriteBatch.End();
            
            Unset3D();

            // The flames and the flame explosion draw after every batch is closed.
            holyFlames[0].Draw(gameTime);
            holyFlames[1].Draw(gameTime);
            holyExplosion.Draw(gameTime);
        }
    }
}
