/*
 * Points the player at a playable card by making it bounce on its board slot, on request, after a
 * long idle spell, or for the tutorial. AskForHelp, AutoHelp and TutorialHelp each pick a card and
 * pass it to ActivateHelp, which starts a repeating bounce timer. Update drives that timer, counts
 * idle time, and ends or restores the hint as the cursor moves. KillSelection ends a hint but
 * postpones itself while the card is not Waiting, and Update retries it through tryEndSelection;
 * the tutorial flag keeps a hint alive until HideTutorialHelp clears it.
 */
using System;
using PixelBurst_Core;
using Microsoft.Xna.Framework;

namespace CardGame
{
    public class HelpManager : PBComponent
    {
        /// <summary>
        /// Player requests allowed between calls to Reset; automatic hints do not use them up.
        /// </summary>
        const int MAX_REQUESTS = 5;
        /// <summary>
        /// Idle threshold compared against timeSinceLastSelection, which sums gameTime.ms() while
        /// the cursor is idle.
        /// </summary>
        public const float defaultAutoHelpTime = 17500f;

        GameScreen gameScreen;
        SoundManager sound;
        int requestsRemaining;
        Point helpSlot;
        bool requestActive;
        bool tutorialHelp;
        Timer bounceTimer;
        Card activeCard;
        bool isVisible;
        bool autoHelping;
        float timeSinceLastSelection;
        int bounceCount;

        /// <summary>
        /// Set when KillSelection was called while the card was not Waiting; Update calls
        /// KillSelection again once it is.
        /// </summary>
        bool tryEndSelection;

        public float TimeSinceLastSelection
        {
            get { return timeSinceLastSelection; }
        }

        public HelpManager(GameScreen gameScreen)
        {
            DrawOrder = 2500;
            UpdateOrder = 2500;
            sound = SoundManager.GetSoundManager();
            this.gameScreen = gameScreen;
            requestsRemaining = MAX_REQUESTS;

            // Each tick bounces the card again and resets the timer itself so it keeps repeating.
            // Outside the tutorial, the tick that finds bounceCount at 4 ends the hint: one bounce
            // from ActivateHelp, four from the timer, then the fifth tick clears it.
            bounceTimer = new Timer(2500, () =>
            {
                if (gameScreen.GetGameState == GameScreen.GameState.Paused)
                {
                    return;
                }

                if (gameScreen.GetElementManager.DidgerySummonPreparer.IsSummoning)
                {
                    return;
                }

                if (!tutorialHelp && bounceCount == 4)
                {
                    KillSelection();
                    bounceCount = 0;
                    timeSinceLastSelection = 0f;
                    return;
                }

                if (activeCard != null)
                {
                    Point occupiedSlot = activeCard.OccupiedSlot;
                    // A card with -1 in either slot coordinate is off the board and cannot be
                    // pointed at, so the hint ends.
                    if (occupiedSlot.X == -1 || occupiedSlot.Y == -1)
                    {
                        KillSelection();
                        bounceCount = 0;
                        timeSinceLastSelection = 0f;
                        return;
                    }

                    activeCard.SelectAsHelp();
                    Vector2 pos = this.gameScreen.GetGameBoard.GetSlotPos(ref occupiedSlot);
                    activeCard.HelpBounce(pos);
                }
                bounceTimer.Reset();
                if (!tutorialHelp)
                {
                    bounceCount++;
                }
            });

            // Taken out of the world so it advances only from Update, and stays idle until
            // ActivateHelp resumes it.
            bounceTimer.Pause();
            bounceTimer.RemoveFromWorld();
            isVisible = false;
        }

        public void KillSelection()
        {
            if (activeCard == null)
            {
                return;
            }

            // Ending is deferred while the card is in any state other than Waiting; the flag makes
            // Update retry.
            if (activeCard.State != Card.CardState.Waiting)
            {
                tryEndSelection = true;
                return;
            }
            
            bounceTimer.Reset();
            bounceTimer.Pause();
            requestActive = false;
            tryEndSelection = false;
            activeCard = null;
            autoHelping = false;
        }

        public void Reset()
        {
            requestsRemaining = MAX_REQUESTS;
        }

        /// <summary>
        /// Tutorial hints survive this call; other hints are removed and their selection ended.
        /// </summary>
        public void ForceHide()
        {
            if (!tutorialHelp)
            {
                RemoveFromWorld();
                KillSelection();
            }
        }

        /// <summary>
        /// The card must sit on a board slot, since that slot's position is the bounce target. The
        /// timer restarts from zero so the next bounce comes a full period after this one.
        /// </summary>
        void ActivateHelp(Card cardToPointTo)
        {
            cardToPointTo.SelectAsHelp();
            isVisible = true;
            activeCard = cardToPointTo;
            Point pos = cardToPointTo.OccupiedSlot;
            Vector2 gotoPos = gameScreen.GetGameBoard.GetSlotPos(ref pos);
            cardToPointTo.HelpBounce(gotoPos);
            bounceTimer.Reset();
            bounceTimer.Resume();
            AddToLevel(0, 0);
        }

