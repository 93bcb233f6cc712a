/*
 * Tracks which of six special cards are unlocked, stores the flags in UnlockedCards.xml through
 * StorageManager, and keeps a deck's special cards in step with them. LoadUnlockedCards reads the
 * saved flags and rebuilds the deck's special cards from them. UnlockCards compares total harmony
 * against rising thresholds, unlocks at most one card per call and saves when it does. The query
 * methods read the same static flags. Trial-mode refusals are kept in a static error value, which
 * GrabErrors reads and clears.
 */
using System;
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class UnlockedCardManager
    {
        public enum UnlockErrors
        {
            None,
            GameNotPurchased
        }

        private const string FILE_DESTINATION = "UnlockedCards.xml";
        private static Random random = new Random();

        /// <summary>
        /// Static and shared by every method. Until LoadUnlockedCards assigns it, all six flags
        /// hold the struct default of false.
        /// </summary>
        private static UnlockedCards unlockedCards;
        private static Deck deck;
        /// <summary>
        /// Set to GameNotPurchased when a threshold is met but CanUnlock refuses the card; only
        /// GrabErrors resets it.
        /// </summary>
        private static UnlockErrors errors = UnlockErrors.None;

        /// <summary>
        /// Returns null while Jester is still locked. Otherwise picks a value from 4 up to, but not
        /// including, 4 plus the number of unlocked cards.
        /// </summary>
        public static Card.CardSuite? GetRandomUnlockedSuite()
        {
            // Jester counts as the first card and each other set flag adds one, so the count is
            // the width of the random range.
            int numberCardsToChooseFrom = 0;

            if (!unlockedCards.IsJesterUnlocked)
                return null;

            numberCardsToChooseFrom++;

            if (unlockedCards.IsBridgeUnlocked)
                numberCardsToChooseFrom++;

            if (unlockedCards.IsImposterUnlocked)
                numberCardsToChooseFrom++;

            if (unlockedCards.IsGuardianUnlocked)
                numberCardsToChooseFrom++;

            if (unlockedCards.IsTwinUnlocked)
                numberCardsToChooseFrom++;

            if (unlockedCards.IsPortalUnlocked)
                numberCardsToChooseFrom++;

            // With only Jester unlocked, count is 1 and result is 0, giving suite 4.
            int result = random.Next(0, numberCardsToChooseFrom);

            int card = result + 4; // The total number of cards before a Special Card.

            return (Card.CardSuite)card;
        }

        /// <summary>
        /// Checks the flags from the last card in unlock order back to the first, so the highest
        /// tier reached wins. For example, with Jester and Bridge set it returns Bridge; with no
        /// flag set it returns null.
        /// </summary>
        public static Card.CardSuite? GetMostRecentlyUnlockedCard()
        {
            if (unlockedCards.IsPortalUnlocked)
                return Card.CardSuite.Portal;
            else if (unlockedCards.IsTwinUnlocked)
                return Card.CardSuite.Twin;
            else if (unlockedCards.IsGuardianUnlocked)
                return Card.CardSuite.Guardian;
            else if (unlockedCards.IsImposterUnlocked)
                return Card.CardSuite.Imposter;
            else if (unlockedCards.IsBridgeUnlocked)
                return Card.CardSuite.Bridge;
            else if (unlockedCards.IsJesterUnlocked)
                return Card.CardSuite.Jester;

            return null;
        }

        /// <summary>
        /// Thresholds rise from 250 to 13500 harmony, and once one card unlocks every later check
        /// is skipped, so at most one card unlocks per call. With 4000 harmony and nothing
        /// unlocked, the first call unlocks Jester only and a second call unlocks Bridge. A refused
        /// card does not set wasCardUnlocked, so the next threshold is still tried. Cards are added
        /// to the deck passed in, not the static one.
        /// </summary>
        public static bool UnlockCards(Deck deck, float totalHarmony)
        {
            bool wasCardUnlocked = false;

            if (totalHarmony > 250.0f && !unlockedCards.IsJesterUnlocked)
            {
                if (CanUnlock(Card.CardSuite.Jester))
                {
                    unlockedCards.IsJesterUnlocked = true;
                    wasCardUnlocked = true;
                    deck.AddJester();
                }
                else
                {
                    // A refusal records the error but leaves the flag false, so the same card is
                    // checked again on a later call.
                    errors = UnlockErrors.GameNotPurchased;
                }
            }

            if (totalHarmony > 1750.0f && !wasCardUnlocked && !unlockedCards.IsBridgeUnlocked)
            {
                if (CanUnlock(Card.CardSuite.Bridge))
                {
                    unlockedCards.IsBridgeUnlocked = true;
                    wasCardUnlocked = true;
                    deck.AddBridge();
                }
                else
                {
                    errors = UnlockErrors.GameNotPurchased;
                }
            }

            if (totalHarmony > 3250.0f && !wasCardUnlocked && !unlockedCards.IsImposterUnlocked)
            {
                if (CanUnlock(Card.CardSuite.Imposter))
                {
                    unlockedCards.IsImposterUnlocked = true;
                    wasCardUnlocked = true;
                    deck.AddImposter();
                }
                else
                {
                    errors = UnlockErrors.GameNotPurchased;
                }
            }

            if (totalHarmony > 5900.0f && !wasCardUnlocked && !unlockedCards.IsGuardianUnlocked)
            {
                if (CanUnlock(Card.CardSuite.Guardian))
                {
                    unlockedCards.IsGuardianUnlocked = true;
                    wasCardUnlocked = true;
                    deck.AddGuardian();
                }
                else
                {
                    errors = UnlockErrors.GameNotPurchased;
                }
            }

            if (totalHarmony > 8500.0f && !wasCardUnlocked && !unlockedCards.IsTwinUnlocked)
            {
                if (CanUnlock(Card.CardSuite.Twin))
                {
                    unlockedCards.IsTwinUnlocked = true;
                    wasCardUnlocked = true;
                    deck.AddTwin();
                }
                else
                {
                    errors = UnlockErrors.GameNotPurchased;
                }
            }

            if (totalHarmony > 13500.0f && !wasCardUnlocked && !unlockedCards.IsPortalUnlocked)
            {
                if (CanUnlock(Card.CardSuite.Portal))
                {
                    unlockedCards.IsPortalUnlocked = true;
                    wasCardUnlocked = true;
                    deck.AddPortal();
                }
                else
                {
                    errors = UnlockErrors.GameNotPurchased;
                }
            }

            // Saves only when a flag changed; a call that meets only refusals writes nothing.
            if (wasCardUnlocked)
            {
                SaveUnlockedCards();
            }

            return wasCardUnlocked;
        }

        /// <summary>
        /// Outside trial mode every card can unlock, while trial mode allows only Jester and
        /// Bridge.
        /// </summary>
        private static bool CanUnlock(Card.CardSuite suiteToUnlock)
        {
            bool isGameUnlocked = !TrialManager.IsTrialMode();

            if (isGameUnlocked)
                return true;

            if (suiteToUnlock == Card.CardSuite.Jester || suiteToUnlock == Card.CardSuite.Bridge)
                return true;

            return false;
        }
        
        /// <summary>
        /// Read and clear: a second call with no new refusal in between returns None.
        /// </summary>
        public static UnlockErrors GrabErrors()
        {
            UnlockErrors prevErrors = errors;
            errors = UnlockErrors.None;

            return prevErrors;
        }

        /// <summary>
        /// Any suite other than the six special cards always counts as unlocked.
        /// </summary>
        public static bool IsCardUnlocked(Card.CardSuite card)
        {
            if (card == Card.CardSuite.Portal)
                return unlockedCards.IsPortalUnlocked;

            else if (card == Card.CardSuite.Twin)
                return unlockedCards.IsTwinUnlocked;

            else if (card == Card.CardSuite.Guardian)
                return unlockedCards.IsGuardianUnlocked;

            else if (card == Card.CardSuite.Imposter)
                return unlockedCards.IsImposterUnlocked;

            else if (card == Card.CardSuite.Bridge)
                return unlockedCards.IsBridgeUnlocked;

            else if (card == Card.CardSuite.Jester)
                return unlockedCards.IsJesterUnlocked;

            return true;
        }

        public static void LoadUnlockedCards(Deck _deck)
        {
            // Keeps the deck in the static field and strips all special cards first, so the deck's
            // special cards come only from the loaded flags.
            deck = _deck;
            deck.RemoveAllSpecialCards();

            object result = StorageManager.LoadFile(null, unlockedCards,
                "Didgery_TheAncientTableOfSaves", FILE_DESTINATION);

            if (result == null)
            {
                // This should happen at the first load, and at the first load only. Just save the defaults below.
                unlockedCards = new UnlockedCards();
            }
            else
            {
                unlockedCards = (UnlockedCards)result;
            }

            // Each of Deck's Add methods skips its card while the card's unlock flag is not set.
            deck.AddJester();
            deck.AddBridge();
            deck.AddImposter();
            deck.AddGuardian();
            deck.AddTwin();
            deck.AddPortal();
        }

        /// <summary>
        /// Writes the current flags to UnlockedCards.xml; UnlockCards calls this whenever a card
        /// was unlocked.
        /// </summary>
        public static void SaveUnlockedCards()
        {
            StorageManager.SaveFile(null, unlockedCards,
                "Didgery_TheAncientTableOfSaves", FILE_DESTINATION);
        }
    }
}
