/*
 * Plays the card game through a GameHarness driver that presses pad buttons and ticks frames, then
 * checks chains, bursts, hints, elements, pausing, game over and card unlocks. Lay and Put set up
 * exact boards and C makes cards that are not placed. Private state is read with Driver.Field and
 * written with Set through reflection. The last tests skip input and ask the move manager directly
 * whether a card may follow a chain. Each test runs inside GameHarness.Run, and StartLevel,
 * StartToMainMenu or Play chooses where play begins.
 */
using System.Collections.Generic;
using System.IO;
using CardGame;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using static Microsoft.Xna.Framework.Input.Buttons;
using PixelBurst_Core;
using Xunit;
using S = CardGame.Card.CardSuite;

public class PlayTests
{
    // Lays the board: with fill, 20 cards with no move (suits alternate in 2x2 blocks, faces differ between
    // neighbours), else an empty board; then the given cards as x, y, card.
    static void Lay(Driver d, GameScreen gs, bool fill, params object[] cards)
    {
        // The cards are taken in groups of three: an int column, an int row, then the Card.
        var board = gs.GetGameBoard;
        if (!fill) board.ClearBoard();
        for (int y = 0; fill && y < GameBoard.BOARD_ROWS; y++)
            for (int x = 0; x < GameBoard.BOARD_COLUMNS; x++)
                Put(gs, x, y, new Card(board, (S)(x % 2 + 2 * (y % 2)), (x + GameBoard.BOARD_COLUMNS * y) % 13));
        for (int i = 0; i < cards.Length; i += 3)
            Put(gs, (int)cards[i], (int)cards[i + 1], (Card)cards[i + 2]);
        // The hand is cleared after the cards are placed, and 30 frames are ticked before the test
        // reads the board or presses anything.
        gs.GetHandManager.ClearHand();
        d.Tick(30);
    }

    static void Put(GameScreen gs, int x, int y, Card card)
    {
        var slot = new Point(x, y);
        // The card already in the slot is read before the new one takes its place. It is recycled
        // only after that, so the slot is never left empty.
        var old = gs.GetGameBoard.GetCard(ref slot);
        card.Show(0);
        card.AddToBoard(gs.GetGameBoard, slot, 0);
        if (old != null) old.Recycle();
    }

    static Card C(GameScreen gs, S suit, int face) { return new Card(gs.GetGameBoard, suit, face); }

    static Card At(GameScreen gs, int x, int y) { var p = new Point(x, y); return gs.GetGameBoard.GetCard(ref p); }

    /// <summary>
    /// This reads the deck object's own list, not a copy, so clearing or counting it acts on the
    /// real deck.
    /// </summary>
    static List<Card> DeckCards(GameScreen gs) { return (List<Card>)Driver.Field(gs.GetDeck, "deck"); }

    static void EmptyDeck(GameScreen gs)
    {
        // Each card is recycled first and the list is cleared after. Clearing first would leave
        // nothing to recycle.
        foreach (var card in DeckCards(gs)) card.Recycle();
        DeckCards(gs).Clear();
    }

    static void Set(object owner, string name, object value)
    {
        // These binding flags find only instance fields declared on the runtime type itself. A
        // private field of a base class would not be found, and GetField would return null.
        owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(owner, value);
    }

    static float Payout(GameScreen gs) { return gs.GetLocalStats.localStats.largestPayout; }

    static string Saves() { return Path.Combine(StorageManager.RootFolder, GameHarness.Saves); }

    static void Go(Driver d, params Buttons[] presses)
    {
        foreach (var b in presses) d.Press(b);
    }

    // Clears a board of two kings, waits out the stats screen and returns the unlock screen once it takes input.
    static UnlockedCardScreen2 ClearToUnlockScreen(Driver d, GameScreen gs)
    {
        // Two kings, H12 and D12, side by side are the whole board. With the deck emptied,
        // bursting them clears the board.
        Lay(d, gs, false, 0, 0, C(gs, S.Heart, 12), 1, 0, C(gs, S.Diamond, 12));
        EmptyDeck(gs);
        // A selects the first king and DPadRight then A adds the second. The third A sets the
        // burst status, and the last A fires it.
        Go(d, A, DPadRight, A, A, A);
        var stats = (StatsScreen)Driver.Field(gs, "statsScreen");
        // The stats screen ignores input until its inputEnabled flag is set. The wait here is
        // capped at 3000 ticks.
        d.TickUntil(() => (bool)Driver.Field(stats, "inputEnabled"), 3000);
        Go(d, A);
        var unlocked = (UnlockedCardScreen2)Driver.Field(gs, "unlockedCardScreen");
        d.TickUntil(() => unlocked.IsInputEnabled);
        return unlocked;
    }

