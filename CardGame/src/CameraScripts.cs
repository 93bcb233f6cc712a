/*
 * Builds a fixed set of camera motion scripts once, in the constructor, and keeps them in static
 * fields, so the constructor must run before any Play method is called. Each Play method restarts
 * one script and hands it to Camera.ScriptPlayer, replacing whatever the camera was following.
 * Keys pair a time with pan, rotation and scale, and every script here ends at zero pan, zero
 * rotation and unit scale. A separate timer, kept out of the world until JitterCamera adds it,
 * overwrites Camera.Pan with a random offset on each tick until StopJitter removes it.
 */
using System;
using PixelBurst_Core;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    /// <summary>
    /// A class to set up and play camera scripts
    /// </summary>
    public class CameraScripts
    {
        /// <summary>
        /// Largest size of each random pan offset the jitter timer applies. It is read on every
        /// tick, so a change takes effect at once, and zero gives no pan.
        /// </summary>
        public static float JitterIntensity { get; set; }

        private static MotionScriptPlayer lv1Script;
        private static MotionScriptPlayer lv2Script;
        private static MotionScriptPlayer lv3Script;
        private static MotionScriptPlayer rowColScript;
        private static MotionScriptPlayer didgeryReadyScript;
        private static MotionScriptPlayer horrorScript;
        private static MotionScriptPlayer harmonyLostScript;

        private static Timer jitterTimer;
        private static Random random;

        public CameraScripts(Game game)
        {
            Vector2 origin = new Vector2();
            origin.X = game.GraphicsDevice.PresentationParameters.BackBufferWidth / 2;
            origin.Y = game.GraphicsDevice.PresentationParameters.BackBufferHeight / 2;

            MotionScript script = new MotionScript();
            script = new MotionScript();
            // Scale-only pulse: zoom overshoots to 1.05, undershoots to 0.96 and settles in
            // smaller swings until it reaches 1 at the 900 key.
            script.AddKey(0, Vector2.Zero, 0f, Vector2.One);
            script.AddKey(150, Vector2.Zero, 0f, new Vector2(1.05f));
            script.AddKey(300, Vector2.Zero, 0f, new Vector2(.96f));
            script.AddKey(500, Vector2.Zero, 0f, new Vector2(1.02f));
            script.AddKey(700, Vector2.Zero, 0f, new Vector2(0.99f));
            script.AddKey(900, Vector2.Zero, 0f, new Vector2(1f));
            lv1Script = new MotionScriptPlayer(script);

            script = new MotionScript();
            script.AddKey(0, Vector2.Zero, 0f, Vector2.One);
            // Same keys and scale swings as the level 1 script, plus pans and rotations that
            // alternate in sign and shrink toward zero.
            script.AddKey(150, new Vector2(-180, -140), 4f, new Vector2(1.05f));
            script.AddKey(300, new Vector2(190, 120), -5f, new Vector2(.96f));
            script.AddKey(500, new Vector2(-120, -60), 3f, new Vector2(1.02f));
            script.AddKey(700, new Vector2(45, -15), -1.5f, new Vector2(0.99f));
            script.AddKey(900, Vector2.Zero, 0f, new Vector2(1f));
            lv2Script = new MotionScriptPlayer(script);

            script = new MotionScript();
            script.AddKey(0, Vector2.Zero, 0f, Vector2.One);
            // Strongest of the three level scripts: larger pans and a wider scale range (1.08 down
            // to 0.94) on the same keys.
            script.AddKey(150, new Vector2(-280, -240), 4f, new Vector2(1.08f));
            script.AddKey(300, new Vector2(250, 200), -5f, new Vector2(.94f));
            script.AddKey(500, new Vector2(-150, -75), 3f, new Vector2(1.04f));
            script.AddKey(700, new Vector2(45, -5), -1.5f, new Vector2(0.98f));
            script.AddKey(900, Vector2.Zero, 0f, new Vector2(1f));
            lv3Script = new MotionScriptPlayer(script);

            // earthquake
            script = new MotionScript();
            // Rotation carries this shake, with no pan. It swings 12, -6, 3, -1 and back to 0 over
            // a longer 1600 span.
            script.AddKey(0, Vector2.Zero, 0f, Vector2.One);
            script.AddKey(300, Vector2.Zero, 12f, new Vector2(0.97f));
            script.AddKey(600, Vector2.Zero, -6f, new Vector2(1.1f));
            script.AddKey(900, Vector2.Zero, 3f, new Vector2(0.99f));
            script.AddKey(1200, Vector2.Zero, -1f, new Vector2(1.03f));
            script.AddKey(1600, Vector2.Zero, 0f, new Vector2(1f));
            harmonyLostScript = new MotionScriptPlayer(script);

            // row col explosion
            script = new MotionScript();
            script.AddKey(0, Vector2.Zero, 0f, Vector2.One);
            // Scale only, with a wider swing than level 1 (1.15 down to 0.92).
            script.AddKey(150, Vector2.Zero, 0f, new Vector2(1.15f));
            script.AddKey(300, Vector2.Zero, 0f, new Vector2(0.92f));
            script.AddKey(500, Vector2.Zero, 0f, new Vector2(1.08f));
            script.AddKey(700, Vector2.Zero, 0f, new Vector2(0.94f));
            script.AddKey(900, Vector2.Zero, 0f, new Vector2(1f));
            rowColScript = new MotionScriptPlayer(script);

            //*** Didgery Ready Script ***
            script = new MotionScript();
            // Pan-only shake with no rotation or zoom. X alternates sign every 100 while its size
            // steps down from 60 to 10, then the 1800 key returns to rest.
            script.AddKey(0, Vector2.Zero, 0f, new Vector2(1f));
            script.AddKey(100, new Vector2(-60, 15), 0, new Vector2(1f));
            script.AddKey(200, new Vector2(60, -5), 0, new Vector2(1f));
            script.AddKey(300, new Vector2(-50, 8), 0, new Vector2(1f));
            script.AddKey(400, new Vector2(50, -7), 0, new Vector2(1f));
            script.AddKey(500, new Vector2(-40, 12), 0, new Vector2(1f));
            script.AddKey(600, new Vector2(40, -5), 0, new Vector2(1f));
            script.AddKey(700, new Vector2(-30, 8), 0, new Vector2(1f));
            script.AddKey(800, new Vector2(30, -7), 0, new Vector2(1f));

            script.AddKey(900, new Vector2(-30, 12), 0, new Vector2(1f));
            script.AddKey(1000, new Vector2(25, -1), 0, new Vector2(1f));
            script.AddKey(1100, new Vector2(-25, 3), 0, new Vector2(1f));
            script.AddKey(1200, new Vector2(20, -2), 0, new Vector2(1f));
            script.AddKey(1300, new Vector2(-20, 7), 0, new Vector2(1f));
            script.AddKey(1400, new Vector2(15, -1), 0, new Vector2(1f));
            script.AddKey(1500, new Vector2(-15, 3), 0, new Vector2(1f));
            script.AddKey(1600, new Vector2(10, -4), 0, new Vector2(1f));
            script.AddKey(1700, new Vector2(-10, 7), 0, new Vector2(1f));

            script.AddKey(1800, new Vector2(0, 0), 0, new Vector2(1f));
            didgeryReadyScript = new MotionScriptPlayer(script);

            // HORROR CAM HORROR CAM
            script = new MotionScript();
            script.AddKey(0, Vector2.Zero, 0f, new Vector2(1.05f));       // zoom inwards
            script.AddKey(150, Vector2.Zero, 0f, new Vector2(0.998f));    // little bounce back
            script.AddKey(500, Vector2.Zero, 0f, new Vector2(1f));        // be still once more
            horrorScript = new MotionScriptPlayer(script);

            random = new Random();
            jitterTimer = new Timer(16, () =>   // 16 ms (1 frame on 60fps) jitter with input motion script
            {
                // Each axis gets a size in [0, JitterIntensity) and a sign from a coin flip, so
                // offsets stay within plus or minus JitterIntensity. For example, intensity 4,
                // NextDouble 0.5 and a flip of 1 give -2.
                float xJitter = (float)random.NextDouble() * JitterIntensity;
                float yJitter = (float)random.NextDouble() * JitterIntensity;

                int whichWayX = random.Next(2);
                if (whichWayX == 1) xJitter = -xJitter;

                int whichWayY = random.Next(2);
                if (whichWayY == 1) yJitter = -yJitter;

                // Pan is replaced rather than added to, so each tick's offset is independent of
                // the previous one and does not accumulate.
                Camera.Pan = new Vector2(xJitter, yJitter);
            });
            // The timer is taken out of the world right after creation, so it cannot tick until
            // JitterCamera adds it back.
            jitterTimer.RemoveFromWorld();
        }

        public static void PlayRowColScript()
        {
            // Reset before Play so that a script already played, or still mid-play, starts again
            // from its first key.
            rowColScript.Reset();
            rowColScript.Play();

            Camera.ScriptPlayer = rowColScript;
        }

        public static void PlayLv1Script()
        {
            lv1Script.Reset();
            lv1Script.Play();

            Camera.ScriptPlayer = lv1Script;
        }

        public static void PlayLv2Script()
        {
            lv2Script.Reset();
            lv2Script.Play();

            Camera.ScriptPlayer = lv2Script;
        }

        public static void PlayLv3Script()
        {
            lv3Script.Reset();
            lv3Script.Play();

            Camera.ScriptPlayer = lv3Script;
        }

        public static void PlayHarmonyLostScript()
        {
            // Unlike the other Play methods, this one does nothing while the earthquake is already
            // the camera's script, so repeated calls do not restart it. Camera.ScriptPlayer is
            // dereferenced here, so some script must already be set.
            if (Camera.ScriptPlayer.ObjectID != harmonyLostScript.ObjectID)
            {
                harmonyLostScript.Reset();
                harmonyLostScript.Play();

                Camera.ScriptPlayer = harmonyLostScript;
            }
        }

        public static void PlayDidgeryReadyScript()
        {
            didgeryReadyScript.Reset();
            didgeryReadyScript.Play();

            Camera.ScriptPlayer = didgeryReadyScript;
        }

        public static void PlayHorrorScript()
        {
            horrorScript.Reset();
            horrorScript.Play();

            Camera.ScriptPlayer = horrorScript;
        }

        /// <summary>
        /// Jitter, JITTER, JITTER! jitter one, JITTEAAGGHHHHHH!
        /// 
        /// Jitters the camera until StopJitter is called
        /// </summary>
        public static void JitterCamera()
        {
            // The timer is reset and resumed before it rejoins the world, so it begins a fresh
            // interval.
            jitterTimer.Reset();
            jitterTimer.Resume();
            jitterTimer.AddToWorld();
        }

        public static void StopJitter()
        {
            // Reset, pause and removal together leave the timer ready for the next JitterCamera
            // call.
            jitterTimer.Reset();
            jitterTimer.Pause();
            jitterTimer.RemoveFromWorld();
        }
    }
}
