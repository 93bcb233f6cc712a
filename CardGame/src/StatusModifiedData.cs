/*
 * Carries data about a status change, holding only a Guarded flag.
 */
namespace CardGame
{
    public struct StatusModifiedData
    {
        public bool Guarded;
    }
}