    [Fact]
    public void PlayGameShowsTheQuoteThenDealsLevelOneAndTheCursor()
    {
        GameHarness.Run(d =>
        {
            d.StartToMainMenu();
            // The play status is written before Select, so the quote shows before the level
            // starts.
            PlayStatus.WritePlayStatusAsTrue();
            d.Select();
            var quote = d.Service<QuoteDisplayer>();
            var gs = d.Service<GameScreen>();
            Assert.True(quote.Visible);
            // 60 frames pass before Start, and the test expects Start to dismiss the quote and
            // begin level 1.
            d.Tick(60);
            Go(d, Start);
            Assert.False(quote.Visible);
            Assert.Equal(1, gs.GetLevel);
            Assert.True(((GameLevelText)Driver.Field(gs, "gameLevelText")).Visible);
            // The cursor stays hidden until the deal is done, and WaitForCursor waits for it to
            // appear.
            Assert.False(gs.GetCursor.Visible);
            d.WaitForCursor(gs);
            Assert.False(gs.GetGameBoard.IsAnySlotNull());
            // With every one of the 20 slots dealt, 32 cards remain in the deck, 52 in all.
            Assert.Equal(32, DeckCards(gs).Count);
            Assert.True(gs.GetMoveManager.DoesGameBoardContainPlayableMoves());
            Assert.Equal(new Point(0, 0), gs.GetCursor.Slot);
            // Harmony starts at 1000. The precision argument 0 compares the two values after
            // rounding to whole units.
            Assert.Equal(1000f, gs.GetElementManager.Harmony, 0);
        });
    }

    [Fact]
    public void ChainGrowsByLegalCardsOnlyAndAnIllegalOneShowsHelpUntilAnyButton()
    {
        GameHarness.Run(d =>
        {
            var gs = d.StartLevel();
            // The filled board has no moves of its own, so the only legal chain is the one laid
            // here: H12 at (0,0), D12 at (1,0) and D11 at (2,0).
            Lay(d, gs, true, 0, 0, C(gs, S.Heart, 12), 1, 0, C(gs, S.Diamond, 12), 2, 0, C(gs, S.Diamond, 11));
            var cm = gs.GetChainManager;
            // The left thumbstick moves the cursor just like the D-pad, one slot down.
            Go(d, LeftThumbstickDown);
            Assert.Equal(new Point(0, 1), gs.GetCursor.Slot);
            Go(d, DPadUp, A);
            Assert.Equal(Cursor.CursorState.Selecting, gs.GetCursor.State);
            // D12 follows H12 because it has the same face, and D11 follows D12 because it is
            // lower in the same suit. That gives a chain of 3.
            Go(d, DPadRight, A, DPadRight, A);
            Assert.Equal(3, cm.GetChainLength);
            Assert.Equal(new Point(2, 0), gs.GetCursor.Slot);
            // The first press reaches (3,0). The second would leave the box one slot around the
            // chain's last card at (2,0), so the cursor stays where it is.
            Go(d, DPadRight, DPadRight);
            Assert.Equal(new Point(3, 0), gs.GetCursor.Slot);
            // (3,1) holds a filled card that cannot follow D11, so pressing A there opens the help
            // screen found through a static field of ErrorCardHelp.
            Go(d, DPadDown, A);
            var help = (ErrorCardHelpScreen)Driver.Field(typeof(ErrorCardHelp), "invalideSuiteDisplay");
            Assert.True(help.IsInWorld);
            // The test ticks 10 frames before pressing Y, and the help screen must leave within
            // 150 ticks.
            d.Tick(10);
            Go(d, Y);
            d.TickUntil(() => !help.IsInWorld, 150);
            // Refused: the chain's base stays on (2, 0), so the cursor cannot leave its box.
            Go(d, DPadRight);
            Assert.Equal(new Point(3, 1), gs.GetCursor.Slot);
        });
    }

    [Fact]
    public void XDropsTheLastCardAndBCancelsTheChain()
    {
        GameHarness.Run(d =>
        {
            var gs = d.StartLevel();
            Lay(d, gs, true, 0, 0, C(gs, S.Heart, 12), 1, 0, C(gs, S.Diamond, 12), 2, 0, C(gs, S.Diamond, 11));
            var cm = gs.GetChainManager;
            // The chain reaches 3 cards before X is pressed. X drops D11 and puts the cursor back
            // on D12 at (1,0).
            Go(d, A, DPadRight, A, DPadRight, A, X);
            Assert.Equal(2, cm.GetChainLength);
            Assert.Equal(new Point(1, 0), gs.GetCursor.Slot);
            // B drops the whole chain, not just its last card, and returns the cursor to
            // NonSelecting.
            Go(d, B);
            Assert.Equal(0, cm.GetChainLength);
            Assert.Equal(Cursor.CursorState.NonSelecting, gs.GetCursor.State);
        });
    }

