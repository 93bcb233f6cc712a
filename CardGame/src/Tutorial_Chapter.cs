/*
 * Runs one tutorial chapter: an optional header box followed by an ordered list of screens shown
 * one at a time. Show waits a given delay, then shows the header and checks every 16 ms until its
 * effect has finished before showing the current screen. Without a header it shows the screen at
 * once. AdvanceNext steps through the screens and records the result in flags, which GetFlags
 * reads and clears. Hide hides the header and current screen, cancels any pending start, and arms
 * a kill timer. That timer removes the chapter once the current screen is no longer visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using CardGame;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace CardGame
{
    public class Tutorial_Chapter : PBComponent
    {
        public enum AdvanceFlags
        {
            None,
            Advanced,
            Waiting,
            EOC
        }

        static readonly Vector2 HEADER_POS        = new Vector2(0.5f, 0.15f);
        /// <summary>
        /// This static field is set when the class is first used, so the font must be available by
        /// then.
        /// </summary>
        static readonly SpriteFont FONT           = GameFonts.GetFont("LesserConcern_Medium");

        /// <summary>
        /// This holds the result of the last AdvanceNext until GetFlags consumes it.
        /// </summary>
        AdvanceFlags flags;
        SoundManager sound;
        Tut_TextBox2 header;
        List<TutorialScreen> screens;
        Timer killTimer;
        Timer showScreenTimer;
        Timer startChapterTimer;
        /// <summary>
        /// GetActiveScreen, CanAdvance, AdvanceNext, Hide and KillScreen all index the list with
        /// this, so the chapter needs at least one screen before any of them is called.
        /// </summary>
        int currentScreen;
        bool shouldDelayNext;
        float delayTime;

        public TutorialScreen GetActiveScreen
        {
            get { return screens[currentScreen]; }
        }

        public Tutorial_Chapter(string headerText)
            : base()
        {
            sound = SoundManager.GetSoundManager();

            currentScreen = 0;
            screens = new List<TutorialScreen>(5);

            if (headerText != null)
            {
                Point size = MathExtensions.ToPoint(FONT.MeasureString(headerText));
                // The box is the text width plus two widths of 'A'. For example, text 300 wide
                // with an 'A' 20 wide gives 340, while the height is the text height alone.
                size.X += (int)(FONT.MeasureChar('A').X * 2f);

                header = new Tut_TextBox2(HEADER_POS, size, headerText, FONT);
            }
            else
                header = null;

            killTimer = new Timer(1250f, new Timer.Action(KillScreen), -1);
            killTimer.RemoveFromWorld();

            // This is only added when a header exists. Each tick resets it, and once the header
            // effect has finished it shows the current screen and removes itself.
            showScreenTimer = new Timer(16f, delegate
            {
                showScreenTimer.Reset();

                if (header.IsEffectFinished())
                {
                    screens[currentScreen].Show();
                    showScreenTimer.RemoveFromWorld();
                }
            },

            -1);
            showScreenTimer.RemoveFromWorld();

            // Its limit is the delay passed to Show. It shows either the header or the first
            // screen, then resets and removes itself so it fires once per Show.
            startChapterTimer = new Timer(0f, delegate
            {
                if (header != null)
                {
                    header.Show();
                    showScreenTimer.Reset();
                    showScreenTimer.Resume();
                    showScreenTimer.AddToLevel();
                }
                else
                {
                    screens[currentScreen].Show();
                }

                startChapterTimer.Reset();
                startChapterTimer.RemoveFromWorld();
            }, 1);
            startChapterTimer.RemoveFromWorld();
        }

        public static Tutorial_Chapter ConvertIntoChapter(IntermediateStructs.Struct_Intermediate_Tutorial_Chapter intermediateChapter, int order)
        {
            // Create the header
            string headerText = intermediateChapter.Header;
            // The literal text "null" in the data means the chapter has no header.
            if (headerText == "null")
                headerText = null;

            // Screens get consecutive draw and update orders starting at order. For example, order
            // 100 with three screens gives 100, 101 and 102.
            int order_differential = 0;

            Tutorial_Chapter chapter = new Tutorial_Chapter(headerText);

            TutorialScreen screen;
            foreach(var intermediateScreen in intermediateChapter.Screens)
            {
                screen = TutorialScreen.ConvertIntoScreen(intermediateScreen);
                screen.DrawOrder = order + order_differential;
                screen.UpdateOrder = order + order_differential;
                chapter.AddTutScreen(screen);
                order_differential++;
            }

            return chapter;
        }

        /// <summary>
        /// A second call returns None until AdvanceNext runs again.
        /// </summary>
        public AdvanceFlags GetFlags()
        {
            AdvanceFlags retVal = flags;
            flags = AdvanceFlags.None;
            return retVal;
        }

        public bool CanAdvance()
        {
            return screens[currentScreen].CanAdvance();
        }

        public void DelayNext(float time)
        {
            shouldDelayNext = true;
            delayTime = time;
        }

        /// <summary>
        /// On the last screen, the screen is hidden and EOC is set, but currentScreen stays on it,
        /// so later Hide and KillScreen calls still refer to that screen. With three screens,
        /// calling this at index 2 gives EOC. When the screen refuses to advance, only Waiting is
        /// set.
        /// </summary>
        public void AdvanceNext()
        {
            if (CanAdvance())
            {
                screens[currentScreen].Hide();

                //Advance next screen
                if (currentScreen + 1 >= screens.Count)
                {
                    flags = AdvanceFlags.EOC;
                    return;
                }
                currentScreen++;

                flags = AdvanceFlags.Advanced;

                //Show new screen
                screens[currentScreen].Show();
            }
            else
            {
                flags = AdvanceFlags.Waiting;
            }
        }

        public void AddTutScreen(TutorialScreen screen)
        {
            screens.Add(screen);
        }

        public void Show(float delayTime)
        {
            Visible = true;
            Enabled = true;

            AddToWorld();

            // The start timer is Reset after its limit changes, so the countdown begins from the
            // new delay.
            startChapterTimer.TimeLimit = delayTime;
            startChapterTimer.Reset();
            startChapterTimer.Resume();
            startChapterTimer.AddToLevel();
        }

        public void Hide()
        {
            if (header != null)
                header.Hide();

            screens[currentScreen].Hide();

            // A chapter hidden while it is still starting must not show its header or screen later.
            startChapterTimer.RemoveFromWorld();
            showScreenTimer.RemoveFromWorld();

            // The kill timer runs for 1250 ms, and KillScreen then checks whether the screen's own
            // hide has finished.
            killTimer.Reset();
            killTimer.Resume();
            killTimer.AddToLevel();
        }

        void KillScreen()
        {
            // While the current screen is still visible, the chapter stays in the world.
            if (!screens[currentScreen].Visible)
            {
                Visible = false;
                Enabled = false;
                RemoveFromWorld();
            }
        }

        /// <summary>
        /// Only the header is updated and drawn here. The screens are separate components with
        /// their own orders, set in ConvertIntoChapter.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (header != null)
                header.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (header != null)
                header.Draw(gameTime);
        }
    }
}
