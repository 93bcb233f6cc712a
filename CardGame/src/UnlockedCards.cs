/*
 * Serializable set of six flags recording which special cards are unlocked; UnlockedCardManager
 * loads and saves it.
 */
using System;

namespace CardGame
{
    [Serializable]
    public struct UnlockedCards
    {
        public bool IsBridgeUnlocked;
        public bool IsJesterUnlocked;
        public bool IsImposterUnlocked;
        public bool IsGuardianUnlocked;
        public bool IsTwinUnlocked;
        public bool IsPortalUnlocked;
    }
}