    [Fact]
    public void BurstExplodesTheChainScoresWorthTimesMultiplierChargesElementsAndRefills()
    {
        GameHarness.Run(d =>
        {
            var gs = d.StartLevel();
            // KS 5S 5C 5D along the top row, then 2D 2S 2H AH back along the second (no full row or
            // column, so no blast): 8 cards explode at once.
            var chain = new[] { C(gs, S.Spade, 12), C(gs, S.Spade, 4), C(gs, S.Club, 4), C(gs, S.Diamond, 4),
                C(gs, S.Diamond, 1), C(gs, S.Spade, 1), C(gs, S.Heart, 1), C(gs, S.Heart, 0) };
            Lay(d, gs, true, 0, 0, chain[0], 1, 0, chain[1], 2, 0, chain[2], 3, 0, chain[3],
                3, 1, chain[4], 2, 1, chain[5], 1, 1, chain[6], 0, 1, chain[7]);
            var heart = (Element)Driver.Field(gs.GetElementManager, "heart");
            float charge = heart.Charge, harmony = gs.GetElementManager.Harmony;
            // Eight A presses add the eight cards. The ninth A sets the burst status checked next,
            // and the A after the assert fires it.
            Go(d, A, DPadRight, A, DPadRight, A, DPadRight, A, DPadDown, A, DPadLeft, A, DPadLeft, A, DPadLeft, A, A);
            Assert.Equal(Cursor.CursorStatusState.Burst, gs.GetCursor.GetCursorStatusState);
            Go(d, A);
            // The wait ends once a payout is recorded and the chain has been emptied.
            d.TickUntil(() => Payout(gs) > 0 && gs.GetChainManager.GetChainLength == 0);
            // The chain alone pays 13 x 1 + 5 x 1.25 + 5 x 1.75 + 5 x 2.5 + 2 x 3.5 + 2 x 4.75 + 2 x 6.25 + 1 x 8
            // (the multiplier grows by chain length / 4 per card); the last card's level 4 blast adds the cards around it.
            Assert.True(Payout(gs) > 77.5f);
            Assert.Equal(8, gs.GetLocalStats.localStats.longestChain);
            // Harmony must rise by more than the chain's own worth of 77.5. The heart element must
            // gain charge because the chain holds hearts.
            Assert.True(gs.GetElementManager.Harmony - harmony > 77.5f);
            Assert.True(heart.Charge > charge);
            d.TickUntil(() => !gs.GetGameBoard.IsAnySlotNull());
            d.WaitForCursor(gs);
            // After the refill, none of the eight chain cards may remain on the board.
            foreach (var p in gs.GetGameBoard.GetBoardEnumerator()) Assert.DoesNotContain(At(gs, p.X, p.Y), chain);
            // The refill dealt the 8 chain cards and the 6 others within 2 slots of the last one.
            Assert.Equal(18, DeckCards(gs).Count);
        });
    }

    [Fact]
    public void PausingDuringABlastThenExitingLeavesNoHoldForTheNextGame()
    {
        GameHarness.Run(d =>
        {
            var gs = d.StartLevel();
            // H12..H5 wind from (4,2) to (0,3); the eighth card's level 4 blast takes two rings, 250 ms apart.
            var faces = new[] { 12, 11, 10, 9, 8, 7, 6, 5 };
            // The slots come in pairs, x then y: (4,2), (3,2), (3,1), (2,1), (1,1), (1,2), (0,2),
            // (0,3). Each one is next to the one before it.
            var slots = new[] { 4, 2, 3, 2, 3, 1, 2, 1, 1, 1, 1, 2, 0, 2, 0, 3 };
            var cards = new List<object>();
            for (int i = 0; i < faces.Length; i++) cards.AddRange(new object[] { slots[2 * i], slots[2 * i + 1], C(gs, S.Heart, faces[i]) });
            Lay(d, gs, true, cards.ToArray());
            // From (0,0), four presses right and two down put the cursor on the first card at
            // (4,2).
            Go(d, DPadRight, DPadRight, DPadRight, DPadRight, DPadDown, DPadDown);
            Go(d, A, DPadLeft, A, DPadUp, A, DPadLeft, A, DPadLeft, A, DPadDown, A, DPadLeft, A, DPadDown, A, A, A);
            var em = gs.GetExplosionManager;
            // Start is pressed only once the explosion manager is holding the board, so the pause
            // falls in the middle of the blast.
            d.TickUntil(() => em.IsHoldIssued());
            Go(d, Start);
            Assert.Equal(GameScreen.GameState.Paused, gs.GetGameState);
            d.Tick(60);
            // The third pause item exits, as in
            // PauseExitGoesThroughTheHighscoreCheckToTheMainMenu.
            Go(d, DPadDown, DPadDown, A);
            d.TickUntil(() => d.CurrentMenu is MainMenuScreen);
            // The board drops no card while the explosion manager holds it.
            Assert.False(em.IsHoldIssued());
            // Nor does the board hold back the next game's hints.
            Assert.False(gs.GetGameBoard.IsHoldIssued());
        });
    }

    [Fact]
    public void HintStillFindsAChainAfterASearchOfOverFiveHundredChains()
    {
        GameHarness.Run(d =>
        {
            var gs = d.StartLevel();
            // Twenty fives: any card follows any other, so one start holds far more than 500 chains.
            var cards = new List<object>();
            for (int y = 0; y < GameBoard.BOARD_ROWS; y++)
                for (int x = 0; x < GameBoard.BOARD_COLUMNS; x++) cards.AddRange(new object[] { x, y, C(gs, (S)((x + y) % 4), 4) });
            Lay(d, gs, false, cards.ToArray());
            var help = gs.GetHelpManager;
            // The hint is asked for twice. Each time a card must be shown, and moving the cursor
            // must clear it before the next request.
            for (int i = 0; i < 2; i++)
            {
                Go(d, Y);
                Assert.NotNull(Driver.Field(help, "activeCard"));
                Go(d, DPadRight);
                d.TickUntil(() => Driver.Field(help, "activeCard") == null);
            }
        });
    }

