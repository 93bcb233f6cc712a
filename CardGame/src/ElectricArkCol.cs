/*
 * Animates electric arcs along one board column, using a pool of four arc animations. Show starts
 * a timer that, on each tick, takes one pooled arc, places it on a randomly picked row of the
 * column and plays it, until the pool is empty and the timer pauses. Each arc reports back
 * whenever its animation loops, and it is then re-shown on a freshly picked row, so the arcs keep
 * jumping between rows. Consecutive placements alternate between unflipped and fully flipped
 * sprites. Hide pauses the timer and returns every shown arc to the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using PixelBurst_Core;
using SpriteSheetRuntime;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class ElectricArkCol : PBComponent
    {
        /// <summary>
        /// One arc animation placed at a board slot; it stays disabled and invisible until Show,
        /// and its owner calls its Update and Draw.
        /// </summary>
        private class Arc : PBComponent
        {
            private SoundManager sound;
            private GameScreen gameScreen;
            private Animation animation;
            private Point point;

            public Action<Point> arcCompleted;
            public Action<Arc> animationLooped;

            private static Random random = new Random();

            public Point GetPoint
            {
                get { return point; }
            }

            public Arc(GameScreen gameScreen)
            {
                sound = SoundManager.GetSoundManager();
                this.gameScreen = gameScreen;
                Texture2D arc = Game.Content.Load<Texture2D>("Game/ElectricArk");
                animation = new Animation(arc, new Vector2(200, 259), 120);
                animation.AnimationCompletedBehaviour = SpriteSheet.OutOfBoundsBehaviour.Hide;
                animation.Origin = new Vector2(100, 215);
                Enabled = false;
                Visible = false;
            }

            public void Show(Point point, int direction)
            {
                this.point = point;
                // A direction of -1 flips the sprite on both axes, which draws it turned by half a
                // turn; any other value draws it unflipped.
                if(direction == -1)
                {
                    animation.SpriteMirror = SpriteEffects.FlipVertically | SpriteEffects.FlipHorizontally;
                }
                else
                {
                    animation.SpriteMirror = SpriteEffects.None;
                }
                animation.Coords = gameScreen.GetGameBoard.GetSlotPos(ref point);
                Enabled = true;
                Visible = true;
                animation.Reset();
                animation.Play();
                sound.PlaySound("Electric1");
            }

            private void HideArc()
            {
                Enabled = false;
                Visible = false;
                animation.Reset();
                arcCompleted(point);
            }

            public override void Update(GameTime gameTime)
            {
                if (!Enabled)
                {
                    return;
                }
                animation.Update(gameTime);
                // Once the animation has looped, the owner's callback re-shows this arc on a new
                // row, and that Show resets the animation before playing it again.
                if(animation.LoopCount > 0)
                {
                    animationLooped(this);
                }
                base.Update(gameTime);
            }

            public override void Draw(GameTime gameTime)
            {
                if (!Visible)
                {
                    return;
                }
                animation.Draw(gameTime);
                base.Draw(gameTime);
            }
        }

        private GameScreen gameScreen;
        private int column;
        /// <summary>
        /// Arcs move from queuedArcs to visibleArcs in AddNewArc and back in Reset, so the two
        /// together always hold the same four arcs.
        /// </summary>
        private List<Arc> visibleArcs;
        private Queue<Arc> queuedArcs;
        private Timer addArcTimer;
        /// <summary>
        /// Rows an arc may be placed on; picking a row doesn't remove it, and ArcCompleted can
        /// append duplicates, which make that row more likely to be picked.
        /// </summary>
        private List<int> freeSlots;
        private Random random = new Random();
        /// <summary>
        /// Flips between 1 and -1 after every placement and isn't restored by Reset, so the
        /// alternation carries on across Hide and Show.
        /// </summary>
        private int electricDirection = 1;

        public ElectricArkCol(GameScreen gameScreen)
        {
            DrawOrder = 3500;
            this.gameScreen = gameScreen;
            visibleArcs = new List<Arc>(4);
            queuedArcs = new Queue<Arc>(4);
            for(int i = 0; i < 4; i++)
            {
                Arc arc = new Arc(gameScreen);
                arc.arcCompleted = ArcCompleted;
                arc.animationLooped = AnimLoopEvent;
                queuedArcs.Enqueue(arc);
            }
            //1 = topmost, 2 = middle, 3 = bottom
            freeSlots = new List<int>(4) {1, 2, 3};
            addArcTimer = new Timer(100, AddNewArc);
            addArcTimer.Pause();
        }

        private void AnimLoopEvent(Arc arc)
        {
            // The refill keeps MoveToNewPair from indexing an empty list, which would throw.
            if(freeSlots.Count == 0)
            {
                freeSlots.Add(1);
                freeSlots.Add(2);
                freeSlots.Add(3);
            }
            MoveToNewPair(arc);
        }

        private void ArcCompleted(Point point)
        {
            freeSlots.Add(point.Y);
        }

        /// <summary>
        /// Timer callback: each tick releases one more arc, so the four arcs appear one tick apart;
        /// once the pool is empty the timer is reset and paused until the next Show.
        /// </summary>
        private void AddNewArc()
        {
            if(queuedArcs.Count > 0)
            {
                Arc arc = queuedArcs.Dequeue();
                arc.Visible = true;
                arc.Enabled = true;
                visibleArcs.Add(arc);
                MoveToNewPair(arc);
            }
            else
            {
                addArcTimer.Reset();
                addArcTimer.Pause();
            }
        }

        private void MoveToNewPair(Arc arc)
        {
            Point point;
            point.X = column;
            point.Y = freeSlots[random.Next(freeSlots.Count)];
            arc.Show(point, electricDirection);
            // Example: starting at 1, the first arc is drawn unflipped, the second flipped, the
            // third unflipped again.
            electricDirection *= -1;
        }

        public void Show(int column)
        {
            this.column = column;
            addArcTimer.Resume();
        }

        public void Hide()
        {
            addArcTimer.Reset();
            addArcTimer.Pause();
            Reset();
        }

        /// <summary>
        /// Returns every shown arc to the pool, restores rows 1 to 3 and sets the column back to 0.
        /// </summary>
        private void Reset()
        {
            foreach(Arc arc in visibleArcs)
            {
                arc.Enabled = false;
                arc.Visible = false;
                queuedArcs.Enqueue(arc);
            }
            visibleArcs.Clear();
            column = 0;
            freeSlots.Clear();
            //1 = topmost, 2 = middle, 3 = bottom
            for (int i = 1; i < 4; i++)
            {
                freeSlots.Add(i);
            }
        }

        public override void Update(GameTime gameTime)
        {
            foreach(Arc arc in visibleArcs)
            {
                arc.Update(gameTime);
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            foreach(Arc arc in visibleArcs)
            {
                arc.Draw(gameTime);
            }
            base.Draw(gameTime);
        }
    }
}
