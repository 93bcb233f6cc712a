/*
 * Keeps the chain of arrows shown between cards, in the order they were added, and hands out
 * arrows from a pool built in the constructor. Plain arrows go back to the pool when hidden from
 * either end. The single double-sided arrow is reused directly and never enters the pool. Burst,
 * press, wiggle and fade requests are forwarded to the listed arrows.
 */
#region Using Statements
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using PixelBurst_Core;
#endregion

namespace CardGame
{
    public class ArrowManager : PBComponent
    {
        private List<Arrow> arrows;
        private Queue<Arrow> preCreatedArrows;
        private DoubleSidedArrow dblSidedArrow;

        public ArrowManager(GameScreen gameScreen)
        {
            // The list's capacity is 21, and the loop uses it to pre-build 21 plain arrows.
            arrows = new List<Arrow>(21);
            preCreatedArrows = new Queue<Arrow>(21);

            for (int x = 0; x < arrows.Capacity; x++)
            {
                Arrow arrow = new Arrow(gameScreen.GetGameBoard);
                preCreatedArrows.Enqueue(arrow);
            }

            dblSidedArrow = new DoubleSidedArrow(gameScreen.GetGameBoard);
        }

        public void AddArrow(Card c1, Card c2)
        {
            // Queue.Dequeue throws on an empty queue, so more than 21 plain arrows can't be shown
            // at once.
            Arrow arrow = preCreatedArrows.Dequeue();

            if (arrow != null)
            {
                arrow.SetOrientation(c1, c2);
                arrow.Show();
                arrows.Add(arrow);
            }
        }

        public void AddDblSidedArrow(Card c1, Card c2)
        {
            dblSidedArrow.SetOrientation(c1, c2);
            dblSidedArrow.Show();
            arrows.Add(dblSidedArrow);
        }

        public void HideEndArrow()
        {
            if (arrows.Count == 0) { return; }

            Arrow arrow = arrows[arrows.Count - 1];
            arrow.GentleHide();
            if (!(arrow is DoubleSidedArrow))
            {
                preCreatedArrows.Enqueue(arrow);
            }
            arrows.RemoveAt(arrows.Count - 1);
        }

        public void HideBeginArrow()
        {
            if (arrows.Count == 0) { return; }

            // The oldest arrow goes out with the exploding fade and is queued for reuse while that
            // fade is still playing.
            arrows[0].ExplosionHide();
            if(!(arrows[0] is DoubleSidedArrow))
            {
                preCreatedArrows.Enqueue(arrows[0]);
            }
            arrows.RemoveAt(0);
        }

        public void CancelArrows()
        {
            foreach (Arrow arrow in arrows)
            {
                // Re-enabling first lets the fade run on an arrow paused by TogglePause, since
                // Arrow.Update does nothing while disabled.
                arrow.Enabled = true;
                arrow.ExplosionHide();

                if(!(arrow is DoubleSidedArrow))
                {
                    preCreatedArrows.Enqueue(arrow);
                }
            }
            arrows.Clear();
        }

        public void CancelGroup(int cancelCount)
        {
            // HideBeginArrow returns on an empty list, so a count larger than the list only
            // empties it.
            for (int x = 0; x < cancelCount; x++)
            {
                HideBeginArrow();
            }
        }

        public void SetBurstState()
        {
            int count = 0;
            foreach (Arrow arrow in arrows)
            {
                // Staggers the glow by 250 ms per arrow, e.g. the third arrow waits 500 ms.
                arrow.SetBurstState(count);
                count += 250;
            }
        }

        public void UnsetBurstState()
        {
            foreach (Arrow arrow in arrows)
            {
                arrow.UnsetBurstState();
            }
        }

        public void SetPressState()
        {
            if (arrows.Count > 0)
            {
                // Press and wiggle act only on the most recently added arrow.
                arrows[arrows.Count - 1].SetPressState();
            }
        }

        public void SetWiggleState()
        {
            if (arrows.Count > 0)
            {
                arrows[arrows.Count - 1].SetWiggleState();
            }
        }

        public void Fade()
        {
            foreach (Arrow arrow in arrows)
            {
                arrow.Fade();
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