    [Fact]
    public void WarningCloudsFadeOnceNoElementIsInDangerAndABrokenElementRestoresOnFreshChargeOnly()
    {
        GameHarness.Run(d =>
        {
            var gs = d.StartLevel();
            var em = gs.GetElementManager;
            var heart = (Element)Driver.Field(em, "heart");
            var spade = (Element)Driver.Field(em, "spade");
            var warning = Driver.Field(em, "warningScreen");
            // 50 less 80% of 50 leaves 10: both in danger, warning level 2 brings the clouds in.
            heart.ReduceHarmony(0.8f);
            spade.ReduceHarmony(0.8f);
            d.Tick(120);
            Assert.True(((Color)Driver.Field(warning, "cloudColor")).A > 0);
            heart.IncreaseHarmony(50, 1);
            spade.IncreaseHarmony(50, 1);
            // The test allows the fade 1200 frames once both elements are out of danger.
            d.Tick(1200);
            Assert.Equal(0, ((Color)Driver.Field(warning, "cloudColor")).A);

            // Broken with 10 of the 15 it needs, brought back by a guardian wing, then broken again:
            // 5 more does not restore it.
            heart.ReduceHarmony(1f);
            heart.IncreaseHarmony(25, 1);
            // The guardian wing must restore the broken heart here. After the next break,
            // IncreaseHarmony(12.5f, 1) alone leaves it broken.
            heart.ReleaseGuardianWing(SpriteEffects.None);
            Assert.False(heart.IsBroken);
            heart.ReduceHarmony(1f);
            heart.IncreaseHarmony(12.5f, 1);
            Assert.True(heart.IsBroken);
        });
    }

    [Fact]
    public void HintShowsAPlayableCardFiveTimesALevel()
    {
        GameHarness.Run(d =>
        {
            var gs = d.StartLevel();
            // With only the two kings playable, the hint marks D12 at (1,0) while the cursor sits
            // on H12 at (0,0).
            Lay(d, gs, true, 0, 0, C(gs, S.Heart, 12), 1, 0, C(gs, S.Diamond, 12));
            var help = gs.GetHelpManager;
            for (int i = 0; i < 5; i++)
            {
                Go(d, Y);
                Assert.Equal(Card.CardState.Help, At(gs, 1, 0).State);
                // Moving the cursor clears the shown hint, and DPadLeft brings the cursor back to
                // (0,0) for the next request.
                Go(d, DPadRight);
                d.TickUntil(() => Driver.Field(help, "activeCard") == null);
                Go(d, DPadLeft);
            }
            // The five hints of the level are used up, so the sixth Y shows nothing and
            // requestsRemaining reads 0.
            Go(d, Y);
            Assert.Null(Driver.Field(help, "activeCard"));
            Assert.Equal(0, Driver.Field(help, "requestsRemaining"));
        });
    }

    [Fact]
    public void AnUnlockedJesterJoinsTheDeckFollowsAnyCardAndLocksTheChain()
    {
        GameHarness.Run(d =>
        {
            d.StartToMainMenu();
            var gs = d.Service<GameScreen>();
            // UnlockCards is given a harmony of 300 and must report that a card was unlocked. The
            // next game's deal then holds exactly one Jester among the deck and the board.
            Assert.True(UnlockedCardManager.UnlockCards(gs.GetDeck, 300));
            d.Play();
            var dealt = new List<Card>(DeckCards(gs));
            foreach (var p in gs.GetGameBoard.GetBoardEnumerator()) dealt.Add(At(gs, p.X, p.Y));
            Assert.Single(dealt, c => c is JesterCard);
            Lay(d, gs, true, 0, 0, new JesterCard(gs.GetGameBoard), 1, 0, C(gs, S.Diamond, 12));
            // A Jester cannot start a chain, so A on it leaves the chain at 0 cards.
            Go(d, A);
            Assert.Equal(0, gs.GetChainManager.GetChainLength);
            // The chain starts with D12 at (1,0), and the Jester is added after it. After a Jester
            // nothing may follow, so the status reads Locked and the cursor cannot move right.
            Go(d, DPadRight, A, DPadLeft, A);
            Assert.Equal(Cursor.CursorStatusState.Locked, gs.GetCursor.GetCursorStatusState);
            Go(d, DPadRight);
            Assert.Equal(new Point(0, 0), gs.GetCursor.Slot);
            Go(d, A, A);
            d.TickUntil(() => Payout(gs) > 0);
            // The Jester is worth the last face + 1.
            Assert.Equal(13f + 13f * 1.25f, Payout(gs));
        });
    }

    [Fact]
    public void APortalWarpsTheCursorToItsPartnerWhichJoinsTheChain()
    {
        GameHarness.Run(d =>
        {
            var gs = d.StartLevel();
            var b = gs.GetGameBoard;
            Lay(d, gs, true, 0, 0, C(gs, S.Heart, 12), 1, 0, new PortalCard(b), 4, 3, new PortalCard(b), 3, 3, C(gs, S.Club, 12));
            // Adding the first portal adds its partner at (4,3) as well. The cursor jumps there
            // and the chain reaches 3 cards.
            Go(d, A, DPadRight, A);
            Assert.Equal(new Point(4, 3), gs.GetCursor.Slot);
            Assert.Equal(3, gs.GetChainManager.GetChainLength);
            // C12 follows H12 through the pair, since both have face 12. The two A presses after
            // it set the burst status and then fire it.
            Go(d, DPadLeft, A, A, A);
            d.TickUntil(() => Payout(gs) > 0);
            // Portals are worth 0 and leave the multiplier alone: 13 x 1 + 13 x 1.25.
            Assert.Equal(29.25f, Payout(gs));
            // The longest chain counts both portals, so it is 4 though only two cards score.
            Assert.Equal(4, gs.GetLocalStats.localStats.longestChain);
        });
    }

