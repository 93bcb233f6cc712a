/*
 * Tracks the chain of board cards the player strings together and turns a finished chain into a
 * timed explosion sequence. AddToChain and RemoveFromChain grow and shrink the chain while keeping
 * the board's active slots, the hand and the arrows in step with it. ExplodeChain starts a timer
 * whose callback, ExplodeNextCard, bursts one card per tick or a whole row or column when a marked
 * run is reached. Update then waits until no chain card reports IsExploding, clears the chain and
 * drops the board's cards. Rocketing cards are held in a separate queue that keeps IsHoldIssued
 * true until it is drained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using PixelBurst_Core;

namespace CardGame
{
    /// <summary>
    /// Owns the chain list and the explosion progress; GameScreen's board, hand, arrow, move and
    /// explosion managers are told of every change.
    /// </summary>
    public class ChainManager : PBComponent
    {
        private const bool ROW_COL_EXPLOSIONS_ENABLE = true;
        /// <summary>
        /// Wait, in milliseconds, before the next tick after a whole row or column bursts, against
        /// 125 ms after a single card.
        /// </summary>
        private const float ROW_COL_EXPLODE_DELAY = 2425.0f; //ms

        private GameScreen gameScreen;

        private List<Card> chain;
        /// <summary>
        /// Queue of non-special cards from AddRocketingCards, drained from the front by
        /// RemoveExplosionCard.
        /// </summary>
        private List<Card> rocketingCardChain;

        private Timer explodeTimer;
        private SoundManager sound;

        private bool isHoldIssued;
        private bool isRocketHoldIssued;
        private bool isExploding;

        /// <summary>
        /// Chain index of the next card to burst; a row or column explosion moves it forward by a
        /// whole run.
        /// </summary>
        private int consecutiveCardsExploded;

        /// <summary>
        /// Reused by IsMovePlayable so that each call does not allocate a new list.
        /// </summary>
        private List<Card> tmpChain = new List<Card>(20);
        /// <summary>
        /// Each of these pairs of lists is kept index-aligned: entry c of fullColumnExplosions is
        /// the column number and entry c of startingColumnExplodeChainIndex is the chain index
        /// where that run begins, and the same holds for the row lists.
        /// </summary>
        private List<int> fullColumnExplosions = new List<int>(GameBoard.BOARD_COLUMNS);
        private List<int> startingColumnExplodeChainIndex = new List<int>(GameBoard.BOARD_COLUMNS);
        private List<int> fullRowExplosions = new List<int>(GameBoard.BOARD_ROWS);
        private List<int> startingRowExplodeChainIndex = new List<int>(GameBoard.BOARD_ROWS);
        /// <summary>
        /// Scratch marks indexed by X or Y, used to check that a run of chain cards covers every
        /// slot of one row or column.
        /// </summary>
        private bool[] rowExplosionSlots = new bool[GameBoard.BOARD_COLUMNS];
        private bool[] colExplosionSlots = new bool[GameBoard.BOARD_ROWS];

        public bool IsHoldIssued
        {
            // True while a chain is exploding or while rocketing cards are still queued, which
            // blocks DisplayCard.
            get { return isHoldIssued || isRocketHoldIssued; }
        }

        public int GetChainLength
        {
            get { return chain.Count; }
        }

        public ChainManager(GameScreen gameScreen)
        {
            this.sound = SoundManager.GetSoundManager();
            this.gameScreen = gameScreen;
            chain = new List<Card>(20);
            rocketingCardChain = new List<Card>(20);
            isHoldIssued = false;
            // The timer's first tick calls ExplodeNextCard after a TimeLimit of 1.0. It starts
            // paused and is advanced only through UpdateTimers, so no explosion runs until
            // BeginExplosion resumes it.
            explodeTimer = new Timer(1.0f, ExplodeNextCard);
            explodeTimer.Pause();
            explodeTimer.RemoveFromWorld();

            this.DrawOrder = 300;
        }

        public void ReleaseBurstStatus()
        {
            foreach (Card card in chain)
            {
                card.ReleaseBurstStatus();
            }
        }

        /// <summary>
        /// Detects a step back onto the card before the last one, which the caller can treat as
        /// undoing the end of the chain. Example: with chain A, B, C, pointing at B's slot returns
        /// true, while A's or C's slot returns false.
        /// </summary>
        public bool IsPlayerDeletingChain(Point desiredIndex)
        {
            if (chain.Count < 2)
            {
                return false;
            }
            else if (chain[chain.Count - 2].OccupiedSlot == desiredIndex)
            {
                return true;
            }

            return false;
        }

        public Card RetrieveLastCardInChain()
        {
            if (chain.Count == 0)
            {
                return null;
            }

            return chain[chain.Count - 1];
        }

        /// <summary>
        /// Asks the move manager whether the last card may follow all the cards before it, which
        /// are copied into tmpChain. An empty chain is always playable.
        /// </summary>
        public bool IsMovePlayable()
        {
            if (chain.Count == 0)
            {
                return true;
            }

            tmpChain.Clear();

            for (int c = 0; c < chain.Count - 1; c++)
            {
                tmpChain.Add(chain[c]);
            }

            Card card = chain[chain.Count - 1];

            return gameScreen.GetMoveManager.IsMovePlayable(tmpChain, card);
        }

        /// <summary>
        /// Cards are matched by OccupiedSlot rather than by reference, so any card object in the
        /// same slot counts as the same chain entry. Returns -1 when no slot matches.
        /// </summary>
        public int IndexOf(Card card)
        {
            for (int c = 0; c < chain.Count; c++)
            {
                if (chain[c].OccupiedSlot.Equals(card.OccupiedSlot))
                {
                    return c;
                }
            }

            return -1;
        }

        public bool IsCardInChain(Card card)
        {
            foreach (Card c in chain)
            {
                if (c.OccupiedSlot.Equals(card.OccupiedSlot))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches the given list rather than the field chain. Twin cards in that list are never
        /// compared by slot: each one returns true if the field chain already holds more than two
        /// twins, and is skipped otherwise.
        /// </summary>
        public bool IsCardInChain(Card card, ref List<Card> tmpChain)
        {
            foreach (Card c in tmpChain)
            {
                if (c.Suite == Card.CardSuite.Twin)
                {
                    if (GetTwinCount() > 2)
                    {
                        return true;
                    }

                    continue;
                }

                if (c.OccupiedSlot.Equals(card.OccupiedSlot))
                {
                    return true;
                }
            }

            return false;
        }

        //call this function to add a card to chain
        public void AddToChain(Point cardIndex)
        {
            // The card is marked selected before the arrow choice below, which reads the chain as
            // it was before this card is added.
            Card card = gameScreen.GetGameBoard.GetCard(ref cardIndex);
            card.SetSelected();

            // The first card gets no arrow; each later card is linked from the current last card.
            if (chain.Count >= 1)
            {
                // A portal is linked unless the chain already holds exactly one portal. The first
                // portal gets an arrow, the second does not, and later portals get one again.
                if (card.Suite == Card.CardSuite.Portal)
                {
                    if (GetPortalCount() != 1)
                    {
                        gameScreen.GetArrowManager.AddArrow(chain[chain.Count - 1], card);
                    }
                }
                else if (card.Suite == Card.CardSuite.Twin &&
                         GetTwinCount() == 1 &&
                         chain.Count >= 2 &&
                         chain[chain.Count - 2].Suite == Card.CardSuite.Twin)
                {
                    // Case where the chain already holds a twin two places back: the end arrow is
                    // hidden and a double-sided arrow joins the current last card to this second
                    // twin. Example: chain Twin, X; adding a twin draws X↔Twin. RemoveFromChain
                    // reverses this.
                    gameScreen.GetArrowManager.HideEndArrow();
                    gameScreen.GetArrowManager.AddDblSidedArrow(chain[chain.Count - 1], card);
                }
                else
                {
                    gameScreen.GetArrowManager.AddArrow(chain[chain.Count - 1], card);
                }
            }

            // Adding to the list, marking the board slot and adding the hand card happen together,
            // so these three stay the same length.
            chain.Add(card);
            gameScreen.GetGameBoard.AddActiveSlot(card.OccupiedSlot);
            gameScreen.GetHandManager.AddCard(cardIndex);
        }

        /// <summary>
        /// Special cards are skipped. The rocket hold is raised only when at least one card is
        /// queued.
        /// </summary>
        public void AddRocketingCards(ref List<Card> rocketingCards)
        {
            foreach (Card card in rocketingCards)
            {
                if (!card.IsSpecial)
                {
                    rocketingCardChain.Add(card);
                    gameScreen.GetHandManager.SubtlyAddCard(card.OccupiedSlot);
                    isRocketHoldIssued = true;
                }
            }
        }

        /// <summary>
        /// Removes the queued cards in first-in, first-out order; the queue must not be empty, or
        /// RemoveAt(0) throws. The hold is released when the last one goes.
        /// </summary>
        public void RemoveExplosionCard()
        {
            gameScreen.GetHandManager.AddToSacredMantle();
            rocketingCardChain.RemoveAt(0);

            if (rocketingCardChain.Count == 0)
            {
                isRocketHoldIssued = false;
            }
        }

        /// <summary>
        /// The parameter hides the field, so the overload without arguments counts the live chain
        /// and this one counts any list passed in.
        /// </summary>
        public int GetPortalCount(List<Card> chain)
        {
            int portalCount = 0;

            foreach (Card c in chain)
            {
                if (c.Suite == Card.CardSuite.Portal)
                {
                    portalCount++;
                }
            } 

            return portalCount;
        }

        public int GetPortalCount()
        {
            return GetPortalCount(chain);
        }

        public int GetTwinCount(List<Card> chain)
        {
            int twinCount = 0;
            for (int c = 0; c < chain.Count; c++)
            {
                if (chain[c].Suite == Card.CardSuite.Twin)
                {
                    twinCount++;
                }
            }

            return twinCount;
        }

        public int GetTwinCount()
        {
            return GetTwinCount(chain);
        }

        public void RemoveFromChain()
        {
            RemoveFromChain(false);            
        }

        /// <summary>
        /// With arrow handling on, the chain must not be empty, since the last card is read
        /// directly. The twin check runs before RemoveEndCard because it needs the card's
        /// neighbours still in the list.
        /// </summary>
        public void RemoveFromChain(bool supressRemoveArrow)
        {
            if (!supressRemoveArrow)
            {
                gameScreen.GetArrowManager.HideEndArrow();

                Card lastCard = chain[chain.Count - 1];
                
                // Undoing the second twin when it came straight after the first. The plain arrow
                // between the two cards before it is restored to replace the double-sided one.
                // This path only runs with at least three cards in the chain.
                if (lastCard.Suite == Card.CardSuite.Twin && GetTwinCount() == 2 && chain.Count >= 3 && chain[chain.Count - 3].Suite == Card.CardSuite.Twin)
                {
                    gameScreen.GetArrowManager.AddArrow(chain[chain.Count - 3], chain[chain.Count - 2]);
                }
            }

            gameScreen.GetHandManager.RemoveCard();
            RemoveEndCard();
        }

        /// <summary>
        /// Undoes AddToChain in reverse order: the card is deselected and its active slot released
        /// before it leaves the list. An empty chain is ignored.
        /// </summary>
        private void RemoveEndCard()
        {
            if (chain.Count == 0)
            {
                return;
            }

            Card card = chain[chain.Count - 1];
            card.SetUnselected();

            gameScreen.GetGameBoard.RemoveActiveSlot(card.OccupiedSlot);

            chain.RemoveAt(chain.Count - 1);
            card.RemovedFromChain();
        }

        public void ExplodeChain()
        {
            // A one-card chain is cancelled without stats: its card is deselected and its slot,
            // hand card and arrows are released, as CancelChain does.
            if (chain.Count < 2)
            {
                CancelChain();
                gameScreen.GetArrowManager.HideBeginArrow();
            }
            else
            {
                // When the chain ends on a Bridge card, nothing happens: the chain stays intact
                // and unexploded, so the player can keep extending it.
                if (chain[chain.Count - 1].Suite == Card.CardSuite.Bridge)
                {
                    return;
                }

                BeginExplosion();
            }
        }

        private void BeginExplosion()
        {
            // isHoldIssued blocks new input until Update sees every card finished. The rows and
            // columns are marked before the timer resumes so that the first tick already sees
            // them.
            isExploding = true;
            isHoldIssued = true;

            foreach (Card c in chain)
            {
                c.IsExploding = true;
                c.BindHold();
            }

            MarkRowColExplosions();

            StatsManager.IncrementNumOfChainsCreated();
            gameScreen.GetLocalStats.localStats.TrySetLongestChain(chain.Count);

            explodeTimer.Resume();
        }

        /// <summary>
        /// Each timer tick does exactly one step. A marked column or row starting at the current
        /// index takes priority, then a single card bursts, and once the index passes the chain's
        /// end the timer is paused and reset for the next chain.
        /// </summary>
        private void ExplodeNextCard()
        {
            if (CheckForColumnExplosions())
            {
                return;
            }

            if (CheckForRowExplosions())
            {
                return;
            }

            //explode cards one by one
            if (consecutiveCardsExploded < chain.Count)
            {
                // Every card except the last takes the first branch, and so does the last card
                // when its index is below 4. Example: index 2 gives Vector2(1.65), 1.35, 2 + 50 +
                // (int)3.5 = 55 and 1. A last card at index 4 takes the second branch, at 5 or 6
                // the third, and at 7 or higher the fourth.
                if (chain.Count - 1 - consecutiveCardsExploded > 0 || consecutiveCardsExploded < 4)
                {
                    chain[consecutiveCardsExploded].Explode(
                        new Vector2((0.55f * (consecutiveCardsExploded + 1))),
                        0.45f * (consecutiveCardsExploded + 1),
                        consecutiveCardsExploded + 50 + (int)(consecutiveCardsExploded * 1.75f),
                        1
                        );
                }
                else if (consecutiveCardsExploded == 4)
                {
                    chain[consecutiveCardsExploded].Explode(new Vector2((0.75f * (consecutiveCardsExploded + 1))), 0.35f * (consecutiveCardsExploded + 1), 1.0f, 2);
                }
                else if (consecutiveCardsExploded > 4 && consecutiveCardsExploded < 7)
                {
                    chain[consecutiveCardsExploded].Explode(new Vector2((1.15f * (consecutiveCardsExploded + 1))), 0.35f * (consecutiveCardsExploded + 1), 1.0f, 3);
                }
                else
                {
                    chain[consecutiveCardsExploded].Explode(new Vector2((1.15f * (consecutiveCardsExploded + 1))), 0.35f * (consecutiveCardsExploded + 1), 1.0f, 4);
                }

                // After the first card the tick interval becomes 125.
                explodeTimer.Reset();
                explodeTimer.TimeLimit = 125.0f;

                consecutiveCardsExploded++;
                gameScreen.GetArrowManager.HideBeginArrow();
            }
            else
            {
                // This branch runs on the tick after the last card, one interval after it burst.
                explodeTimer.Reset();
                explodeTimer.Pause();
                explodeTimer.TimeLimit = 1.0f;
                consecutiveCardsExploded = 0;
            }
        }

        private bool CheckForColumnExplosions()
        {
            if (fullColumnExplosions.Count > 0)
            {
                for (int c = 0; c < fullColumnExplosions.Count; c++)
                {
                    // A run is triggered only when the counter lands exactly on its start index. A
                    // run the counter jumps past during another explosion is never triggered.
                    if (consecutiveCardsExploded == startingColumnExplodeChainIndex[c])
                    {
                        gameScreen.GetExplosionManager.ExplodeColumn(fullColumnExplosions[c]);
                        // Skips every card of the column so they are not burst again one by one,
                        // and cancels the same number of arrows.
                        consecutiveCardsExploded += GameBoard.BOARD_ROWS;

                        gameScreen.GetArrowManager.CancelGroup(GameBoard.BOARD_ROWS);

                        explodeTimer.Reset();
                        explodeTimer.TimeLimit = ROW_COL_EXPLODE_DELAY;

                        // Both aligned lists lose the same index, so the run fires once and the
                        // pairing is kept for the rest.
                        startingColumnExplodeChainIndex.RemoveAt(c);
                        fullColumnExplosions.RemoveAt(c);

                        return true;
                    }
                }
            }
            return false;
        }

        private bool CheckForRowExplosions()
        {
            if (fullRowExplosions.Count > 0)
            {
                for (int c = 0; c < fullRowExplosions.Count; c++)
                {
                    if (consecutiveCardsExploded == startingRowExplodeChainIndex[c])
                    {
                        gameScreen.GetExplosionManager.ExplodeRow(fullRowExplosions[c]);
                        consecutiveCardsExploded += GameBoard.BOARD_COLUMNS;

                        gameScreen.GetArrowManager.CancelGroup(GameBoard.BOARD_COLUMNS);

                        explodeTimer.Reset();
                        explodeTimer.TimeLimit = ROW_COL_EXPLODE_DELAY;

                        startingRowExplodeChainIndex.RemoveAt(c);
                        fullRowExplosions.RemoveAt(c);

                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Recomputed from scratch for each explosion; stale runs from an earlier chain would
        /// otherwise fire at wrong indices.
        /// </summary>
        private void MarkRowColExplosions()
        {
            fullColumnExplosions.Clear();
            startingColumnExplodeChainIndex.Clear();

            fullRowExplosions.Clear();
            startingRowExplodeChainIndex.Clear();

            MarkColExplosions();
            MarkRowExplosions();
        }

        private void MarkColExplosions()
        {
            for (int x = 0; x < GameBoard.BOARD_COLUMNS; x++)
            {
                CheckColumnExplosion(x);
            }
        }


        private void MarkRowExplosions()
        {
            for (int y = 0; y < GameBoard.BOARD_ROWS; y++)
            {
                CheckRowExplosion(y);
            }
        }

        /// <summary>
        /// Looks for a stretch of exactly BOARD_COLUMNS chain cards, starting at an end of row y (X
        /// 0 or X 4), that stays in row y and fills every X. At most one run per row is recorded.
        /// The search stops at the first card in the row that is not at an end, or as soon as the
        /// stretch leaves the row.
        /// </summary>
        private void CheckRowExplosion(int y)
        {
            for (int c = 0; c < chain.Count; c++)
            {
                Card card = chain[c];

                if (card.OccupiedSlot.Y == y) //check if card lies in this row
                {
                    if (card.OccupiedSlot.X != 0 && card.OccupiedSlot.X != 4) //card does not lie on one end of the row
                    {
                        return; //cannot be a potential row explosion start
                    }

                    for (int b = 0; b < rowExplosionSlots.Length; b++)
                    {
                        //set all slots to false before starting anything
                        rowExplosionSlots[b] = false;
                    }

                    // A start too close to the chain's end is skipped, and later cards in the same
                    // row are then tried.
                    if (c + GameBoard.BOARD_COLUMNS <= chain.Count)
                    {
                        int end = c + GameBoard.BOARD_COLUMNS;
                        for (int i = c; i < end; i++) //make sure that the next 4 cards also lie in the same row
                        {
                            if (chain[i].OccupiedSlot.Y != y)
                            {
                                return;
                            }

                            rowExplosionSlots[chain[i].OccupiedSlot.X] = true;
                        }

                        // The run has as many cards as there are slots, so every slot marked means
                        // each card sits in a different column.
                        foreach (bool b in rowExplosionSlots)
                        {
                            if (!b)
                            {
                                return;
                            }
                        }

                        fullRowExplosions.Add(y);
                        startingRowExplodeChainIndex.Add(c);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Same test as CheckRowExplosion along column x: the run must start at Y 0 or Y 3, hold
        /// BOARD_ROWS consecutive chain cards in that column and cover every Y.
        /// </summary>
        private void CheckColumnExplosion(int x)
        {
            for (int c = 0; c < chain.Count; c++)
            {
                Card card = chain[c];

                if (card.OccupiedSlot.X == x) //check if card lies in this column
                {

                    if (card.OccupiedSlot.Y != 0 && card.OccupiedSlot.Y != 3) //check if card is in one of the boundary slots, else it may lead to discrepencies
                    {
                        return;
                    }

                    for (int b = 0; b < colExplosionSlots.Length; b++)
                    {
                        //set all slots to false before starting anything
                        colExplosionSlots[b] = false;
                    }

                    if (c + GameBoard.BOARD_ROWS <= chain.Count)
                    {
                        for (int i = c; i < c + GameBoard.BOARD_ROWS; i++) //make sure that the next 3 cards also lie in the same column
                        {
                            if (chain[i].OccupiedSlot.X != x)
                            {
                                return;
                            }

                            colExplosionSlots[chain[i].OccupiedSlot.Y] = true;
                        }

                        foreach (bool b in colExplosionSlots)
                        {
                            if (!b)
                            {
                                return;
                            }
                        }

                        fullColumnExplosions.Add(x);
                        startingColumnExplodeChainIndex.Add(c);
                        return;
                    }
                }
            }
        }

        //call when chain is cancelled
        public void CancelChain()
        {
            if (chain.Count == 0)
            {
                return;
            }

            foreach (Card card in chain)
            {
                card.SetUnselected();
                card.RemovedFromChain();
            }

            chain.Clear();

            gameScreen.GetHandManager.CancelHand();
            gameScreen.GetArrowManager.CancelArrows();
            gameScreen.GetGameBoard.RemoveAllActiveSlots();
        }

        /// <summary>
        /// Previews one board card in the hand only when nothing is held, the slot holds a card, no
        /// chain is being built and the card is not already shown.
        /// </summary>
        public void DisplayCard(Point cardIndex)
        {
            if (IsHoldIssued)
            {
                return;
            }

            if (gameScreen.GetGameBoard.IsSlotNull(ref cardIndex))
            {
                return;
            }

            if (chain.Count > 0)
            {
                return;
            }

            if (gameScreen.GetHandManager.IsCardInHand(cardIndex))
            {
                return;
            }

            ClearChain();

            gameScreen.GetHandManager.AddCard(cardIndex);
        }

        /// <summary>
        /// Unlike CancelChain, this does not deselect cards or clear arrows and board slots; it
        /// only empties the list and the hand.
        /// </summary>
        private void ClearChain()
        {
            chain.Clear();
            gameScreen.GetHandManager.ClearHand();
        }

        /// <summary>
        /// Puts the timer back in the state the constructor leaves it in and clears every list and
        /// flag, so the next chain starts from index 0.
        /// </summary>
        public void Reset()
        {
            isExploding = false;
            isRocketHoldIssued = false;
            isHoldIssued = false;
            explodeTimer.Pause();
            explodeTimer.Reset();
            explodeTimer.TimeLimit = 1.0f;
            consecutiveCardsExploded = 0;


            tmpChain.Clear();
            fullColumnExplosions.Clear();
            startingColumnExplodeChainIndex.Clear();
            fullRowExplosions.Clear();
            startingRowExplodeChainIndex.Clear();

            ClearChain();
            rocketingCardChain.Clear();
        }

        /// <summary>
        /// Only stops the ticks. consecutiveCardsExploded, isExploding and the hold flags are left
        /// as they are, so Update still waits for the cards to finish.
        /// </summary>
        public void CancelExplosion()
        {
            explodeTimer.Reset();
            explodeTimer.Pause();
        }

        private void UpdateTimers(GameTime gameTime)
        {
            explodeTimer.Update(gameTime);
        }

        /// <summary>
        /// The timer is advanced first, so a tick can start a card's burst in the same frame as the
        /// check below.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            UpdateTimers(gameTime);

            if (isExploding)
            {
                bool exploding = false;

                foreach (Card card in chain)
                {
                    if (card.IsExploding)
                    {
                        exploding = true;
                        break;
                    }
                }

                // The end of an explosion is detected only when every chain card reports
                // IsExploding false. The hold is then released and the list cleared before
                // DropCards refills the board.
                if (!exploding)
                {
                    isExploding = false;
                    isHoldIssued = false;
                    chain.Clear();
                    gameScreen.GetGameBoard.DropCards();
                }
            }
            

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
