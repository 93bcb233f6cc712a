/*
 * Tests the story parchments. DealParchment rigs level 1's deck so a parchment card is dealt
 * beside a snake of six spades, and UnlockAndChain chains those spades, waits for the parchment to
 * turn readable and then chains it. Progress names the save file holding the highest unlocked
 * chapter index; tests seed it with Save and check it with Saved. Reader is StoryLineManager's
 * static viewer that shows a chapter.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CardGame;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using PixelBurst_Core;
using Xunit;
using static GameHarness;
using S = CardGame.Card.CardSuite;

public class StoryTests
{
    const string Progress = "UnlockableStoryDta.txt";

    static InstructionViewer Reader { get { return (InstructionViewer)Driver.Field(typeof(StoryLineManager), "parchment"); } }

    // Plays level 1 (tutorial done) with the deck ordered so that spades K..8 lie in a snake from the top left,
    // ending at (0,1), and the deck's parchment card is dealt under it at (0,2).
    static ParchmentCard DealParchment(Driver d)
    {
        d.StartToMainMenu();
        // Marks the tutorial done, so Play Game goes straight to the quote, which A skips.
        PlayStatus.WritePlayStatusAsTrue();
        d.Select();
        d.Tick(30);
        d.Press(Buttons.A);
        var gs = d.Service<GameScreen>();
        d.TickUntil(() => gs.GetLevel == 1);
        var list = (List<Card>)Driver.Field(gs.GetDeck, "deck");
        // The parchment card is held apart from the deck list, which lets the test place it at a
        // chosen position.
        Assert.DoesNotContain(list, c => c is ParchmentCard);
        var parchment = (ParchmentCard)Driver.Field(gs.GetDeck, "parchmentCard");
        // Reset makes the parchment unreadable again, which the first test checks before unlocking
        // it.
        parchment.Reset();
        var deal = new Card[20];
        int[] slots = { 15, 16, 17, 12, 11, 10 };
        // Deal indices 15, 16, 17, 12, 11 and 10 receive spades of face value 12 down to 7, and
        // index 5 receives the parchment.
        for (int i = 0; i < 6; i++) deal[slots[i]] = list.Single(c => c.Suite == S.Spade && c.FaceValue == 12 - i);
        deal[5] = parchment;
        foreach (var c in deal) list.Remove(c);
        // Every other index takes a card from the end of the remaining list.
        for (int k = 0; k < 20; k++) if (deal[k] == null) { deal[k] = list.Last(); list.RemoveAt(list.Count - 1); }
        // Appended in reverse, so deal[0] ends up last in the list and deal[19] is the first of
        // the twenty added.
        for (int k = 19; k >= 0; k--) list.Add(deal[k]);
        d.TickUntil(() => gs.GetCursor.Visible && !gs.GetGameBoard.IsBoardBeingFilled());
        // When no chapter is unlocked yet, the parchment's help viewer opens first and is closed
        // with Back once it takes input.
        if (StoryLineManager.GetMaxUnlockedScreen == -1)
        {
            var help = (InstructionViewer)Driver.Field(typeof(ParchmentCard), "instructions");
            d.TickUntil(() => help.IsInputEnabled);
            d.Press(Buttons.Back);
        }
        d.TickUntil(() => gs.GetGameState == GameScreen.GameState.Playing);
        d.Tick(60);
        return parchment;
    }

    // Chains the six spades, bursts (the last one's blast reaches the parchment), then chains the parchment.
    static void UnlockAndChain(Driver d, ParchmentCard parchment)
    {
        // A starts a chain, and each move followed by A adds a card; Right, Right, Down, Left,
        // Left gives six spades and ends just above the parchment.
        d.Press(Buttons.A);
        foreach (var m in new[] { Buttons.DPadRight, Buttons.DPadRight, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadLeft })
        {
            d.Press(m);
            d.Press(Buttons.A);
        }
        d.Press(Buttons.A);
        d.Press(Buttons.A);
        // The burst has done its work once the parchment is readable; 300 frames later, Down and A
        // chain the parchment.
        d.TickUntil(() => !parchment.IsUnreadable);
        d.Tick(300);
        d.Press(Buttons.DPadDown);
        d.Press(Buttons.A);
    }

    [Fact]
    public void ABlastUnlocksTheParchmentAndChainingItShowsAndSavesTheNextChapter()
    {
        string dir = GameHarness.NewStorage();
        GameHarness.Run(d =>
        {
            var parchment = DealParchment(d);
            var gs = d.Service<GameScreen>();
            Assert.True(parchment.IsUnreadable);
            // While the parchment is unreadable it cannot start a chain, so A on it leaves the
            // chain empty; Up, Up then returns the cursor to the start.
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.A);
            Assert.Equal(0, gs.GetChainManager.GetChainLength);
            d.Press(Buttons.DPadUp);
            d.Press(Buttons.DPadUp);

            float harmony = gs.GetElementManager.Harmony;
            UnlockAndChain(d, parchment);
            // Chaining the parchment adds more than 1000 harmony, pauses play and shows chapter 0,
            // titled Parchment 1.
            Assert.True(gs.GetElementManager.Harmony - harmony > 1000);
            Assert.Equal(GameScreen.GameState.Paused, gs.GetGameState);
            Assert.Equal(0, StoryLineManager.GetMaxUnlockedScreen);
            Assert.True(Reader.IsInWorld);
            Assert.Equal("Parchment 1", Reader.Chapter.Title);

            d.TickUntil(() => Reader.IsInputEnabled);
            d.Press(Buttons.Back);
            d.TickUntil(() => gs.GetGameState == GameScreen.GameState.Playing);
            d.TickUntil(() => !Reader.IsInWorld);
        }, dir);
        // The unlock is saved as index 0, and the next start loads that index.
        Assert.Equal("0", Saved(dir, Progress));
        GameHarness.Run(d =>
        {
            d.StartToMainMenu();
            Assert.Equal(0, StoryLineManager.GetMaxUnlockedScreen);
        }, dir);
    }

    [Fact]
    public void InTheTrialTheSixthChapterAsksToBuyYesBuysNothingAndNopeResumesPlay()
    {
        // With progress 4 the next chapter is the sixth, which the trial holds back behind a buy
        // prompt.
        string dir = Save(NewStorage(), Progress, "4");
        GameHarness.Run(d =>
        {
            UnlockAndChain(d, DealParchment(d));
            var gs = d.Service<GameScreen>();
            var prompt = (BookPurchaseScreen)Driver.Field(typeof(StoryLineManager), "bookPurchaseScreen");
            Assert.True(prompt.IsInWorld);
            Assert.False(Reader.IsInWorld);
            Assert.Equal(GameScreen.GameState.Paused, gs.GetGameState);

            d.TickUntil(() => (bool)Driver.Field(prompt, "isMenuEnabled"));
            // Yes in the simulated trial buys nothing: the game stays in the trial, the prompt
            // stays up and progress stays at 4.
            d.Press(Buttons.A);
            d.Tick(60);
            Assert.True(Guide.IsTrialMode);
            Assert.True(prompt.IsInWorld && prompt.Visible);
            Assert.Equal(4, StoryLineManager.GetMaxUnlockedScreen);

            // Down and A pick Nope, which resumes play and removes the prompt without saving any
            // further progress.
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.A);
            d.TickUntil(() => gs.GetGameState == GameScreen.GameState.Playing);
            d.TickUntil(() => !prompt.IsInWorld);
            Assert.Equal(4, StoryLineManager.GetMaxUnlockedScreen);
        }, dir);
        Assert.Equal("4", Saved(dir, Progress));
    }

    [Fact]
    public void APurchaseWhileTheBuyPromptIsOpenShowsTheSixthChapter()
    {
        string dir = Save(NewStorage(), Progress, "4");
        GameHarness.Run(d =>
        {
            UnlockAndChain(d, DealParchment(d));
            var prompt = (BookPurchaseScreen)Driver.Field(typeof(StoryLineManager), "bookPurchaseScreen");
            d.Tick(30);
            // Leaving the trial while the prompt is open shows chapter 6, unlocks every chapter
            // and saves index 5.
            Guide.SimulateTrialMode = false;
            d.TickUntil(() => Reader.IsInWorld);
            Assert.Equal("Parchment 6", Reader.Chapter.Title);
            Assert.True(StoryLineManager.IsAllParchmentsUnlocked());
            d.TickUntil(() => !prompt.IsInWorld);
        }, dir);
        Assert.Equal("5", Saved(dir, Progress));
    }

    [Fact]
    public void AnUnreadableProgressSaveLoadsAsNoChapterUnlocked()
    {
        // Saved text that does not read as a number loads as -1, meaning no chapter is unlocked.
        GameHarness.Run(d =>
        {
            d.StartToMainMenu();
            Assert.Equal(-1, StoryLineManager.GetMaxUnlockedScreen);
        }, Save(NewStorage(), Progress, "chapter two"));
    }

    [Fact]
    public void TheBookShelfOpensOnlyTheSavedUnlockedChaptersAndBackReturnsToOptions()
    {
        GameHarness.Run(d =>
        {
            d.StartToMainMenu();
            d.Choose<OptionsButton>();
            d.TickUntil(() => d.CurrentMenu is OptionsScreen);
            d.Choose<ReadStoriesButton>();
            d.TickUntil(() => d.CurrentMenu is BookShelf);
            var shelf = d.CurrentMenu;
            d.Tick(60);

            // With progress 1, the shelf's second book opens Parchment 2, and Back unpauses the
            // shelf.
            d.Press(Buttons.DPadRight);
            Assert.Equal(1, Driver.Field(shelf, "activeReader"));
            d.Press(Buttons.A);
            Assert.True(Reader.IsInWorld);
            Assert.Equal("Parchment 2", Reader.Chapter.Title);
            d.TickUntil(() => Reader.IsInputEnabled);
            d.Press(Buttons.Back);
            d.TickUntil(() => !(bool)Driver.Field(shelf, "isPaused"));
            Assert.IsType<BookShelf>(d.CurrentMenu);

            // Pushing the left stick right for one frame and then releasing it moves to the third
            // book, which is still locked, so A on it opens no reader.
            GamePad.SetState(PlayerIndex.One, new GamePadState(new Vector2(1, 0), Vector2.Zero, 0, 0));
            d.Tick();
            d.Press(new Buttons[0]);
            Assert.Equal(2, Driver.Field(shelf, "activeReader"));
            d.TickUntil(() => !Reader.IsInWorld);
            d.Press(Buttons.A);
            d.Tick(30);
            Assert.False(Reader.IsInWorld);

            // Back on the shelf returns to Options.
            d.Press(Buttons.Back);
            d.TickUntil(() => d.CurrentMenu is OptionsScreen);
        }, Save(NewStorage(), Progress, "1"));
    }
}