    [Fact]
    public void NoMoreMovesEndsTheLevelWithTheStatsScreenStatsXmlAndTheNextLevel()
    {
        GameHarness.Run(d =>
        {
            var gs = d.StartLevel();
            // Once the kings are burst, S4 and C1 remain. C1 is lower but of another suit, and
            // neither can follow the other, so no move is left.
            Lay(d, gs, false, 0, 0, C(gs, S.Heart, 12), 1, 0, C(gs, S.Diamond, 12), 3, 3, C(gs, S.Spade, 4), 4, 3, C(gs, S.Club, 1));
            EmptyDeck(gs);
            Go(d, A, DPadRight, A, A, A);
            var noMoves = (NoMoreMovesText)Driver.Field(gs, "noMovesText");
            d.TickUntil(() => noMoves.IsInWorld);
            var stats = (StatsScreen)Driver.Field(gs, "statsScreen");
            d.TickUntil(() => (bool)Driver.Field(stats, "inputEnabled"), 3000);
            Assert.Equal(GameScreen.GameState.DisplayingStatsScreen, gs.GetGameState);
            // The two cards left on the board count as orphans.
            Assert.Equal(2, gs.GetLocalStats.OrphanCount);
            Assert.Equal(1, gs.GetLocalStats.localStats.level);
            // One chain of 2 cards: "Total Chains" counts the chains, not the longest.
            Assert.Equal(": 1", ((Text)Driver.Field(Driver.Field(stats, "totalChainsCreatedStat"), "value")).TextString);
            // Stats.xml must not exist yet. It appears only after A is pressed on the stats
            // screen, and the Start press before that leaves the screen up.
            Assert.False(File.Exists(Path.Combine(Saves(), "Stats.xml")));
            Go(d, Start);
            Assert.Equal(GameScreen.GameState.DisplayingStatsScreen, gs.GetGameState);
            Go(d, A);
            Assert.True(File.Exists(Path.Combine(Saves(), "Stats.xml")));
            // Level 2 is dealt in full, and the stats now record level 2.
            d.TickUntil(() => gs.GetLevel == 2);
            d.WaitForCursor(gs);
            Assert.False(gs.GetGameBoard.IsAnySlotNull());
            Assert.Equal(2, gs.GetLocalStats.localStats.level);
        });
    }

    [Fact]
    public void ClearedBoardUnlocksTheJesterWritesUnlockedCardsAndContinueStartsTheNextLevelAndAfterBuyingOneCardAtATime()
    {
        GameHarness.Run(d =>
        {
            var gs = d.StartLevel();
            Lay(d, gs, false, 0, 0, C(gs, S.Heart, 12), 1, 0, C(gs, S.Diamond, 12));
            EmptyDeck(gs);
            Go(d, A, DPadRight, A, A, A);
            var cleared = (BoardClearedText)Driver.Field(gs, "boardClearedText");
            d.TickUntil(() => cleared.IsInWorld);
            var stats = (StatsScreen)Driver.Field(gs, "statsScreen");
            d.TickUntil(() => (bool)Driver.Field(stats, "inputEnabled"), 3000);
            // Clearing the board must lift total harmony above its starting 1000.
            Assert.True(gs.GetTotalHarmony > 1000);
            Go(d, A);
            var unlocked = (UnlockedCardScreen2)Driver.Field(gs, "unlockedCardScreen");
            d.TickUntil(() => unlocked.IsInputEnabled);
            Assert.False(unlocked.IsLocked);
            Assert.True(UnlockedCardManager.IsCardUnlocked(S.Jester));
            // The unlock is written to UnlockedCards.xml in the save folder, which the test checks
            // by looking for the element text.
            Assert.Contains("IsJesterUnlocked>true", File.ReadAllText(Path.Combine(Saves(), "UnlockedCards.xml")));
            // DPadDown then A picks the second unlock-screen item, which must lead on to level 2.
            Go(d, DPadDown, A);
            d.TickUntil(() => gs.GetLevel == 2);
            d.WaitForCursor(gs);

            // Bought away from the unlock screen: the next unlock grants one card, with one Details and Continue.
            Microsoft.Xna.Framework.GamerServices.Guide.SimulateTrialMode = false;
            Set(gs, "totalHarmony", 5000f);
            ClearToUnlockScreen(d, gs);
            Assert.True(UnlockedCardManager.IsCardUnlocked(S.Bridge));
            Assert.False(UnlockedCardManager.IsCardUnlocked(S.Imposter));
            Assert.Equal(2, ((System.Collections.IList)Driver.Field(((Menu)Driver.Field(unlocked, "menu")).MenuList, "rows")).Count);
        });
    }