        void AutoHelp(Point currentCursorSlot)
        {
            if (gameScreen.GetElementManager.DidgerySummonPreparer.IsSummoning)
            {
                return;
            }

            if (requestActive)
            {
                return;
            }

            if (gameScreen.GetGameBoard.IsHoldIssued())
            {
                return;
            }

            // (-1, -1) means the cursor is on no slot.
            if (currentCursorSlot == new Point(-1, -1))
            {
                return;
            }
            
            activeCard = gameScreen.GetMoveManager.FindSelectableCard(currentCursorSlot);
            if (activeCard != null)
            {
                requestActive = true;
                autoHelping = true;
                helpSlot = activeCard.OccupiedSlot;
                ActivateHelp(activeCard);
            }
        }

        /// <summary>
        /// A request is refused during a summon, with none remaining, while another hint is active,
        /// or while the board has a hold issued; it is only used up when a card is found.
        /// </summary>
        public void AskForHelp(Point currentCursorSlot)
        {
            if (gameScreen.GetElementManager.DidgerySummonPreparer.IsSummoning)
            {
                return;
            }

            if (requestsRemaining == 0)
            {
                return;
            }

            if (requestActive)
            {
                return;
            }

            if (gameScreen.GetGameBoard.IsHoldIssued())
            {
                return;
            }

            activeCard = gameScreen.GetMoveManager.FindSelectableCard(currentCursorSlot);
            if (activeCard != null)
            {
                timeSinceLastSelection = 0f;
                bounceCount = 0;
                requestActive = true;
                requestsRemaining--;
                helpSlot = activeCard.OccupiedSlot;
                ActivateHelp(activeCard);
            }
        }

        /// <summary>
        /// Sets the tutorial flag even for a null card, and returns the card it was given.
        /// </summary>
        internal Card TutorialHelp(Card startingCard)
        {
            tutorialHelp = true;
            if (startingCard != null)
            {
                helpSlot = startingCard.OccupiedSlot;
                ActivateHelp(startingCard);
            }
            return startingCard;
        }

        internal void HideTutorialHelp()
        {
            // A tutorial hint whose card has already been released still clears the tutorial flag.
            if (activeCard == null && !tutorialHelp)
            {
                return;
            }

            tutorialHelp = false;
            requestActive = false;
            tryEndSelection = false;
            activeCard = null;
        }

        public override void Update(GameTime gameTime)
        {
            // The idle clock only runs while playing or in the tutorial, and only while nothing
            // is selected and no hint is active.
            if (gameScreen.GetGameState == GameScreen.GameState.Playing
                || tutorialHelp)
            {
                // The bounce timer advances only here, so hints freeze outside play unless the
                // tutorial is running.
                bounceTimer.Update(gameTime);
                if (gameScreen.GetCursor.State == Cursor.CursorState.NonSelecting && !autoHelping && !requestActive)
                {
                    timeSinceLastSelection += gameTime.ms();
                }
                else
                {
                    timeSinceLastSelection = 0f;
                }
            }
            else
            {
                timeSinceLastSelection = 0f;
            }

            // The cursor reaching the hinted slot stops the bouncing; outside the tutorial the
            // hint is also ended.
            if (gameScreen.GetCursor.Slot.Equals(helpSlot) &&
                isVisible)
            {
                if (!tutorialHelp)
                {
                    KillSelection();
                }
                bounceTimer.Reset();
                bounceTimer.Pause();
                isVisible = false;
            }

            if (tryEndSelection)
            {
                if (activeCard != null
                    && activeCard.State == Card.CardState.Waiting)
                {
                    KillSelection();
                }
            }

            // In the tutorial, moving the cursor off the hinted slot brings the hint back and
            // restarts bouncing if it had stopped.
            if (tutorialHelp &&
                gameScreen.GetCursor.Slot != helpSlot
                && !isVisible)
            {
                requestActive = true;
                tryEndSelection = false;
                if (bounceTimer.IsPaused)
                {
                    bounceTimer.Reset();
                    bounceTimer.Resume();
                }
                isVisible = true;
            }

            // Example: after 17500 of idle time with an unbound cursor, AutoHelp runs; its
            // requestActive flag then holds the idle clock at zero until the hint ends.
            if (!tutorialHelp &&
                timeSinceLastSelection >= defaultAutoHelpTime &&
                !autoHelping && gameScreen.GetCursor.IsBound(Cursor.CursorBind.BindNone))
            {
                AutoHelp(gameScreen.GetCursor.Slot);
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
