/*
 * Shows story parchments that unlock one at a time and saves how far the player has unlocked. The
 * static constructor loads every parchment from content and gives each one its own chapter,
 * holding a single text page, in one shared InstructionViewer. UnlockNext advances the saved index
 * and opens the new parchment through ReadParchment. Closing the viewer calls HideMethod, which
 * starts a polling timer that raises HideEvent once the blur overlay has left the world. In trial
 * mode, unlocking stops after a fixed count and a purchase screen is shown instead.
 */
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    internal class StoryLineManager
    {
        public static Action HideEvent { get; set; }
        private static readonly int MAX_TRIAL_UNLOCK = 4;

        private const string FILE_PATH = "UnlockableStoryDta.txt";

        private static SpriteFont font;
        private static InstructionViewer parchment;
        private static string[] chapterIndex;
        private static StoryLineText[] texts;
        private static StoryLineText activeText;
        private static IntermediateStructs.Struct_Intermediate_Story_Line_Parchment[] txts;
        /// <summary>
        /// Index of the highest unlocked parchment; -1 means none is unlocked, and every index up
        /// to this one may be read.
        /// </summary>
        private static int currentUnlockedScreen;
        private static InputManager input;
        private static DesatDarkenAndBlur desatBlur;
        private static Timer queryHideEventTimer;
        private static BookPurchaseScreen bookPurchaseScreen;

        public static int ParchmentCount
        {
            get { return chapterIndex.Length; }
        }
        public static IntermediateStructs.Struct_Intermediate_Story_Line_Parchment[] GetIntermediateDta
        {
            get
            {
                return txts;
            }
        }

        public static int GetMaxUnlockedScreen
        {
            get
            {
                return currentUnlockedScreen;
            }
        }
        public static bool HasEncounteredUnlockedCard
        {
            get;
            set;
        }

        static StoryLineManager()
        {
            input = InputManager.GetInputManager();
            currentUnlockedScreen = -1;
            txts = World.GetWorld
                .Game.Content.Load<IntermediateStructs.Struct_Intermediate_Story_Line_Parchment[]>(
                "StoryLineParchments//StoryParchments");

            chapterIndex = new string[txts.Length];
            texts = new StoryLineText[txts.Length];
            desatBlur = new DesatDarkenAndBlur(155);

            Rectangle textBox = new Rectangle(
                (int)(World.WorldProperties.ScreenCenter.X - 210),
                (int)(World.WorldProperties.ScreenCenter.Y - 250),
                455,
                650);

            parchment = new InstructionViewer();
            font = GameFonts.GetFont("PericlesLight_Regular");

            InstructionsChapter[] chapters = new InstructionsChapter[txts.Length];

            Stopwatch watch = new Stopwatch();
            watch.Start();

            for (int i = 0; i < txts.Length; i++)
            {
                chapterIndex[i] = txts[i].Title;
                chapters[i] = new InstructionsChapter(parchment.TutParchment, txts[i].Title);
                texts[i] = new StoryLineText(textBox, txts[i].Story, font);
                chapters[i].AddPage(texts[i]);
            }

            parchment.SetChapters(chapters);

            watch.Stop();
            Trace.WriteLine("Story's Load Time: " + watch.ElapsedMilliseconds + "ms");

            // Polls until the blur has left the world, then raises HideEvent once, clears it so a
            // later close does not raise it again, and takes itself out of the world.
            queryHideEventTimer = new Timer(100, () =>
            {
                if (desatBlur.IsInWorld)
                {
                    return;
                }

                if (HideEvent != null)
                {
                    HideEvent();
                }

                HideEvent = null;
                queryHideEventTimer.RemoveFromWorld();
            }, -1);

            // Removed from the world right after creation; HideMethod resets, resumes and re-adds
            // it each time a parchment closes.
            queryHideEventTimer.RemoveFromWorld();

            bookPurchaseScreen = new BookPurchaseScreen();
        }

        public StoryLineManager()
        {
        }

        /// <summary>
        /// A missing save makes int.Parse throw ArgumentNullException, and unreadable text makes it
        /// throw FormatException; both cases reset progress to -1.
        /// </summary>
        public static void LoadManagerFromDisk()
        {
            string str = StorageManager.LoadFile(null,
                "Didgery_TheAncientTableOfSaves",
                FILE_PATH);

            try
            {
                currentUnlockedScreen = int.Parse(str);
            }
            catch (ArgumentNullException)
            {
                currentUnlockedScreen = -1;
            }
            catch (FormatException)
            {
                currentUnlockedScreen = -1;
            }
        }
        public static void WriteManagerToDisk()
        {
            StorageManager.SaveFile(null,
                currentUnlockedScreen.ToString(),
                "Didgery_TheAncientTableOfSaves",
                FILE_PATH);
        }
        /// <summary>
        /// True once the unlocked index reaches the last chapter.
        /// </summary>
        public static bool IsAllParchmentsUnlocked()
        {
            return currentUnlockedScreen == chapterIndex.Length - 1;
        }
        public static void ReadParchment(int parchmentIndex)
        {
            // Parchments above the unlocked index cannot be opened.
            if (parchmentIndex > currentUnlockedScreen)
            {
                return;
            }

            parchment.UpdateOrder = 25000;
            parchment.DrawOrder = 25000;
            parchment.Show(HideMethod);
            parchment.UnlockChapter();
            parchment.CtrlDrawStatus = InstructionViewer.ControlDrawStatus.DrawBack;
            parchment.SkipToChapter(chapterIndex[parchmentIndex]);
            parchment.LockToChapter(chapterIndex[parchmentIndex]);
            parchment.AddToWorld();
            desatBlur.Show();
            activeText = texts[parchmentIndex];

            // The text page is shown by a delayed timer after the viewer and the blur appear.
            new Timer(1750, () =>
            {
                activeText.Show();
            }, 1);
        }

        private static void HideMethod()
        {
            queryHideEventTimer.Reset();
            queryHideEventTimer.Resume();
            queryHideEventTimer.AddToLevel(0, 0);

            if (activeText != null)
            {
                activeText.Hide();
            }

            desatBlur.Hide();
        }
        public static void UnlockNext()
        {
            // In trial mode the cap applies once the index reaches MAX_TRIAL_UNLOCK: with
            // parchments 0 to 4 unlocked, the next call shows the purchase screen and unlocks
            // nothing.
            if (TrialManager.IsTrialMode())
            {
                if (currentUnlockedScreen >= MAX_TRIAL_UNLOCK)
                {
                    bookPurchaseScreen.Show(HideMethod);
                    return;
                }
            }
            if (IsAllParchmentsUnlocked())
            {
                return;
            }

            // Progress is written to disk right after the new parchment opens, so each unlock is
            // saved at once.
            currentUnlockedScreen++;
            ReadParchment(currentUnlockedScreen);
            WriteManagerToDisk();
        }
    }
}