    [Fact]
    public void InTheTrialALaterCardIsBlockedAndTheScreenAsksToPurchase()
    {
        GameHarness.Run(d =>
        {
            d.StartToMainMenu();
            var gs = d.Service<GameScreen>();
            UnlockedCardManager.UnlockCards(gs.GetDeck, 5000);
            UnlockedCardManager.UnlockCards(gs.GetDeck, 5000);
            // The first two calls succeed. The third fails, and GrabErrors reports
            // GameNotPurchased.
            Assert.False(UnlockedCardManager.UnlockCards(gs.GetDeck, 5000));
            Assert.Equal(UnlockedCardManager.UnlockErrors.GameNotPurchased, UnlockedCardManager.GrabErrors());
            d.Play();
            Set(gs, "totalHarmony", 3000f);
            // With a total harmony of 3000, clearing the board reaches an unlock screen that is
            // locked, and the Imposter stays locked.
            var unlocked = ClearToUnlockScreen(d, gs);
            Assert.True(unlocked.IsLocked);
            Assert.False(UnlockedCardManager.IsCardUnlocked(S.Imposter));
        });
    }

    [Fact]
    public void StartPausesAndBOrResumeResumes()
    {
        GameHarness.Run(d =>
        {
            var gs = d.StartLevel();
            Go(d, Start);
            Assert.Equal(GameScreen.GameState.Paused, gs.GetGameState);
            // 60 frames are ticked after each Start before the next press.
            d.Tick(60);
            Go(d, B);
            Assert.Equal(GameScreen.GameState.Playing, gs.GetGameState);
            d.Tick(60);
            Go(d, Start);
            d.Tick(60);
            // A on the first pause item resumes play, just as B does.
            Go(d, A);
            Assert.Equal(GameScreen.GameState.Playing, gs.GetGameState);
        });
    }

    [Fact]
    public void PauseInstructionsOpensTheInstructions()
    {
        GameHarness.Run(d =>
        {
            var gs = d.StartLevel();
            Go(d, Start);
            d.Tick(60);
            // The second pause item opens the instructions, while the game stays paused.
            Go(d, DPadDown, A);
            var item = Driver.Field(Driver.Field(gs, "pauseScreen"), "instructionsButton");
            var screen = (PauseScreenInstructions)Driver.Field(item, "pauseScreenInstructions");
            Assert.True(screen.Visible);
            Assert.Equal(GameScreen.GameState.Paused, gs.GetGameState);
        });
    }

    [Fact]
    public void PauseExitGoesThroughTheHighscoreCheckToTheMainMenu()
    {
        GameHarness.Run(d =>
        {
            var gs = d.StartLevel();
            Go(d, Start);
            d.Tick(60);
            // The third pause item moves the game to Exiting. Once the main menu shows, the level
            // is reset to 0.
            Go(d, DPadDown, DPadDown, A);
            Assert.Equal(GameScreen.GameState.Exiting, gs.GetGameState);
            d.TickUntil(() => d.CurrentMenu is MainMenuScreen);
            Assert.Equal(0, gs.GetLevel);
        });
    }

    [Fact]
    public void GameOverCountsTheLossAndAWithNoScoreLeadsToTheMainMenu()
    {
        GameHarness.Run(d =>
        {
            var gs = d.StartLevel();
            var king = C(gs, S.Heart, 12);
            while (gs.GetElementManager.Harmony > 0) gs.GetElementManager.SubtractCardValueFromHarmonyChain(king);
            d.Tick(2);
            var over = (GameOverScreen)Driver.Field(gs, "gameOverScreen");
            Assert.Equal(GameScreen.GameState.GameOver, gs.GetGameState);
            Assert.True(over.IsScreenShowing);
            // The loss is counted in StatsManager's static bestStats and written to Stats.xml at
            // the same time.
            Assert.Equal(1, Driver.Field(Driver.Field(typeof(StatsManager), "bestStats"), "gameOverCount"));
            Assert.Contains("<gameOverCount>1</gameOverCount>", File.ReadAllText(Path.Combine(Saves(), "Stats.xml")));
            d.TickUntil(() => (bool)Driver.Field(over, "isInputEnabled"), 1000);
            Go(d, A);
            d.TickUntil(() => d.CurrentMenu is MainMenuScreen, 1000);
            Assert.False(over.IsScreenShowing);
            // The exit cues run to their end and take the screen and its desaturation with them.
            d.TickUntil(() => !((PBComponent)Driver.Field(over, "aButtonClickedEventSchedular")).IsInWorld, 400);
            Assert.False(over.IsInWorld);
            Assert.Equal(1f, d.Service<ColorAdjust>().SaturationIntensity, 3);
        });
    }

    [Fact]
    public void GameOverWithATopTenScoreOpensTheSaveHighscoreScreen()
    {
        GameHarness.Run(d =>
        {
            var gs = d.StartLevel();
            // A total harmony of 500 is enough for the top ten, so pressing A leads to the
            // save-highscore screen and not to the main menu.
            Set(gs, "totalHarmony", 500f);
            var king = C(gs, S.Heart, 12);
            while (gs.GetElementManager.Harmony > 0) gs.GetElementManager.SubtractCardValueFromHarmonyChain(king);
            var over = (GameOverScreen)Driver.Field(gs, "gameOverScreen");
            d.TickUntil(() => (bool)Driver.Field(over, "isInputEnabled"), 1000);
            Go(d, A);
            var save = (SaveHighscoreScreen)Driver.Field(gs, "saveHighscoreScreen");
            d.TickUntil(() => gs.GetGameState == GameScreen.GameState.Exiting, 1000);
            d.TickUntil(() => save.IsInWorld, 100);
            // Still up once the main menu's 1 s delay has passed.
            d.Tick(90);
            Assert.True(save.IsInWorld);
            Assert.False(d.CurrentMenu is MainMenuScreen);
        });
    }

