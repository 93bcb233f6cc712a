/*
 * Checks the end-of-game high score flow and the HighscoreBoard rules, driving the real game
 * through Driver in a fresh domain per test. ToSaveScreen plays through to the save-highscore
 * screen, and Part and Initials then reach private fields of that screen and of the initials
 * screen by reflection through the GameScreen service. Setting Guide.SimulateTrialMode to false
 * gives the full game's Yes button, and tests that leave it alone see the trial's Purchase button.
 * Assertions placed after Run read Highscores.xml from the storage folder, so they see only what
 * the game wrote to disk.
 */
using System.IO;
using System.Xml.Serialization;
using CardGame;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using PixelBurst_Core;
using Xunit;
using static GameHarness;

public class HighscoreTests
{
    /// <summary>
    /// Deserializes Highscores.xml from the save container as a HighscoreBoard; File.OpenRead
    /// throws if the file was never written, so tests that expect no file use File.Exists instead.
    /// </summary>
    static HighscoreBoard SavedBoard(string dir)
    {
        using (FileStream f = File.OpenRead(Path.Combine(dir, Saves, "Highscores.xml")))
            return (HighscoreBoard)new XmlSerializer(typeof(HighscoreBoard)).Deserialize(f);
    }

    // Plays level 1 with a harmony gain, ends it, starts level 2, lets the game end there and
    // waits until the save-highscore screen takes input. Returns the game's total harmony.
    static float ToSaveScreen(Driver d, float gain = 200)
    {
        GameScreen gs = d.StartLevel();
        // The gain must be positive because IsHighScore rejects a score of 0, and the default 200
        // is the score the saving tests expect on disk.
        gs.GetElementManager.GiveBonus(gain);
        gs.EndLevel();
        object stats = Driver.Field(gs, "statsScreen");
        // The stats screen ignores A until inputEnabled is set, so each press here waits for its
        // screen's flag; the game-over and save screens follow the same wait-then-press pattern.
        d.TickUntil(() => (bool)Driver.Field(stats, "inputEnabled"));
        d.Press(Buttons.A);
        d.TickUntil(() => gs.GetLevel == 2 && gs.GetCursor.Visible);
        gs.EndGame();
        object over = Driver.Field(gs, "gameOverScreen");
        d.TickUntil(() => (bool)Driver.Field(over, "isInputEnabled"));
        d.Press(Buttons.A);
        object save = Driver.Field(gs, "saveHighscoreScreen");
        d.TickUntil(() => (bool)Driver.Field(save, "isMenuEnabled"));
        d.Tick(20);
        return gs.GetTotalHarmony;
    }

    static T Part<T>(Driver d, string name)
    {
        // Applies Driver.Field twice: first to fetch saveHighscoreScreen from the GameScreen
        // service, then to fetch the named field of that screen.
        return (T)Driver.Field(Driver.Field(d.Service<GameScreen>(), "saveHighscoreScreen"), name);
    }

    static InitialScreen Initials(Driver d)
    {
        return (InitialScreen)Driver.Field(d.Service<GameScreen>(), "initialScreen");
    }

    // From the save screen: Yes, then waits until the three slots take input.
    static InitialScreen YesToInitials(Driver d)
    {
        // A activates the selected save-screen button, which in the full game starts on Yes.
        d.Press(Buttons.A);
        InitialScreen initials = Initials(d);
        d.TickUntil(() => (bool)Driver.Field(initials, "IsInputEnabled"));
        return initials;
    }

