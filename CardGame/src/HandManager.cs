/*
 * Keeps the on-screen hand as a list of DisplayCard objects drawn from a pool of 25 that the
 * constructor builds once, so cards are reused rather than created on each add. Adding dequeues a
 * card from the pool and appends it to the list, and every removal path returns the card to the
 * pool through RemoveAndAddToQueue. The last list entry is the top of the hand: RemoveCard takes
 * it and RepositionCards fans the cards out from it, while AddToSacredMantle takes the first
 * entry. Board cards are looked up by slot Point through the game screen's board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class HandManager : PBComponent
    {
        #region Fields

        /// <summary>
        /// Hand order: index 0 is the first card added and the last index is the top card.
        /// </summary>
        private List<DisplayCard> displayCards;
        /// <summary>
        /// Idle pooled cards; Dequeue throws InvalidOperationException if all 25 are in the hand at
        /// once.
        /// </summary>
        private Queue<DisplayCard> displayQueue;

        internal GameScreen gameScreen;

        InputManager input = InputManager.GetInputManager();

        #endregion

        #region Public Properties
        public int CardsInHand
        {
            get { return displayCards.Count; }
        }
        #endregion

        #region Constructors

        public HandManager(GameScreen gameScreen)
        {
            this.gameScreen = gameScreen;

            displayCards = new List<DisplayCard>(20);
            displayQueue = new Queue<DisplayCard>(20);

            // Fills the pool with 25 cards; the capacity of 20 passed above only presizes the
            // collections.
            for (int i = 0; i < 25; i++)
            {
                DisplayCard card = new DisplayCard(this);
                displayQueue.Enqueue(card);
            }
        }

        #endregion

        #region Methods

        public override void RemoveFromWorld()
        {
            base.RemoveFromWorld();
        }

        /// <summary>
        /// A card counts as in the hand when a held card's board slot equals cardIndex.
        /// </summary>
        public bool IsCardInHand(Point cardIndex)
        {
            foreach (DisplayCard card in displayCards)
            {
                if (card.GetCard.OccupiedSlot.Equals(cardIndex))
                {
                    return true;
                }
            }

            return false;
        }

        private int GetTwinCount()
        {
            int twins = 0;
            foreach (DisplayCard card in displayCards)
            {
                if (card.GetCard.Suite == Card.CardSuite.Twin)
                {
                    twins++;
                }
            }

            return twins;
        }

        public void AddCard(Point cardIndex)
        {
            // Slots with a hold issued on the board are never added.
            if (gameScreen.GetGameBoard.IsHoldIssued(cardIndex))
            {
                return;
            }

            Card card = gameScreen.GetGameBoard.GetCard(ref cardIndex);

            // A non-Twin card may appear once per slot; Twin cards skip the slot check and are
            // capped at two in the hand instead, so a third Twin is refused even from a new slot.
            if (card.Suite != Card.CardSuite.Twin)
            {
                if (IsCardInHand(cardIndex))
                {
                    return;
                }
            }
            else if (GetTwinCount() >= 2)
            {
                return;
            }


            DisplayCard dispCard = displayQueue.Dequeue();
            dispCard.AddToHand(card);
            dispCard.DrawOrder = FindDrawOrder(dispCard);
            dispCard.UpdateOrder = dispCard.DrawOrder;
            dispCard.Enabled = true;
            dispCard.Visible = true;

            displayCards.Add(dispCard);

            // Pooled cards keep their parchment and chain state from their last use, so both are
            // set or cleared on every add: unreadable parchment is chained, and readable parchment
            // and all other cards are unchained.
            if (card is ParchmentCard)
            {
                dispCard.SetAsParchment();

                ParchmentCard parch = card as ParchmentCard;
                if (parch.IsUnreadable)
                {
                    dispCard.SetAsChained();
                }
                else
                {
                    dispCard.RemoveChains();
                }
            }
            else
            {
                dispCard.UnsetAsParchment();
                dispCard.RemoveChains();
            }

            RepositionCards();
        }

        /// <summary>
        /// Appends the card with no hold, duplicate or Twin checks, leaves it hidden, does not set
        /// Enabled and does not call RepositionCards.
        /// </summary>
        public void SubtlyAddCard(Point cardIndex)
        {
            DisplayCard dispCard = displayQueue.Dequeue();
            Card card = gameScreen.GetGameBoard.GetCard(ref cardIndex);
            
            dispCard.AddToHand(card);
            dispCard.DrawOrder = FindDrawOrder(dispCard);
            dispCard.UpdateOrder = dispCard.DrawOrder;
            dispCard.Visible = false;

            displayCards.Add(dispCard);
        }

        /// <summary>
        /// Adds the current hand count onto the card's existing DrawOrder and writes the sum back,
        /// so a reused card's value builds on whatever it held before.
        /// </summary>
        private int FindDrawOrder(DisplayCard card)
        {
            return card.DrawOrder += displayCards.Count;
        }

        /// <summary>
        /// Renumbers from 350 upward in list order, so the top card draws last; three cards get
        /// 350, 351 and 352.
        /// </summary>
        private void RecalculateDrawOrders()
        {
            int order = 0;
            foreach (DisplayCard card in displayCards)
            {
                card.DrawOrder = 350 + order;
                order++;
            }
        }

        /// <summary>
        /// Removes only the top card; an empty hand is a no-op.
        /// </summary>
        public void RemoveCard()
        {
            if (displayCards.Count == 0)
                return;

            displayCards[displayCards.Count - 1].RemoveFromHand();
            RemoveAndAddToQueue(displayCards[displayCards.Count - 1]);

            RecalculateDrawOrders();
            RepositionCards();
        }

        /// <summary>
        /// Takes the bottom card, so it needs at least one card in the hand, and flags that card as
        /// final when it is the only one left.
        /// </summary>
        public void AddToSacredMantle()
        {
            displayCards[0].AddToSacredMantle();
            if (displayCards.Count == 1)
            {
                displayCards[0].MarkAsFinal();
            }
            RemoveAndAddToQueue(displayCards[0]);
        }

        public void ClearHand()
        {
            // Walks backwards because RemoveAndAddToQueue deletes from the list, which keeps the
            // lower indices valid.
            for (int i = displayCards.Count - 1; i >= 0; i--)
            {
                displayCards[i].RemoveFromHand();
                RemoveAndAddToQueue(displayCards[i]);
            }
        }

        /// <summary>
        /// Works like ClearHand but runs the cancel path on each card instead of the plain removal.
        /// </summary>
        public void CancelHand()
        {
            for (int i = displayCards.Count - 1; i >= 0; i--)
            {
                displayCards[i].CancelFromHand();
                RemoveAndAddToQueue(displayCards[i]);
            }
        }

        private void RemoveAndAddToQueue(DisplayCard card)
        {
            displayQueue.Enqueue(card);
            displayCards.Remove(card);
        }

        public void RepositionCards()
        {
            // start from the top and go down
            for (int i = displayCards.Count - 1; i >= 0; i--)
            {
                // j counts down from the top, with the top card at j = 0. The four top cards tilt
                // 0, -15, -30 and -45 degrees and show shadows; every deeper card sits at -60
                // degrees without one.
                int j = (displayCards.Count - 1) - i;

                if (j < 4)
                {
                    displayCards[i].Rotation = MathHelper.ToRadians(-15 * j);
                    displayCards[i].ShowDropShadow();
                }
                else
                {
                    displayCards[i].Rotation = MathHelper.ToRadians(-60);
                    displayCards[i].HideDropShadow();
                }
            }

            // Once four cards are held, index 3 (counted from the bottom) always gets a shadow,
            // even when it falls in the -60 group; with 8 cards, index 3 has j = 4.
            if (displayCards.Count >= 4)
            {
                displayCards[3].ShowDropShadow();
            }
        }


        /// <summary>
        /// Runs the removal on every card but leaves the cards in the list and out of the pool.
        /// </summary>
        public void Hide()
        {
            foreach (DisplayCard card in displayCards)
            {
                card.RemoveFromHand();
            }
        }

        public void FadeOut()
        {
            foreach (DisplayCard card in displayCards)
            {
                card.FadeOut();
            }
        }

        /// <summary>
        /// Acts only on idle pooled cards, not on the cards in the hand.
        /// </summary>
        public void CancelAllPendingActions()
        {
            foreach (DisplayCard card in displayQueue)
            {
                card.RemoveFromWorld();
            }
        }

        #endregion

        #region GameLoop Methods

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        #endregion
    }
}