    [Fact]
    public void AHolyExplosionOverAOneCardChainReleasesItsCard()
    {
        GameHarness.Run(d =>
        {
            var gs = d.StartLevel();
            var guardian = new GuardianCard(gs.GetGameBoard);
            // The guardian is laid on the cursor's own slot, so a single A starts a one-card chain
            // with it.
            Lay(d, gs, true, gs.GetCursor.Slot.X, gs.GetCursor.Slot.Y, guardian);
            Go(d, A);
            Assert.Equal(1, gs.GetChainManager.GetChainLength);
            // What the summon's flames release when they meet.
            gs.GetExplosionManager.ReleaseHolyExplosion();
            // The explosion must empty at least one slot and the chain. No slot stays visible, and
            // the guardian's selected motion script is paused.
            d.TickUntil(() => gs.GetGameBoard.IsAnySlotNull());
            Assert.Equal(0, gs.GetChainManager.GetChainLength);
            Assert.Empty((List<Sprite>)Driver.Field(gs.GetGameBoard, "visibleSlots"));
            Assert.True(((MotionScriptPlayer)Driver.Field(guardian, "selectedMotionScript")).IsPaused);
        });
    }

    [Fact]
    public void BurstIsRefusedUnderTwoCardsAndOnABridge()
    {
        GameHarness.Run(d =>
        {
            var gs = d.StartLevel();
            Lay(d, gs, true, 0, 0, C(gs, S.Heart, 12), 1, 0, new BridgeCard(gs.GetGameBoard), 2, 0, C(gs, S.Spade, 12));
            // A second A on a one-card chain does not set the burst status.
            Go(d, A, A);
            Assert.Equal(Cursor.CursorStatusState.None, gs.GetCursor.GetCursorStatusState);
            Go(d, DPadRight, A);
            Assert.Equal(2, gs.GetChainManager.GetChainLength);
            // A chain that ends on the bridge is not allowed to burst either.
            Go(d, A);
            Assert.Equal(Cursor.CursorStatusState.None, gs.GetCursor.GetCursorStatusState);
            // S12 follows H12 across the bridge because both have face 12. With 3 cards and no
            // bridge at the end, A sets Burst.
            Go(d, DPadRight, A, A);
            Assert.Equal(Cursor.CursorStatusState.Burst, gs.GetCursor.GetCursorStatusState);
        });
    }

    // Rule tests: chains laid in a list, each card in its own slot.
    static bool Follows(GameScreen gs, Card next, params Card[] chain)
    {
        // Cards not on the board (X below 0) get their own slots, with the chain along row 3 at x
        // = i and the next card at (4,2). Cards already placed, such as portals, keep their slots.
        for (int i = 0; i < chain.Length; i++)
            if (chain[i].OccupiedSlot.X < 0) chain[i].OccupiedSlot = new Point(i, 3);
        if (next.OccupiedSlot.X < 0) next.OccupiedSlot = new Point(4, 2);
        // IsMovePlayable is given a copy of the chain and the candidate card.
        return gs.GetMoveManager.IsMovePlayable(new List<Card>(chain), next);
    }

    [Fact]
    public void APlainCardFollowsTheSameFaceOrALowerCardOfTheSameSuit()
    {
        GameHarness.Run(d =>
        {
            d.StartToMainMenu();
            var gs = d.Service<GameScreen>();
            var rm = gs.GetMoveManager;
            // A card may follow one of another suit if the face is the same.
            Assert.True(Follows(gs, C(gs, S.Spade, 4), C(gs, S.Heart, 4)));
            Assert.True(Follows(gs, C(gs, S.Heart, 3), C(gs, S.Heart, 8)));
            Assert.False(Follows(gs, C(gs, S.Heart, 8), C(gs, S.Heart, 3)));
            Assert.False(Follows(gs, C(gs, S.Spade, 3), C(gs, S.Heart, 8)));
            // Only the last card matters here, D3, and a higher club cannot follow it.
            Assert.False(Follows(gs, C(gs, S.Club, 8), C(gs, S.Heart, 8), C(gs, S.Spade, 8), C(gs, S.Diamond, 3)));
            Assert.True(rm.CanCardBeFirst(C(gs, S.Club, 0)));
            var chain = new List<Card> { C(gs, S.Heart, 8), C(gs, S.Heart, 3) };
            // Each card is worth its face + 1, so H8 and H3 give 9 and 4.
            Assert.Equal(9 + 4, rm.GetRawChainWorth(chain));
        });
    }