    static void Hold(Driver d, Buttons button, int frames)
    {
        // Driver.Press holds a button for one frame, while this keeps it down for the given number
        // of frames so the screen's hold-to-repeat can act.
        GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, button));
        d.Tick(frames);
        GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0));
        d.Tick();
    }

    [Fact]
    public void FullGameSaveScreenOffersYesAndForgetItAndYesOpensTheInitials()
    {
        GameHarness.Run(d =>
        {
            Guide.SimulateTrialMode = false;
            ToSaveScreen(d);
            var yes = Part<YesButton>(d, "yesButton");
            var forget = Part<ForgetItButton>(d, "forgetItButton");
            Assert.True(yes.Visible && yes.IsSelected && forget.Visible);
            Assert.False(Part<PurhcaseButton_SaveHS>(d, "purchaseButton").Visible);
            // Down moves the selection to Forget It, and Up brings it back to Yes before the A
            // inside YesToInitials.
            d.Press(Buttons.DPadDown);
            Assert.True(forget.IsSelected && !yes.IsSelected);
            d.Press(Buttons.DPadUp);
            Assert.True(YesToInitials(d).IsInWorld);
        }, PlayedBefore());
    }

    [Fact]
    public void TrialSaveScreenOffersPurchaseAndForgetItAndPurchaseBuysNothing()
    {
        string dir = PlayedBefore();
        GameHarness.Run(d =>
        {
            ToSaveScreen(d);
            var purchase = Part<PurhcaseButton_SaveHS>(d, "purchaseButton");
            Assert.True(purchase.Visible && purchase.IsSelected && Part<ForgetItButton>(d, "forgetItButton").Visible);
            Assert.False(Part<YesButton>(d, "yesButton").Visible);
            // In the simulated trial the purchase does not go through: 120 frames later the same
            // save screen and buttons are up, and no initials screen has opened.
            d.Press(Buttons.A);
            d.Tick(120);
            Assert.True(((PBComponent)Driver.Field(d.Service<GameScreen>(), "saveHighscoreScreen")).IsInWorld);
            Assert.True(purchase.Visible && purchase.IsSelected && Part<ForgetItButton>(d, "forgetItButton").Visible);
            Assert.False(Part<YesButton>(d, "yesButton").Visible);
            Assert.False(Initials(d).IsInWorld);
        }, dir);
        // Checked after Run returns, when the game's domain is gone and only the disk is left.
        Assert.False(File.Exists(Path.Combine(dir, Saves, "Highscores.xml")));
    }

    [Fact]
    public void ForgetItReturnsToTheMainMenuWithoutSaving()
    {
        string dir = PlayedBefore();
        GameHarness.Run(d =>
        {
            Guide.SimulateTrialMode = false;
            ToSaveScreen(d);
            d.Press(Buttons.DPadDown);
            // Down then A activates Forget It, which returns to the main menu with the in-memory
            // board still empty.
            d.Press(Buttons.A);
            d.TickUntil(() => d.CurrentMenu is MainMenuScreen);
            Assert.False(Initials(d).IsInWorld);
            Assert.Empty(d.Service<HighscoreBoard>().highScorePlayers);
        }, dir);
        Assert.False(File.Exists(Path.Combine(dir, Saves, "Highscores.xml")));
    }

    [Fact]
    public void InitialsCycleWithUpAndDownAndRepeatWhenHeld()
    {
        GameHarness.Run(d =>
        {
            Guide.SimulateTrialMode = false;
            ToSaveScreen(d);
            InitialScreen initials = YesToInitials(d);
            // Trace of the first slot: Up from blank stays blank, then Down, Down and a thumbstick
            // Down step to A, B and C, and Up steps back to B, so the thumbstick counts like the
            // pad.
            d.Press(Buttons.DPadUp);
            Assert.Equal("___", initials.GetInitials());
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.LeftThumbstickDown);
            d.Press(Buttons.DPadUp);
            Assert.Equal("B__", initials.GetInitials());
            // A 14-frame hold gives a single step from B to C with no repeat yet. A 60-frame hold
            // then repeats nine steps, C to L. A 300-frame hold is far more than the 14 steps from
            // L, and the slot is expected to read Z.
            Hold(d, Buttons.DPadDown, 14);
            Assert.Equal("C__", initials.GetInitials());
            Hold(d, Buttons.DPadDown, 60);
            Assert.Equal("L__", initials.GetInitials());
            Hold(d, Buttons.DPadDown, 300);
            Assert.Equal("Z__", initials.GetInitials());
        }, PlayedBefore());
    }

    [Fact]
    public void AMovesRightAndConfirmsOnTheLastSlotThenTheBoardShowsAndBGoesToOptions()
    {
        string dir = PlayedBefore();
        GameHarness.Run(d =>
        {
            Guide.SimulateTrialMode = false;
            float score = ToSaveScreen(d);
            InitialScreen initials = YesToInitials(d);
            // Down sets the first slot to A and A moves on, then two Downs set B and A moves to
            // the third slot, giving AB_ with nothing saved yet.
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.A);
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.A);
            Assert.Equal("AB_", initials.GetInitials());
            Assert.Empty(d.Service<HighscoreBoard>().highScorePlayers);
            // A on the last slot confirms: one entry named AB_ with the total harmony from
            // ToSaveScreen is added, and then the highscore screen opens.
            d.Press(Buttons.A);
            HighscorePlayer saved = Assert.Single(d.Service<HighscoreBoard>().highScorePlayers);
            Assert.Equal("AB_", saved.name);
            Assert.Equal(score, saved.score);
            d.TickUntil(() => d.CurrentMenu is HighscoreScreen);
            d.Tick(60);
            Assert.True(((HighscoreScreen)d.CurrentMenu).Visible);
            d.Press(Buttons.B);
            d.TickUntil(() => d.CurrentMenu is OptionsScreen);
        }, dir);
        HighscorePlayer entry = Assert.Single(SavedBoard(dir).highScorePlayers);
        Assert.Equal("AB_", entry.name);
        // With precision 0 both values are rounded to whole numbers before comparing, so a float
        // harmony of 200 passes.
        Assert.Equal(200, entry.score, 0);
    }

    [Fact]
    public void StartConfirmsTheInitialsAtOnceWithNoCheck()
    {
        string dir = PlayedBefore();
        GameHarness.Run(d =>
        {
            Guide.SimulateTrialMode = false;
            ToSaveScreen(d);
            YesToInitials(d);
            // Start skips the remaining slots, so the untouched blanks are saved as the name.
            d.Press(Buttons.Start);
            d.TickUntil(() => d.CurrentMenu is HighscoreScreen);
        }, dir);
        HighscorePlayer entry = Assert.Single(SavedBoard(dir).highScorePlayers);
        Assert.Equal("___", entry.name);
        Assert.Equal(200, entry.score, 0);
    }

    [Fact]
    public void TheSavedBoardIsLoadedAndShownAtTheNextStart()
    {
        string dir = PlayedBefore();
        GameHarness.Run(d =>
        {
            d.StartToMainMenu();
            HighscoreBoard board = d.Service<HighscoreBoard>();
            board.AddHighScore(new HighscorePlayer { name = "LOW", score = 50 });
            board.AddHighScore(new HighscorePlayer { name = "TOP", score = 900 });
            board.SaveHighscores();
        }, dir);
        GameHarness.Run(d =>
        {
            Guide.SimulateTrialMode = false;
            d.StartToMainMenu();
            HighscoreBoard board = d.Service<HighscoreBoard>();
            // The loaded entries come back ordered by score, highest first, although they were
            // added lowest first.
            Assert.Equal(new[] { "TOP", "LOW" }, board.highScorePlayers.ConvertAll(p => p.name).ToArray());
            d.Choose<OptionsButton>();
            d.TickUntil(() => d.CurrentMenu is OptionsScreen);
            d.Choose<ViewHighscoresButton>();
            d.TickUntil(() => d.CurrentMenu is HighscoreScreen);
            d.Tick(120);
            var rows = (HighscorePlayerSprite[])Driver.Field(d.CurrentMenu, "highscores");
            Assert.Equal("TOP with a harmony of 900", ((Text)Driver.Field(rows[0], "initialText")).TextString);
            Assert.Equal("LOW with a harmony of 50", ((Text)Driver.Field(rows[1], "initialText")).TextString);
        }, dir);
    }

    [Fact]
    public void IsHighScoreNeedsAPositiveScoreAndRoomOrNotBelowTheLowest()
    {
        var board = new HighscoreBoard();
        Assert.False(board.IsHighScore(new HighscorePlayer { score = 0 }));
        Assert.True(board.IsHighScore(new HighscorePlayer { score = 1 }));
        // Fills the board to ten entries scoring 1000 down to 100 (1100 - i*100 for i = 1..10).
        for (int i = 1; i <= 10; i++) board.highScorePlayers.Add(new HighscorePlayer { score = 1100 - i * 100 });
        // On a full board a score must not be below the lowest: 100 ties it and passes, and 99
        // fails.
        Assert.True(board.IsHighScore(new HighscorePlayer { score = 100 }));
        Assert.False(board.IsHighScore(new HighscorePlayer { score = 99 }));
        // Removing the 100 leaves nine entries, so there is room and 99 qualifies again.
        board.highScorePlayers.RemoveAt(9);
        Assert.True(board.IsHighScore(new HighscorePlayer { score = 99 }));
    }

    [Fact]
    public void AddHighScoreSortsAndKeepsTheTopTen()
    {
        var board = new HighscoreBoard();
        // Eleven adds score 10 to 110, and only ten are kept: P11 (110) is first and P2 (20) is
        // last, so P1 is dropped.
        for (int i = 1; i <= 11; i++) board.AddHighScore(new HighscorePlayer { name = "P" + i, score = i * 10 });
        Assert.Equal(10, board.highScorePlayers.Count);
        Assert.Equal("P11", board.highScorePlayers[0].name);
        Assert.Equal("P2", board.highScorePlayers[9].name);
        // On a full board, a score of 5 below the lowest is not added.
        board.AddHighScore(new HighscorePlayer { name = "NO", score = 5 });
        Assert.DoesNotContain(board.highScorePlayers, p => p.name == "NO");
    }
}
