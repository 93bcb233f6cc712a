/*
 * Tests the first-play tutorial and the How to Play screens by driving the game frame by frame
 * through a Driver. ToTutorial and Load bring a seeded game into the tutorial. Screen waits until
 * the active tutorial screen has settled and names its first component, and Act does what that
 * screen asks until it changes. RunTo repeats Screen and Act until a named screen comes up. Tests
 * that check saved play status give GameHarness a fresh storage directory, read it back with Saved
 * after the run, and can reuse it in a second run to see the next start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using CardGame;
using CardGame.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static GameHarness;

public class TutorialTests
{
    // From the game's start to Play Game, with the deck's shuffle seeded; returns once the tutorial's loading thread has started.
    static TutorialManager2 ToTutorial(Driver d)
    {
        d.StartToMainMenu();
        GameScreen gs = d.Service<GameScreen>();
        // Replacing the deck's random source with a fixed seed of 3 before Select keeps the deals
        // repeatable, so the marked cards and the chains found by Chain fall in the same places on
        // every run.
        typeof(Deck).GetField("random", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(gs.GetDeck, new Random(3));
        d.Select();
        TutorialManager2 tm = gs.GetTutorialScreen;
        // This only waits for the loading thread to exist; it may still be running when ToTutorial
        // returns, which lets a test look at the loading banner first.
        d.TickUntil(() => Driver.Field(tm, "loadingThread") != null);
        return tm;
    }

    static void Load(Driver d, TutorialManager2 tm)
    {
        ((Thread)Driver.Field(tm, "loadingThread")).Join();
        d.TickUntil(() => tm.GetActiveChapter != null);
    }

    static TutorialManager2 Started(Driver d)
    {
        TutorialManager2 tm = ToTutorial(d);
        Load(d, tm);
        return tm;
    }

    static Tut_Component Comp(TutorialManager2 tm)
    {
        // The first entry in the active screen's component list stands for the whole screen; its
        // type name is what Screen returns and Act switches on.
        return ((List<Tut_Component>)Driver.Field(tm.GetActiveChapter.GetActiveScreen, "components"))[0];
    }

    // Waits, as a reader would, for the active screen to show its whole text and the chapter's earlier screens to leave; names its component.
    static string Screen(Driver d, TutorialManager2 tm)
    {
        d.TickUntil(() =>
        {
            TutorialScreen s = tm.GetActiveChapter.GetActiveScreen;
            // All three conditions must hold: the screen is in the world, its text effect has
            // finished, and every other screen of the chapter has left. Pressing earlier could hit
            // a screen still fading in or out.
            return s.IsInWorld && ((Tut_TextBox2)Driver.Field(s, "textBox")).IsEffectFinished()
                && ((List<TutorialScreen>)Driver.Field(tm.GetActiveChapter, "screens")).All(o => o == s || !o.IsInWorld);
        });
        return Comp(tm).GetType().Name;
    }

    static void Tap(Driver d, Buttons b)
    {
        d.Press(b);
        // The 20 frames after each press give the game time to react before the next input.
        d.Tick(20);
    }

    static void MoveTo(Driver d, Point slot)
    {
        Cursor cursor = d.Service<GameScreen>().GetCursor;
        // Horizontal moves come before vertical ones. For example, from (0,0) to (2,1) the taps
        // are Right, Right, Down. The loop stops after 9 taps, even if the target has not been
        // reached.
        for (int i = 0; cursor.Slot != slot && i < 9; i++)
            Tap(d, cursor.Slot.X < slot.X ? Buttons.DPadRight : cursor.Slot.X > slot.X ? Buttons.DPadLeft : cursor.Slot.Y < slot.Y ? Buttons.DPadDown : Buttons.DPadUp);
    }

    // Chains and bursts two cards the game's rules allow, then lets the board refill.
    static void Chain(Driver d)
    {
        GameScreen gs = d.Service<GameScreen>();
        List<Card> chain = null;
        // Slots are scanned row by row: index i maps to column i % BOARD_COLUMNS and row i /
        // BOARD_COLUMNS, so with 6 columns i = 8 gives (2,1). The scan stops at the first card for
        // which GetPossibleChain reports a chain; that call also extends the list, which is why
        // chain[1] is used below. If no slot has a chain, chain stays null and the move fails.
        for (int i = 0; i < GameBoard.BOARD_ROWS * GameBoard.BOARD_COLUMNS && chain == null; i++)
        {
            Point p = new Point(i % GameBoard.BOARD_COLUMNS, i / GameBoard.BOARD_COLUMNS);
            List<Card> list = new List<Card> { gs.GetGameBoard.GetCard(ref p) };
            if (list[0] != null && gs.GetMoveManager.GetPossibleChain(p, list)) chain = list;
        }
        MoveTo(d, chain[0].OccupiedSlot);
        // A picks the first card and a second A picks the next one. The two further A presses
        // burst the chain, and the 300 frames that follow let the board refill.
        Tap(d, Buttons.A);
        MoveTo(d, chain[1].OccupiedSlot);
        Tap(d, Buttons.A);
        Tap(d, Buttons.A);
        Tap(d, Buttons.A);
        d.Tick(300);
    }

    // Does what the active screen asks (A, five moves, A on the marked card, A twice to burst) until it changes.
    static void Act(Driver d, TutorialManager2 tm, string screen)
    {
        TutorialScreen current = tm.GetActiveChapter.GetActiveScreen;
        if (screen == "MovementComponent")
            for (int k = 0; k < 5; k++) Tap(d, k % 2 == 0 ? Buttons.DPadRight : Buttons.DPadLeft);
        else if (screen.StartsWith("Movement"))
        {
            // The other Movement screens mark a card through their component's cardToSelect field;
            // Movement3Component needs a second A on it.
            MoveTo(d, ((Card)Driver.Field(Comp(tm), "cardToSelect")).OccupiedSlot);
            Tap(d, Buttons.A);
            if (screen == "Movement3Component") Tap(d, Buttons.A);
        }
        else
        {
            // Any other screen only advances once the chapter allows it, so A is held back until
            // CanAdvance is true.
            d.TickUntil(() => tm.GetActiveChapter.CanAdvance());
            d.Press(Buttons.A);
        }
        // The tutorial leaving the world also counts as a change, because the last screen has
        // nothing after it.
        d.TickUntil(() => !tm.IsInWorld || tm.GetActiveChapter.GetActiveScreen != current);
    }

    static void RunTo(Driver d, TutorialManager2 tm, string target)
    {
        // The loop never acts on the target screen itself, so the caller finds it waiting and
        // settled.
        for (string s; (s = Screen(d, tm)) != target; ) Act(d, tm, s);
    }

    static string Page(InstructionViewer v)
    {
        // Gives strings such as "Controls 0": the chapter title followed by the page number.
        return v.Chapter.Title + " " + v.Chapter.CurrentPage;
    }

    static InstructionScreen ToHowToPlay(Driver d)
    {
        d.StartToMainMenu();
        d.Choose<HowToButton>();
        d.TickUntil(() => d.CurrentMenu is MainMenuInstructionsScreen);
        InstructionScreen v = d.Service<InstructionScreen>();
        // Waiting for input to be enabled keeps the first test press from being dropped.
        d.TickUntil(() => v.IsInputEnabled);
        return v;
    }

    [Fact]
    public void FirstPlayLoadsTheTutorialBehindTheBottomRightBannerAndAAdvancesItsScreensAndChapters()
    {
        GameHarness.Run(d =>
        {
            TutorialManager2 tm = ToTutorial(d);
            GameScreen gs = d.Service<GameScreen>();
            // While loading, the banner is visible and the game state already reads Tutorial.
            LoadingScreen banner = (LoadingScreen)Driver.Field(tm, "loadingScreen");
            Assert.True(banner.Visible);
            Assert.Equal("Tutorial", Driver.Field(gs, "gameState").ToString());
            Load(d, tm);
            Assert.False(((System.Collections.IDictionary)Driver.Field(d.Game, "updateMethods")).Contains("Tutorial"));

            Assert.Equal("Elements", Screen(d, tm));
            Assert.True(Comp(tm).Visible);
            // During the tutorial, Start does not bring up the pause screen.
            d.Press(Buttons.Start);
            Assert.False(((PauseScreen)Driver.Field(gs, "pauseScreen")).Visible);
            Act(d, tm, "Elements");
            Assert.Equal("CardsComponent", Screen(d, tm));
            Act(d, tm, "CardsComponent");
            Assert.Equal("Mantle1Component", Screen(d, tm));
            PixelBurst_Core.Sprite mantle = (PixelBurst_Core.Sprite)Driver.Field(Comp(tm), "mantle");
            d.TickUntil(() => mantle.Color.A == 255);
            // The first-play flag stays set while the tutorial is still running.
            Assert.True(PlayStatus.IsFirstTimePlaying);
        });
    }

    [Fact]
    public void PracticeTakesThreeChainsAndStartShowsTheCommandmentsThenTheEndSavesPlayStatus()
    {
        string dir = GameHarness.NewStorage();
        GameHarness.Run(d =>
        {
            TutorialManager2 tm = Started(d);
            RunTo(d, tm, "InstructionsScreenComponent");
            // A does not move past this screen, or past MovementComponent below, until its own
            // task is done.
            d.Press(Buttons.A);
            Assert.Equal("InstructionsScreenComponent", Screen(d, tm));
            RunTo(d, tm, "MovementComponent");
            d.Press(Buttons.A);
            Assert.Equal("MovementComponent", Screen(d, tm));
            RunTo(d, tm, "PracticeComponent");
            // The earlier screens' burst has already counted as one chain by the time practice
            // starts.
            Assert.Equal(1, StatsManager.GetTotalChainsCount);

            Tut_Component practice = Comp(tm);
            InstructionViewer commandments = (InstructionViewer)Driver.Field(practice, "instructionsScreen");
            d.Tick(120);
            // In practice, Start opens the "Commandments" instruction chapter, and Back closes it
            // again.
            d.Press(Buttons.Start);
            Assert.True(commandments.IsInWorld);
            Assert.Equal("Commandments", commandments.Chapter.Title);
            d.TickUntil(() => commandments.IsInputEnabled);
            d.Press(Buttons.Back);
            d.TickUntil(() => !commandments.IsInWorld);

            // Two chains keep the practice screen; the third moves on to PlayDidgeryComponent, and
            // acting on that screen ends the tutorial.
            Chain(d);
            Chain(d);
            Assert.Equal("PracticeComponent", Screen(d, tm));
            Chain(d);
            Assert.Equal("PlayDidgeryComponent", Screen(d, tm));
            Act(d, tm, "PlayDidgeryComponent");
            Assert.False(tm.IsInWorld);
            Assert.False(PlayStatus.IsFirstTimePlaying);
            Assert.Equal("Playing", Driver.Field(d.Service<GameScreen>(), "gameState").ToString());
        }, dir);
        // Finishing the tutorial writes "False" to PlayStatus.txt in the storage directory passed
        // to the run.
        Assert.Equal("False", Saved(dir, "PlayStatus.txt"));
    }

    [Fact]
    public void BackAsksToExitNoResumesYesOpensPauseInstructionsAndTheNextPlaySkipsTheTutorial()
    {
        string dir = GameHarness.NewStorage();
        GameHarness.Run(d =>
        {
            TutorialManager2 tm = Started(d);
            GameScreen gs = d.Service<GameScreen>();
            ExitTutorialScreen exit = (ExitTutorialScreen)Driver.Field(tm, "exitScreen");
            Assert.Equal("Elements", Screen(d, tm));
            d.Press(Buttons.Back);
            Assert.True(exit.IsInWorld);
            d.Tick(30);
            // After the 30 frames, Down then A picks the prompt's second choice, which closes it
            // and leaves the tutorial running.
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.A);
            d.TickUntil(() => !exit.IsInWorld);
            Assert.True(tm.IsInWorld);
            Act(d, tm, "Elements");
            Assert.Equal("CardsComponent", Screen(d, tm));

            d.Press(Buttons.Back);
            d.Tick(30);
            // Without Down, A takes the prompt's first choice. It ends the tutorial and opens the
            // pause screen with its instructions on Controls page 0.
            d.Press(Buttons.A);
            d.TickUntil(() => !tm.IsInWorld);
            PauseScreen pause = (PauseScreen)Driver.Field(gs, "pauseScreen");
            Assert.True(pause.Visible);
            PauseScreenInstructions instructions = (PauseScreenInstructions)Driver.Field(Driver.Field(pause, "instructionsButton"), "pauseScreenInstructions");
            d.TickUntil(() => instructions.Visible);
            Assert.Equal("Controls 0", Page(d.Service<InstructionScreen>()));
            // Closing them fades the pause menu back in, and B resumes play.
            InstructionViewer viewer = (InstructionViewer)Driver.Field(instructions, "instructionsScreen");
            d.TickUntil(() => viewer.IsInputEnabled);
            d.Press(Buttons.Back);
            d.TickUntil(() => !instructions.IsInWorld);
            // The pause menu accepts input again within 120 frames after the instructions leave.
            // The extra 60 frames let it settle before B resumes play.
            d.TickUntil(() => (bool)Driver.Field(pause, "allowMenu"), 120);
            d.Tick(60);
            d.Press(Buttons.B);
            Assert.Equal(GameScreen.GameState.Playing, gs.GetGameState);
        }, dir);
        Assert.Equal("False", Saved(dir, "PlayStatus.txt"));

        // The second run reuses the same directory, so the saved status makes Play skip the
        // tutorial; the loading thread is never created.
        GameHarness.Run(d =>
        {
            d.StartToMainMenu();
            Assert.Contains(((List<MainMenuButton>)Driver.Field(d.CurrentMenu, "buttons")), b => b is HowToButton);
            d.Choose<PlayButton>();
            GameScreen gs = d.Service<GameScreen>();
            d.TickUntil(() => gs.GetCursor.Visible);
            d.Tick(300);
            Assert.False(gs.GetTutorialScreen.IsInWorld);
            Assert.Null(Driver.Field(gs.GetTutorialScreen, "loadingThread"));
            Assert.Equal("Playing", Driver.Field(gs, "gameState").ToString());
        }, dir);
    }

    [Fact]
    public void ExitingAsAChapterStartsLeavesNoTutorialScreenBehind()
    {
        GameHarness.Run(d =>
        {
            TutorialManager2 tm = Started(d);
            Tutorial_Chapter chapter = tm.GetActiveChapter;
            d.Press(Buttons.Back);
            d.Tick(30);
            d.Press(Buttons.A);
            d.TickUntil(() => !tm.IsInWorld);
            // The 300 frames give every screen of the chapter time to leave before the test checks
            // that none is still in the world.
            d.Tick(300);
            Assert.All((List<TutorialScreen>)Driver.Field(chapter, "screens"), s => Assert.False(s.IsInWorld));
            Assert.False(chapter.IsInWorld);
        });
    }

    [Fact]
    public void HowToPlayPagesWithAOrRightAndBOrLeftChangesChapterWithXAndYAndBackReturnsToTheMainMenu()
    {
        string dir = GameHarness.NewStorage();
        // PlayStatus is saved as "False" so the main menu offers How to Play, as the second run of
        // the exit test shows.
        Save(dir, "PlayStatus.txt", "False");
        GameHarness.Run(d =>
        {
            InstructionScreen v = ToHowToPlay(d);
            Assert.Equal("Controls 0", Page(v));
            d.Press(Buttons.A);
            Assert.Equal("Controls 1", Page(v));
            // Right on the last page of a chapter moves to the first page of the next chapter, and
            // Left does the reverse. X and Y jump whole chapters.
            d.Press(Buttons.DPadRight);
            Assert.Equal("SpecialCardsLocked 0", Page(v));
            d.Press(Buttons.B);
            Assert.Equal("Controls 1", Page(v));
            d.Press(Buttons.DPadLeft);
            Assert.Equal("Controls 0", Page(v));
            d.Press(Buttons.X);
            Assert.Equal("SpecialCardsLocked 0", Page(v));
            d.Press(Buttons.Y);
            Assert.Equal("Controls 0", Page(v));
            d.Press(Buttons.Back);
            d.TickUntil(() => d.CurrentMenu is MainMenuScreen);
        }, dir);
    }

    [Fact]
    public void HowToPlayAddsAChapterPerUnlockedCardAndTheParchmentChapterOnceOneWasMet()
    {
        string dir = GameHarness.NewStorage();
        Save(dir, "PlayStatus.txt", "False");
        Save(dir, "UnlockableStoryDta.txt", "0");
        using (FileStream file = File.Create(Path.Combine(dir, Saves, "UnlockedCards.xml")))
            new XmlSerializer(typeof(UnlockedCards)).Serialize(file, new UnlockedCards { IsJesterUnlocked = true, IsBridgeUnlocked = true });
        GameHarness.Run(d =>
        {
            InstructionScreen v = ToHowToPlay(d);
            Assert.Equal(new[] { "Controls", "ForbiddenParchments", "Jester", "Bridge" }, (List<string>)Driver.Field(v, "chapterIndex"));
        }, dir);
    }

    [Fact]
    public void AnEmptyPlayStatusCountsAsAFirstPlay()
    {
        string dir = GameHarness.NewStorage();
        // An empty PlayStatus file leaves the first-play flag set, and the How to Play button is
        // then kept off the main menu.
        Save(dir, "PlayStatus.txt", "");
        GameHarness.Run(d =>
        {
            d.StartToMainMenu();
            Assert.True(PlayStatus.IsFirstTimePlaying);
            Assert.DoesNotContain(((List<MainMenuButton>)Driver.Field(d.CurrentMenu, "buttons")), b => b is HowToButton);
        }, dir);
    }
}
