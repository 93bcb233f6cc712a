/*
 * Declares static graphics settings, namely a Low, Med or High profile, resolution and
 * antialiasing lists and a fullscreen flag; AutoSetSettings has an empty body.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CardGame
{
    public class GraphicsProfile
    {
        public enum Profile
        {
            Low, Med, High
        }

        static Profile graphicsProfile;

        static List<Vector2> resolutionList;

        static List<int> aaList;

        static bool fullScreen;

        public static void AutoSetSettings()
        {

        }
    

    }

}
