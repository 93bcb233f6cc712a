// Stand-in for XNA 3.1 (headless): Microsoft.Xna.Framework.GamerServices. Nobody is signed in; the trial stays on unless a test sets SimulateTrialMode = false.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public static class Guide
    {
        /// <summary>
        /// Starts true, where XNA defaults SimulateTrialMode to false; IsTrialMode just mirrors
        /// this flag.
        /// </summary>
        private static bool simulateTrialMode = true;

        public static bool SimulateTrialMode { get { return simulateTrialMode; } set { simulateTrialMode = value; } }
        public static bool IsTrialMode { get { return simulateTrialMode; } }
    }

    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection(new List<SignedInGamer>());

        public static SignedInGamerCollection SignedInGamers { get { return signedInGamers; } }
    }

    public sealed class SignedInGamer : Gamer
    {
        private SignedInGamer() { }

        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsSignedInToLive { get; private set; }
    }

    public sealed class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> gamers) : base(gamers) { }
    }

    public class GuideAlreadyVisibleException : Exception
    {
        public GuideAlreadyVisibleException() { }
        public GuideAlreadyVisibleException(string message) : base(message) { }
    }
}
