/*
 * Decides whether cards can be chained, both on the live game board and in a freshly dealt deck,
 * and scores chains to pick a starting card. IsMovePlayable is the central rule: given the chain
 * so far and a candidate card, it decides by suite and face value whether the candidate may
 * follow. GetPossibleChain and GetAllPossibleChains search depth first over the 3x3 neighbourhood
 * of each slot. They push candidates onto a shared list, pop them on backtrack, and jump from a
 * portal to its partner's slot. FindGreatestChain and FindSelectableCard score the collected
 * chains with GetRawChainWorth. Private lists are reused between calls, so calls must not overlap.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PixelBurst_Core;

namespace CardGame
{
    public class RuleManager
    {
        /// <summary>
        /// Supplies the board, the chain manager and the move manager; every board read in this
        /// class goes through it.
        /// </summary>
        private GameScreen gameScreen;
        /// <summary>
        /// Refilled by the board for each distance that FindSelectableCard tries, then passed to
        /// FindGreatestChain as the list of candidate start cards.
        /// </summary>
        private List<Card> adjacentCards = new List<Card>(10);
        /// <summary>
        /// Working chain for IsAnyMoves; cleared at the start of each call and left holding the
        /// found chain when one exists.
        /// </summary>
        private List<Card> chain;
        /// <summary>
        /// Scratch chain for FindGreatestChain. The search pops every card it pushes before
        /// returning, so it is empty again before the next start slot is tried.
        /// </summary>
        private List<Card> tmpChain = new List<Card>(21);
        /// <summary>
        /// Pool of result lists for GetAllPossibleChains. Lists are cleared rather than removed,
        /// and an empty list is refilled before a new one is added, so the same lists are reused
        /// from one search to the next.
        /// </summary>
        private List<List<Card>> allChains = new List<List<Card>>(1000);
        /// <summary>
        /// Copy of the dealt deck, consumed from the front while filling cards, so the caller's
        /// list is left unchanged.
        /// </summary>
        private List<Card> tmpDeck;
        /// <summary>
        /// Jagged grid of BOARD_ROWS rows by BOARD_COLUMNS cards, indexed [y][x] like the board,
        /// holding the dealt deck for the move check.
        /// </summary>
        private Card[][] cards;
        public RuleManager(GameScreen gameScreen)
        {
            // The grid and scratch lists are allocated once here so later searches do not allocate
            // them again.
            this.tmpDeck = new List<Card>(Deck.DECK_SIZE);
            this.cards = new Card[GameBoard.BOARD_ROWS][];
            for (int i = this.cards.Length - 1; i >= 0; i--)
            {
                this.cards[i] = new Card[GameBoard.BOARD_COLUMNS];
            }

            this.chain = new List<Card>(21);
            this.gameScreen = gameScreen;
        }
        /// <summary>
        /// Scans the board row by row, left to right, and stops at the first occupied slot from
        /// which IsAnyMoves finds a playable chain. Empty slots are skipped before IsAnyMoves is
        /// called, because IsAnyMoves reads the suite of the card at the slot. Each IsAnyMoves call
        /// clears and refills the chain field, so after a true result that field holds the chain
        /// found at the slot that ended the scan.
        /// </summary>
        public bool DoesGameBoardContainPlayableMoves()
        {
            Point searchPoint = new Point();
            for (int y = 0; y < GameBoard.BOARD_ROWS; y++)
            {
                for (int x = 0; x < GameBoard.BOARD_COLUMNS; x++)
                {
                    searchPoint.X = x;
                    searchPoint.Y = y;
                    if (!gameScreen.GetGameBoard.IsSlotNull(ref searchPoint) && IsAnyMoves(searchPoint))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Lays the deck out as if dealt onto the board, then reports whether any card has a
        /// neighbour it may pair with under IsMoveAllowed. The deck must hold at least BOARD_ROWS
        /// times BOARD_COLUMNS cards, because each slot takes tmpDeck[0] and an empty list throws
        /// ArgumentOutOfRangeException there. Cards past that count are ignored.
        /// </summary>
        public bool DoesDeckContainPlayableMoves(List<Card> deck)
        {
            tmpDeck.Clear();
            foreach (Card c in deck)
            {
                tmpDeck.Add(c);
            }

            // Fills from the last row up to row 0 and left to right within each row: the first
            // BOARD_COLUMNS cards go into the bottom row, the next BOARD_COLUMNS into the row
            // above, and so on.
            for (int y = this.cards.Length - 1; y >= 0; y--)
            {
                for (int x = 0; x < GameBoard.BOARD_COLUMNS; x++)
                {
                    cards[y][x] = tmpDeck[0];
                    tmpDeck.RemoveAt(0);
                }
            }

            Point searchPoint = new Point();
            for (int y = 0; y < GameBoard.BOARD_ROWS; y++)
            {
                for (int x = 0; x < GameBoard.BOARD_COLUMNS; x++)
                {
                    searchPoint.X = x;
                    searchPoint.Y = y;

                    // Unlike the board scan, every slot is tested here, because a dealt grid has
                    // no empty slots.
                    if (IsAnyMovesInDeck(cards, searchPoint))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Checks only direct pairs with IsMoveAllowed. It builds no full chains, because the dealt
        /// cards are not on the board and the chain search reads from the board. For the same
        /// reason a pair onto a bridge or twin is not counted, since CanBridge reads the board.
        /// </summary>
        private bool IsAnyMovesInDeck(Card[][] deck, Point startingSlot)
        {
            Card checkCard = deck[startingSlot.Y][startingSlot.X];
            Card testCard;

            Point searchPoint = new Point();
            Point moveCheck = startingSlot;

            moveCheck.X--;
            moveCheck.Y--;

            // The neighbourhood is the 3x3 window around the slot, clamped to the board. For a
            // slot at (0,0) the window runs from (0,0) to (1,1), so only three neighbours are
            // tested; an inner slot has eight.
            int searchX = (int)MathHelper.Clamp(moveCheck.X, 0, GameBoard.BOARD_COLUMNS - 1);
            int searchY = (int)MathHelper.Clamp(moveCheck.Y, 0, GameBoard.BOARD_ROWS - 1);

            moveCheck = startingSlot;
            moveCheck.X++;
            moveCheck.Y++;

            int finalX = (int)MathHelper.Clamp(moveCheck.X, 0, GameBoard.BOARD_COLUMNS - 1);
            int finalY = (int)MathHelper.Clamp(moveCheck.Y, 0, GameBoard.BOARD_ROWS - 1);

            for (int y = searchY; y <= finalY; y++)
            {
                for (int x = searchX; x <= finalX; x++)
                {
                    searchPoint.X = x;
                    searchPoint.Y = y;

                    if (searchPoint.Equals(startingSlot))
                    {
                        continue;
                    }

                    testCard = deck[searchPoint.Y][searchPoint.X];

                    // Bridge and twin neighbours are skipped here, so IsMoveAllowed never reaches
                    // its CanBridge branch with a dealt card.
                    if (!IsBridgeAttempted(testCard) && IsMoveAllowed(checkCard, testCard))
                    {
                        return true;
                    }

                }
            }
            return false;
        }
        /// <summary>
        /// A readable parchment returns true at once without any search. Any other card must be
        /// allowed to open a chain. GetPossibleChain then searches for any chain of two or more
        /// cards whose last card is not a bridge, twin or portal. The slot must hold a card, since
        /// CanCardBeFirst reads its suite.
        /// </summary>
        public bool IsAnyMoves(Point startingSlot)
        {
            chain.Clear();

            Card firstCard = gameScreen.GetGameBoard.GetCard(ref startingSlot);

            if (firstCard is ParchmentCard)
            {
                if (!(firstCard as ParchmentCard).IsUnreadable)
                {
                    return true;
                }
            }

            if (!CanCardBeFirst(firstCard))
            {
                return false;
            }

            chain.Add(firstCard);

            return GetPossibleChain(startingSlot, chain);
        }

        /// <summary>
        /// Treats a candidate as unusable if it is already in the chain, or if the chain manager
        /// counts two or more twins in the chain. The second test rejects every candidate, so a
        /// search stops extending any chain that reaches two twins.
        /// </summary>
        private bool IsCardInChain(Card referenceCard, List<Card> chain)
        {
            bool isCardInChain = gameScreen.GetChainManager.IsCardInChain(referenceCard, ref chain);

            bool hasTwoOrMoreTwins =
                gameScreen.GetChainManager.GetTwinCount(chain) < 2 ?
                                                        false :   true;

            return isCardInChain || hasTwoOrMoreTwins;
        }
        /// <returns>returns false when Slot is empty or not playable</returns>
        private bool GetChainsAtSlot(Point slot, List<Card> referenceChain, List<List<Card>> allChains, int limit)
        {
            Card checkCard = gameScreen.GetGameBoard.GetCard(ref slot);
            if (checkCard == null)
            {
                return false;
            }

            if (!CanCardBeFirst(checkCard))
            {
                return false;
            }

            // Seeds the chain with the start card. When the list was empty before,
            // GetAllPossibleChains pops this seed again before returning, so the list ends empty,
            // as FindGreatestChain needs for tmpChain.
            referenceChain.Add(checkCard);

            return GetAllPossibleChains(slot, referenceChain, allChains, limit);
        }
        /// <summary>
        /// Searches depth first from the card last added to referenceChain, which sits at
        /// startingSlot. Each neighbour that passes IsCardInChain and IsMovePlayable is pushed and
        /// searched from. The first branch that reaches a playable chain returns true at once and
        /// leaves that chain in referenceChain. When no branch succeeds, the card this call was
        /// made for is popped before returning false, which keeps pushes and pops balanced for the
        /// caller.
        /// </summary>
        public bool GetPossibleChain(Point startingSlot, List<Card> referenceChain)
        {
            Card checkCard = gameScreen.GetGameBoard.GetCard(ref startingSlot);
            Card testCard;

            Point searchPoint = new Point();
            Point moveCheck = startingSlot;

            moveCheck.X--;
            moveCheck.Y--;

            int searchX = (int)MathHelper.Clamp(moveCheck.X, 0, GameBoard.BOARD_COLUMNS - 1);
            int searchY = (int)MathHelper.Clamp(moveCheck.Y, 0, GameBoard.BOARD_ROWS - 1);

            moveCheck = startingSlot;
            moveCheck.X++;
            moveCheck.Y++;

            int finalX = (int)MathHelper.Clamp(moveCheck.X, 0, GameBoard.BOARD_COLUMNS - 1);
            int finalY = (int)MathHelper.Clamp(moveCheck.Y, 0, GameBoard.BOARD_ROWS - 1);

            for (int y = searchY; y <= finalY; y++)
            {
                for (int x = searchX; x <= finalX; x++)
                {
                    searchPoint.X = x;
                    searchPoint.Y = y;

                    testCard = gameScreen.GetGameBoard.GetCard(ref searchPoint);

                    if (testCard != null && !IsCardInChain(testCard, referenceChain)
                        && IsMovePlayable(referenceChain, testCard))
                    {
                        referenceChain.Add(testCard);
                        // A portal carries the search to its partner: the partner is pushed too,
                        // and the next level searches around the partner's slot, so a portal step
                        // adds two cards.
                        if (testCard.Suite == Card.CardSuite.Portal)
                        {
                            searchPoint = (testCard as PortalCard).OtherPortal.OccupiedSlot;
                            referenceChain.Add((testCard as PortalCard).OtherPortal);
                        }
                        // A failed recursive call has already popped the last pushed card, which
                        // for a portal is the partner, so only the portal itself is left to pop
                        // below.
                        bool isChainFound = GetPossibleChain(searchPoint, referenceChain);
                        if (isChainFound)
                        {
                            return true;
                        }
                        else
                        {
                            if (testCard.Suite == Card.CardSuite.Portal)
                            {
                                searchPoint = testCard.OccupiedSlot;
                                referenceChain.RemoveAt(referenceChain.Count - 1);
                            }
                        }
                    }
                }
            }

            // A chain is accepted only with at least two cards and a last card that is not a
            // bridge, twin or portal, so such cards can be passed through but never end a chain.
            // Example: for the chain [7, 5] of one suite, where the 5 has no playable neighbours,
            // the call for the 5 returns true. A lone start card with no playable neighbour is
            // popped, and false is returned.
            if (!IsCompGeneratedChainPlayable(referenceChain))
            {
                //this was added to return the deck back to its original state without playing this card
                referenceChain.RemoveAt(referenceChain.Count - 1);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Uses the same neighbourhood search as GetPossibleChain but does not stop at the first
        /// success: every chain it reaches that IsCompGeneratedChainPlayable accepts is copied into
        /// allChains, shorter prefixes included. Example: for a path A, B, C where each step is
        /// playable, [A, B, C] is stored while unwinding from C, then [A, B] while unwinding from
        /// B. Each loop iteration leaves referenceChain at the length it had before, and the call
        /// returns true only if its own chain is playable.
        /// </summary>
        public bool GetAllPossibleChains(Point startingSlot, List<Card> referenceChain, List<List<Card>> allChains, int limit)
        {
            // A limit of -1 disables the cap. Otherwise, once more than limit non-empty lists are
            // stored, each new call pops the card it was made for and fails, which cuts off new
            // branches. Chains already unwinding can still be stored, so the total can pass limit.
            if (limit != -1 && CountStoredChains(allChains) > limit)
            {
                referenceChain.RemoveAt(referenceChain.Count - 1);
                return false;
            }

            Card checkCard = gameScreen.GetGameBoard.GetCard(ref startingSlot);
            Card testCard;

            Point searchPoint = new Point();
            Point moveCheck = startingSlot;

            moveCheck.X--;
            moveCheck.Y--;

            int searchX = (int)MathHelper.Clamp(moveCheck.X, 0, GameBoard.BOARD_COLUMNS - 1);
            int searchY = (int)MathHelper.Clamp(moveCheck.Y, 0, GameBoard.BOARD_ROWS - 1);

            moveCheck = startingSlot;
            moveCheck.X++;
            moveCheck.Y++;

            int finalX = (int)MathHelper.Clamp(moveCheck.X, 0, GameBoard.BOARD_COLUMNS - 1);
            int finalY = (int)MathHelper.Clamp(moveCheck.Y, 0, GameBoard.BOARD_ROWS - 1);

            for (int y = searchY; y <= finalY; y++)
            {
                for (int x = searchX; x <= finalX; x++)
                {
                    searchPoint.X = x;
                    searchPoint.Y = y;

                    testCard = gameScreen.GetGameBoard.GetCard(ref searchPoint);

                    if (testCard != null && !IsCardInChain(testCard, referenceChain)
                        && IsMovePlayable(referenceChain, testCard))
                    {
                        referenceChain.Add(testCard);
                        if (testCard.Suite == Card.CardSuite.Portal)
                        {
                            searchPoint = (testCard as PortalCard).OtherPortal.OccupiedSlot;
                            referenceChain.Add((testCard as PortalCard).OtherPortal);
                        }
                        bool isChainFound = GetAllPossibleChains(searchPoint, referenceChain, allChains, limit);
                        if (isChainFound)
                        {
                            // An empty list left in the pool by an earlier clear is refilled in
                            // place; a new list is added only when none is empty.
                            int c = allChains.FindIndex(FindZeroCount);
                            if (c == -1)
                            {
                                List<Card> cards = new List<Card>();

                                foreach (Card cardToAdd in referenceChain)
                                {
                                    cards.Add(cardToAdd);
                                }

                                allChains.Add(cards);
                            }
                            else
                            {
                                foreach (Card cardToAdd in referenceChain)
                                {
                                    allChains[c].Add(cardToAdd);
                                }
                            }

                            // On success the child call left its card on the chain, so that card
                            // is popped here after the copy is made.
                            referenceChain.RemoveAt(referenceChain.Count - 1);
                        }
                        // A portal child always ends on the partner portal, which
                        // IsCompGeneratedChainPlayable rejects, so that child has already popped
                        // the partner; only the portal is left to pop here.
                        if (testCard.Suite == Card.CardSuite.Portal)
                        {
                            searchPoint = testCard.OccupiedSlot;
                            referenceChain.RemoveAt(referenceChain.Count - 1);
                        }
                    }
                }
            }

            if (!IsCompGeneratedChainPlayable(referenceChain))
            {
                //this was added to return the deck back to its original state without playing this card
                referenceChain.RemoveAt(referenceChain.Count - 1);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Counts only non-empty lists, because cleared lists stay in the pool.
        /// </summary>
        private int CountStoredChains(List<List<Card>> chains)
        {
            int count = 0;
            foreach (List<Card> stored in chains)
            {
                if (stored.Count > 0)
                {
                    count++;
                }
            }
            return count;
        }
        /// <summary>
        /// Predicate for allChains.FindIndex that picks the first cleared list for reuse.
        /// </summary>
        private bool FindZeroCount(List<Card> cards)
        {
            if (cards.Count == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rejects empty and single-card chains and any chain whose last card is a bridge, twin or
        /// portal; every other last card, Jester, Guardian and Imposter included, is accepted.
        /// </summary>
        private bool IsCompGeneratedChainPlayable(List<Card> chain)
        {
            if (chain.Count == 0)
            {
                return false;
            }

            if (chain.Count == 1)
            {
                return false;//there can NEVER be just one card in a list.
            }

            Card c = chain[chain.Count - 1];

            if (c.Suite == Card.CardSuite.Bridge) return false;

            if (c.Suite == Card.CardSuite.Twin) return false;

            if (c.Suite == Card.CardSuite.Portal) return false;

            return true;
        }

        /// <summary>
        /// Jester, Bridge, Portal and Twin cards can never open a chain, and a parchment can open
        /// one only while it is readable; every other card can.
        /// </summary>
        public bool CanCardBeFirst(Card mainCard)
        {
            if (mainCard.Suite == Card.CardSuite.Jester)
                return false;

            if (mainCard.Suite == Card.CardSuite.Bridge)
                return false;

            if (mainCard.Suite == Card.CardSuite.Portal)
                return false;

            if (mainCard.Suite == Card.CardSuite.Twin)
                return false;

            if (mainCard is ParchmentCard)
            {
                if (!(mainCard as ParchmentCard).IsUnreadable)
                {
                    return true;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Predicate matching the Imposter suite, shaped for List search methods such as FindIndex.
        /// </summary>
        private bool FindImposterIndex(Card c)
        {
            return c.Suite == Card.CardSuite.Imposter;
        }
        /// <summary>
        /// Walks back from the end to the last card that is not special. If every card is special,
        /// the loop stops at index 0 and returns chain[0] even though it is special; an empty chain
        /// gives null.
        /// </summary>
        public Card FindLastPlayableCard(List<Card> chain)
        {
            if (chain.Count == 0) return null;

            int index = chain.Count - 1;

            Card card = null;
            do
            {
                card = chain[index];
                index--;
            }
            while (card.IsSpecial && index >= 0);
            return card;
        }
        public int FindLastFaceValue(List<Card> chain)
        {
            return FindLastFaceValue(chain, chain.Count - 1);
        }
        /// <summary>
        /// Walks back from endChainIndex, past special cards, to the nearest plain card, and
        /// subtracts one for each Guardian or Twin passed at index 2 or higher. Example: [8, 5,
        /// Guardian] from index 2 passes the Guardian (offset 1), stops at the 5 and gives 4. [8,
        /// Twin] from index 1 passes the Twin at index 1 with no offset and gives 8. An empty chain
        /// gives 0.
        /// </summary>
        public int FindLastFaceValue(List<Card> chain, int endChainIndex)
        {
            if (chain.Count == 0)
            {
                return 0;
            }
            int offSetGreat = 0;

            int index = endChainIndex;
            Card c = null;
            do
            {
                c = chain[index];
                index--;

                if (index > 0)
                {
                    if (c.Suite == Card.CardSuite.Guardian || c.Suite == Card.CardSuite.Twin)
                    {
                        offSetGreat++;
                    }
                }
            }
            while (c.IsSpecial && index >= 0);

            // The loop ends on a special card only when it has reached chain[0] with every card
            // special; the value then falls back to 12 minus the offset.
            if (c.IsSpecial)
            {
                return 12 - offSetGreat;
            }
            else
            {
                return c.FaceValue - offSetGreat;
            }
        }


        /// <summary>
        /// Applies the chaining rules in a fixed order, and the first rule that matches decides.
        /// For example, the Guardian and Imposter rules for the last card come before the portal,
        /// Jester and bridge rules, so those later rules are reached only when the last card is
        /// neither. With a plain last card of value 7, a 7 of any suite is accepted as a sibling
        /// and a 5 of the same suite is accepted as lower. An 8 of the same suite, or a 5 of
        /// another suite, is rejected.
        /// </summary>
        public bool IsMovePlayable(List<Card> chain, Card newCard)
        {
            // A parchment is never accepted here, not even as the first card of an empty chain.
            if (newCard is ParchmentCard)
            {
                return false;
            }

            if (chain.Count == 0)
            {
                if (CanCardBeFirst(newCard))
                {
                    return true;
                }
                return false;
            }

            Card lastCard = chain[chain.Count - 1];

            #region Portal check
            // A portal without a partner is rejected, because the searches read
            // OtherPortal.OccupiedSlot right after pushing a portal.
            if (newCard is PortalCard)
            {
                PortalCard portalCheck = newCard as PortalCard;

                if (portalCheck.OtherPortal == null)
                {
                    return false;
                }
            }
            #endregion

            //a twin card cannot be added to a chain if the last card is also a twin.
            if (newCard.Suite == Card.CardSuite.Twin && lastCard.Suite == Card.CardSuite.Twin)
            {
                return false;
            }

            if (gameScreen.GetChainManager.IsCardInChain(newCard, ref chain))
            {
                return false;
            }

            // A Guardian may open a chain through CanCardBeFirst but can never follow another
            // card.
            if (newCard.Suite == Card.CardSuite.Guardian) return false;

            // After a Guardian, any plain card follows, whatever its suite or value.
            if (lastCard.Suite == Card.CardSuite.Guardian)
            {
                if (newCard.IsSpecial) return false;
                return true;
            }

            // After an Imposter, the new card must be special or have a face value no higher than
            // the one FindLastFaceValue reaches from the chain's end.
            if (lastCard.Suite == Card.CardSuite.Imposter)
            {
                int value = FindLastFaceValue(chain, chain.Count - 1)
                    ;
                if ((newCard.FaceValue <= value) || newCard.IsSpecial)
                {
                    return true;
                }
                return false;
            }

            // A card that the move manager reports as the other portal is decided by that portal's
            // own IsSelectable.
            if (gameScreen.GetMoveManager.IsOtherPortal(newCard))
            {
                return IsPortalMovePossible(newCard);
            }

            // After a portal, the new card is compared with the last plain card before it, using
            // the pair rules of IsMoveAllowed.
            if (chain[chain.Count - 1].Suite == Card.CardSuite.Portal)
            {
                Card trueLastCard = FindLastPlayableCard(chain);

                return IsMoveAllowed(trueLastCard, newCard);
            }

            if (chain[chain.Count - 1].Suite == Card.CardSuite.Jester)
            {
                return false;
            }

            // This point is reached only when the last card is not a Jester or Imposter, so these
            // two checks accept a Jester or an Imposter as the new card.
            if (IsPairedWithJoker(lastCard, newCard))
            {
                return true;
            }
            if (IsPairedWithImposter(lastCard, newCard))
            {
                return true;
            }
            // A bridge or twin is accepted after anything except a bridge following a bridge; a
            // twin following a twin was already rejected above.
            if (IsBridgeAttempted(newCard))
            {
                return IsBridgeAddPlayable(lastCard, newCard);
            }
            // After a bridge or twin, the new card is matched against the card before it, not
            // against the bridge itself.
            if (IsPairedWithBridge(lastCard))
            {
                int previousFaceValue = FindLastFaceValue(chain);
                Card cardBeforeBridge = FindLastPlayableCard(chain);

                // A chain holding only a bridge or twin has no card before it to match.
                if (chain.Count < 2)
                {
                    return false;
                }
                // When the card right before the bridge is an Imposter, the new card must not
                // exceed the face value of the last plain card in the chain.
                if (chain[chain.Count - 2].Suite == Card.CardSuite.Imposter)
                {
                    if (newCard.FaceValue <= cardBeforeBridge.FaceValue)
                    {
                        return true;
                    }
                    return false;
                }

                // If the card found by FindLastPlayableCard is an Imposter or Guardian, any new
                // card is accepted.
                if (cardBeforeBridge.Suite == Card.CardSuite.Imposter
                    || cardBeforeBridge.Suite == Card.CardSuite.Guardian)
                {
                    return true;
                }

                return IsBridgeMovePlayable(newCard, cardBeforeBridge);
            }
            if (IsPairSiblings(lastCard, newCard))
            {
                return true;
            }
            // The same suite requires a strictly lower value; an equal value in the same suite was
            // already accepted as a sibling.
            if (IsPairSameSuite(lastCard, newCard)
                && IsCardGreater(lastCard, newCard))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pair rule for two cards without chain context, used here for dealt cards and after a
        /// portal. A same-suite pair is settled by value alone and never reaches the Jester or
        /// bridge checks below. Example: a Guardian before a plain 3 is allowed, a 9 before a 9 of
        /// another suite is allowed as siblings, and a 4 before a 6 of the same suite is not.
        /// </summary>
        public bool IsMoveAllowed(Card mainCard, Card subCard)
        {
            #region test
            if (mainCard.Suite == Card.CardSuite.Jester)
            {
                return false;
            }

            if (mainCard.Suite == Card.CardSuite.Bridge)
            {
                return false;
            }

            if (mainCard.Suite == Card.CardSuite.Portal)
            {
                return false;
            }

            // A Guardian leads to any plain card; a special card after a Guardian falls through to
            // the checks below.
            if (mainCard.Suite == Card.CardSuite.Guardian && !subCard.IsSpecial)
            {
                return true;
            }

            // An Imposter leads to anything but a bridge; a twin is still allowed.
            if (mainCard.Suite == Card.CardSuite.Imposter && subCard.Suite != Card.CardSuite.Bridge)
            {
                return true;
            }

            if (subCard.Suite == Card.CardSuite.Imposter)
            {
                return true;
            }

            if (mainCard.Suite != Card.CardSuite.Imposter && IsPairSiblings(mainCard, subCard))
            {
                return true;
            }

            if (IsPairSameSuite(mainCard, subCard))
            {
                return IsCardGreater(mainCard, subCard);
            }

            if (IsPairedWithJoker(mainCard, subCard))
            {

                return true;
            }

            // A bridge or twin is allowed only if CanBridge finds a card on the board beside it
            // that could follow mainCard.
            if (IsBridgeAttempted(subCard))
            {
                return CanBridge(mainCard, subCard);
            }

            return false;
            #endregion

        }

        /// <summary>
        /// True when the last card is a bridge or a twin, which IsMovePlayable treats alike when
        /// choosing the card to match against.
        /// </summary>
        public bool IsPairedWithBridge(Card lastCard)
        {
            if (lastCard.Suite == Card.CardSuite.Bridge || lastCard.Suite == Card.CardSuite.Twin)
            {
                return true;
            }
            return false;
        }
        public int GetPortalCount(List<Card> chain)
        {
            int i = 0;
            foreach (Card c in chain)
            {
                if (c.Suite == Card.CardSuite.Portal)
                {
                    i++;
                }
            }
            return i;
        }
        /// <summary>
        /// Sums DiscoverWorthOfCard over every position; a null list scores 0. Example: the plain
        /// chain [9, 5] scores (9 + 1) + (5 + 1) = 16.
        /// </summary>
        public int GetRawChainWorth(List<Card> cards)
        {
            if (cards == null)
            {
                return 0;
            }
            int worth = 0;
            for (int index = 0; index < cards.Count; index++)
            {
                worth += DiscoverWorthOfCard(index, cards);
            }
            return worth;
        }
        /// <summary>
        /// For each candidate start card, collects chains from its slot, capped at 500 stored, and
        /// keeps the starting slot of the single highest-worth chain seen across all candidates.
        /// Returns (-1, -1) when no candidate yields a chain worth more than 0.
        /// </summary>
        public Point FindGreatestChain(List<Card> slots)
        {
            int highest = 0;
            Point startingPoint = new Point(-1, -1);

            int chainWorth;
            for (int i = 0; i < slots.Count; i++)
            {
                for (int c = 0; c < allChains.Count; c++)
                {
                    // Lists are emptied, not removed, so GetAllPossibleChains can refill them.
                    allChains[c].Clear();
                }
                // tmpChain is empty both before and after this call, because the search pops the
                // start card it pushed.
                GetChainsAtSlot(slots[i].OccupiedSlot, tmpChain, allChains, 500);
                foreach (List<Card> cards in allChains)
                {
                    if (cards.Count == 0)
                    {
                        continue;
                    }
                    chainWorth = GetRawChainWorth(cards);
                    //this pivots on ">" meaning the first evaluated chain with the highest worth
                    //will always be the primary choice
                    if (chainWorth > highest)
                    {
                        highest = chainWorth;
                        // cards[0] is the start card pushed by GetChainsAtSlot, so the result is
                        // always the slot of one of the candidates.
                        startingPoint = cards[0].OccupiedSlot;
                    }
                }
            }

            return startingPoint;
        }
        /// <summary>
        /// Tries distances 1 to 4 from the cursor card with the board's FindAdjacentCardsHollow,
        /// and returns the start card of the best chain for the first distance that yields any
        /// chain. Returns null when the cursor slot is empty or no distance up to 4 yields a chain.
        /// </summary>
        public Card FindSelectableCard(Point currentCursorSlot)
        {
            Card checkCard = this.gameScreen.GetGameBoard.GetCard(ref currentCursorSlot);

            if (checkCard == null)
            {
                return null;
            }

            int i = 1;
            do
            {
                this.gameScreen.GetGameBoard.FindAdjacentCardsHollow(checkCard,
                    ref this.adjacentCards, i);
                Point searchPoint = FindGreatestChain(adjacentCards);

                if (searchPoint.X != -1 && searchPoint.Y != -1)
                {
                    return this.gameScreen.GetGameBoard.GetCard(ref searchPoint);
                }

                i++;
            }
            while (i <= 4);

            return null;
        }
        /// <summary>
        /// A plain card is worth its face value plus one, and bridges and portals are worth
        /// nothing. Any other special card takes the face value found from the end of the whole
        /// chain plus one, so its worth does not depend on its own position. A cardIndex of -1
        /// gives 0.
        /// </summary>
        public int DiscoverWorthOfCard(int cardIndex, List<Card> chain)
        {
            if (cardIndex == -1)
            {
                return 0;
            }
            Card card = chain[cardIndex];

            if (card.IsSpecial)
            {
                if (card.Suite == Card.CardSuite.Bridge || card.Suite == Card.CardSuite.Portal)
                {
                    return 0;
                }
                return FindLastFaceValue(chain) + 1;
            }
            else
            {
                return chain[cardIndex].FaceValue + 1;
            }
        }
        /// <summary>
        /// Looks on the board around the bridge or twin's slot for a card that could follow
        /// cardBeforeBridge. The 3x3 window is clamped like the searches above, and both the
        /// bridge's slot and cardBeforeBridge's slot are skipped. Any Imposter in the window is
        /// enough, as is any occupied slot when cardBeforeBridge is an Imposter. Otherwise the
        /// neighbour must be a Jester, have an equal face value, or be a lower card of the same
        /// suite.
        /// </summary>
        private bool CanBridge(Card cardBeforeBridge, Card bridgeCard)
        {
            Point searchPoint;

            Point bridgeSlot = bridgeCard.OccupiedSlot;

            #region calculations
            Point actionPoint = bridgeSlot;
            actionPoint.X--;
            actionPoint.Y--;

            int searchX = (int)MathHelper.Clamp(actionPoint.X, 0, GameBoard.BOARD_COLUMNS - 1);
            int searchY = (int)MathHelper.Clamp(actionPoint.Y, 0, GameBoard.BOARD_ROWS - 1);

            actionPoint = bridgeSlot;
            actionPoint.X++;
            actionPoint.Y++;

            int finalizeX = (int)MathHelper.Clamp(actionPoint.X, 0, GameBoard.BOARD_COLUMNS - 1);
            int finalizeY = (int)MathHelper.Clamp(actionPoint.Y, 0, GameBoard.BOARD_ROWS - 1);
            #endregion

            Card cardToCheck;
            for (int y = searchY; y <= finalizeY; y++)
            {
                for (int x = searchX; x <= finalizeX; x++)
                {
                    searchPoint.X = x;
                    searchPoint.Y = y;

                    if (searchPoint.Equals(bridgeSlot) || searchPoint.Equals(cardBeforeBridge.OccupiedSlot))
                    {
                        continue;
                    }

                    cardToCheck = gameScreen.GetGameBoard.GetCard(ref searchPoint);

                    if (!gameScreen.GetGameBoard.IsSlotNull(ref searchPoint))
                    {
                        if (cardToCheck.Suite == Card.CardSuite.Imposter)
                        {
                            return true;
                        }

                        if (cardBeforeBridge.Suite == Card.CardSuite.Imposter)
                        {
                            return true;
                        }



                        if (IsPairedWithJoker(cardBeforeBridge, cardToCheck))
                        {
                            return true;
                        }

                        if (IsPairSiblings(cardBeforeBridge, cardToCheck))
                        {
                            return true;
                        }

                        if (IsPairSameSuite(cardBeforeBridge, cardToCheck)
                            && IsCardGreater(cardBeforeBridge, cardToCheck))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Accepts an equal face value in any suite, or a lower value in the same suite as the card
        /// before the bridge. Example: a card before the bridge of value 6 accepts a 6 of any suite
        /// or a 4 of its own suite.
        /// </summary>
        internal bool IsBridgeMovePlayable(Card newCard, Card cardBeforeBridge)
        {
            if (IsPairSiblings(cardBeforeBridge, newCard))
            {
                return true;
            }
            else if (IsPairSameSuite(cardBeforeBridge, newCard)
                && IsCardGreater(cardBeforeBridge, newCard))
            {
                return true;
            }
            return false;
        }
        internal bool IsPairSiblings(Card c1, Card c2)
        {
            return c1.FaceValue == c2.FaceValue;
        }
        internal bool IsPairSameSuite(Card c1, Card c2)
        {
            return c1.Suite == c2.Suite;
        }
        internal bool IsCardGreater(Card c1, Card c2)
        {
            return c1.FaceValue > c2.FaceValue;
        }
        /// <summary>
        /// Only a bridge directly after a bridge is refused; bridge and twin may follow each other,
        /// and any other last card takes a bridge or twin.
        /// </summary>
        internal bool IsBridgeAddPlayable(Card lastCard, Card newCard)
        {
            if (lastCard.Suite == Card.CardSuite.Bridge && newCard.Suite == Card.CardSuite.Twin)
            {
                return true;
            }
            if (lastCard.Suite == Card.CardSuite.Twin && newCard.Suite == Card.CardSuite.Bridge)
            {
                return true;
            }
            if (lastCard.Suite == Card.CardSuite.Bridge && newCard.Suite == Card.CardSuite.Bridge)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Bridges and twins share this test, so each rule that calls it covers both.
        /// </summary>
        internal bool IsBridgeAttempted(Card newCard)
        {
            if (newCard.Suite == Card.CardSuite.Bridge || newCard.Suite == Card.CardSuite.Twin)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// True if either card is a Jester; the order of the two arguments does not matter.
        /// </summary>
        internal bool IsPairedWithJoker(Card c1, Card c2)
        {
            if (c1.Suite == Card.CardSuite.Jester)
            {
                return true;
            }
            if (c2.Suite == Card.CardSuite.Jester)
            {
                return true;
            }
            return false;
        }
        internal bool IsPairedWithImposter(Card c1, Card c2)
        {
            if (c1.Suite == Card.CardSuite.Imposter)
            {
                return true;
            }
            if (c2.Suite == Card.CardSuite.Imposter)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Tests only the suite; IsMovePlayable calls the move manager's IsOtherPortal, not this
        /// one.
        /// </summary>
        internal bool IsOtherPortal(Card c2)
        {
            if (c2.Suite == Card.CardSuite.Portal)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Uses a direct cast, so a card that is not a PortalCard throws InvalidCastException; the
        /// decision itself is left to the portal's IsSelectable.
        /// </summary>
        internal bool IsPortalMovePossible(Card portalCard)
        {
            PortalCard portal = (PortalCard)portalCard;
            return portal.IsSelectable();
        }
    }
}