    [Fact]
    public void SpecialCardsFollowTheirOwnRules()
    {
        GameHarness.Run(d =>
        {
            d.StartToMainMenu();
            var gs = d.Service<GameScreen>();
            var rm = gs.GetMoveManager;
            var b = gs.GetGameBoard;
            // Jester: follows anything, nothing follows it, never starts; worth the last face + 1.
            var jester = new JesterCard(b);
            Assert.False(rm.CanCardBeFirst(jester));
            Assert.True(Follows(gs, jester, C(gs, S.Heart, 8)));
            Assert.False(Follows(gs, C(gs, S.Heart, 8), C(gs, S.Heart, 8), new JesterCard(b)));
            // The Jester takes the last face + 1, so after H8 (worth 9) it is worth 9 as well.
            Assert.Equal(9 + 9, rm.GetRawChainWorth(new List<Card> { C(gs, S.Heart, 8), new JesterCard(b) }));
            // Imposter: follows anything; the next card must be at most the last real face.
            Assert.True(Follows(gs, new ImposterCard(b), C(gs, S.Heart, 8)));
            Assert.True(Follows(gs, C(gs, S.Club, 2), C(gs, S.Heart, 8), new ImposterCard(b)));
            Assert.False(Follows(gs, C(gs, S.Club, 9), C(gs, S.Heart, 8), new ImposterCard(b)));
            // Guardian: only starts; any plain card follows it, no special.
            Assert.True(rm.CanCardBeFirst(new GuardianCard(b)));
            Assert.False(Follows(gs, new GuardianCard(b), C(gs, S.Heart, 8)));
            Assert.True(Follows(gs, C(gs, S.Club, 12), new GuardianCard(b)));
            Assert.False(Follows(gs, new JesterCard(b), new GuardianCard(b)));
            // Twin: never after a twin; the card after it follows the card before it; lowers the face by 1.
            Assert.False(rm.CanCardBeFirst(new TwinCard(b)));
            Assert.True(Follows(gs, new TwinCard(b), C(gs, S.Heart, 8)));
            Assert.False(Follows(gs, new TwinCard(b), C(gs, S.Heart, 8), new TwinCard(b)));
            Assert.True(Follows(gs, C(gs, S.Heart, 2), C(gs, S.Heart, 8), new TwinCard(b)));
            // S4 is worth 5 and H8 worth 9. The Twin takes H8's worth less 1, which is 8.
            Assert.Equal(5 + 9 + 8, rm.GetRawChainWorth(new List<Card> { C(gs, S.Spade, 4), C(gs, S.Heart, 8), new TwinCard(b) }));
            // Bridge: no bridge after a bridge; the next card follows the card before it; worth 0;
            // on the board only if another neighbour could follow the card before it.
            Assert.False(rm.CanCardBeFirst(new BridgeCard(b)));
            Assert.False(Follows(gs, new BridgeCard(b), C(gs, S.Heart, 8), new BridgeCard(b)));
            Assert.True(Follows(gs, C(gs, S.Spade, 8), C(gs, S.Heart, 8), new BridgeCard(b)));
            Assert.False(Follows(gs, C(gs, S.Spade, 3), C(gs, S.Heart, 8), new BridgeCard(b)));
            // The bridge adds nothing, so the chain is worth H8's 9 alone.
            Assert.Equal(9, rm.GetRawChainWorth(new List<Card> { C(gs, S.Heart, 8), new BridgeCard(b) }));
            var nine = C(gs, S.Heart, 8);
            var bridge = new BridgeCard(b);
            b.AddCard(nine, new Point(0, 0));
            b.AddCard(bridge, new Point(1, 0));
            b.AddCard(C(gs, S.Spade, 3), new Point(2, 0));
            // The bridge's only other neighbour is S3, which cannot follow H8, so the move is
            // refused. S8 at (2,1) is also next to the bridge and could follow, so the move is
            // then allowed.
            Assert.False(rm.IsMoveAllowed(nine, bridge));
            b.AddCard(C(gs, S.Spade, 8), new Point(2, 1));
            Assert.True(rm.IsMoveAllowed(nine, bridge));
            // A deck to deal, laid out as Lay lays a board with no move: the bridge in it keeps its
            // board slot, but the cards about to be dealt beside it are not on the board.
            var deck = new List<Card>();
            for (int i = 0; i < 20; i++)
                deck.Add(C(gs, (S)(i % 5 % 2 + 2 * ((3 - i / 5) % 2)), (i % 5 + 5 * (3 - i / 5)) % 13));
            Assert.False(rm.DoesDeckContainPlayableMoves(deck));
            // Index 7 stands for slot (2,2), but the bridge put there is still on the board at
            // (1,0).
            deck[7] = bridge;
            Assert.False(rm.DoesDeckContainPlayableMoves(deck));
            // Portal: needs its partner on the board; the card after the pair follows the card before it.
            var p1 = new PortalCard(b);
            p1.AddToBoard(b, new Point(3, 0), 0);
            // A portal whose partner is not yet on the board cannot follow anything.
            Assert.False(Follows(gs, p1, C(gs, S.Heart, 8)));
            var p2 = new PortalCard(b);
            p2.AddToBoard(b, new Point(3, 3), 0);
            // The second portal on the board names the first as its partner.
            Assert.Same(p1, p2.OtherPortal);
            Assert.True(Follows(gs, p1, C(gs, S.Heart, 8)));
            // S8 follows H8 across the portal pair, while S3 cannot.
            Assert.True(Follows(gs, C(gs, S.Spade, 8), C(gs, S.Heart, 8), p1, p2));
            Assert.False(Follows(gs, C(gs, S.Spade, 3), C(gs, S.Heart, 8), p1, p2));
        });
    }
}
