/*
 * Reports trial status by returning XNA's Guide.IsTrialMode directly.
 */
using Microsoft.Xna.Framework.GamerServices;

namespace CardGame
{
    public class TrialManager
    {
        public static bool IsTrialMode()
        {
            return Guide.IsTrialMode;
        }
    }
}
