/*
 * Tests the summon that four elements at perfect harmony allow, each run inside GameHarness.Run
 * with a driver that starts a level, presses buttons and advances frames. Fill pushes chosen
 * elements to the top, and IsShown reads the summon preparer's notification as the sign that a
 * summon is ready. The first test follows a summon from the Back press to its end. The second
 * checks what blocks the input, and the third checks that a winged element stays perfect.
 */
using System.IO;
using CardGame;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PixelBurst_Core;
using Xunit;
using static GameHarness;

public class SummonTests
{
    // Fills the named elements to the top, as the element manager's own X cheat does.
    static void Fill(ElementManager em, params string[] elements)
    {
        // Each name is looked up as a field of ElementManager, so these strings must follow any
        // renaming of those fields.
        foreach (string name in elements)
            ((Element)Driver.Field(em, name)).IncreaseHarmony(100000, 1);
    }

    static bool IsShown(DidgerySummonPreparer prep)
    {
        // The notification being in the world is the visible cue that Back will start a summon.
        return ((PBComponent)Driver.Field(prep, "notification")).IsInWorld;
    }

    [Fact]
    public void SummonRunsFromFourPerfectElementsToItsEndThenBurstsTheBoardAndPlayGoesOn()
    {
        GameHarness.Run(d =>
        {
            GameScreen gs = d.StartLevel();
            ElementManager em = gs.GetElementManager;
            DidgerySummonPreparer prep = em.DidgerySummonPreparer;
            // The summon count is read through StatsManager rather than the level, so the test
            // compares it against this starting value instead of zero.
            int count = StatsManager.GetDidgerySummonCount;
            Fill(em, "heart", "spade", "diamond", "club");
            Assert.True(IsShown(prep));

            // Back is the summon input; once summoning starts, CanSummonDidgery turns false, so a
            // second press cannot start another summon.
            d.Press(Buttons.Back);
            Assert.True(prep.IsSummoning);
            Assert.False(em.CanSummonDidgery());
            // The summon moves the world to level 1 within 120 frames. Twenty seconds later it is
            // still running, with the cursor fully bound and the count unchanged, so the count
            // only rises when the summon ends.
            d.TickUntil(() => World.GetWorld.CurrentLevel == 1, 120);
            d.Tick(60 * 20);
            Assert.True(prep.IsSummoning);
            Assert.True(gs.GetCursor.IsBound(Cursor.CursorBind.BindAll));
            Assert.Equal(count, StatsManager.GetDidgerySummonCount);

            // The summon is allowed up to 21 more seconds to finish. On its end the count rises by
            // one, the world returns to level 0, the cursor is freed and play resumes.
            d.TickUntil(() => !prep.IsSummoning, 60 * 21);
            Assert.Equal(count + 1, StatsManager.GetDidgerySummonCount);
            Assert.Equal(0, World.GetWorld.CurrentLevel);
            Assert.False(IsShown(prep));
            Assert.Equal(GameScreen.GameState.Playing, gs.GetGameState);
            Assert.False(gs.GetCursor.IsBound(Cursor.CursorBind.BindAll));

            // The summon's flames come back, burst every card for harmony, and the board refills.
            float harmony = em.Harmony;
            d.TickUntil(() => gs.GetGameBoard.IsBoardCleared(), 600);
            Assert.True(em.Harmony > harmony + 100);
            // The board must be full and free of holds before the DPadDown press below can show
            // that the cursor moves again, one row down.
            d.TickUntil(() => !gs.GetGameBoard.IsAnySlotNull() && !gs.GetGameBoard.IsHoldIssued(), 600);
            Point slot = gs.GetCursor.Slot;
            d.Press(Buttons.DPadDown);
            Assert.Equal(new Point(slot.X, slot.Y + 1), gs.GetCursor.Slot);
        }, PlayedBefore());
    }

    [Fact]
    public void SummonInputNeedsAllFourElementsNoHoldAndHarmonyNotRunOut()
    {
        GameHarness.Run(d =>
        {
            GameScreen gs = d.StartLevel();
            ElementManager em = gs.GetElementManager;
            DidgerySummonPreparer prep = em.DidgerySummonPreparer;
            // Three perfect elements are not enough: no notification appears and Back is ignored.
            Fill(em, "heart", "spade", "diamond");
            Assert.False(IsShown(prep));
            d.Press(Buttons.Back);
            Assert.False(prep.IsSummoning);

            Fill(em, "club");
            Assert.True(IsShown(prep));
            // A hold on the game screen blocks the summon even with all four elements perfect.
            gs.RequestHold();
            d.Press(Buttons.Back);
            Assert.False(prep.IsSummoning);
            gs.ReleaseHold();

            // Perfect harmony lasts 20 s; then the input does nothing.
            d.TickUntil(() => !em.CanSummonDidgery(), 60 * 21);
            Assert.False(IsShown(prep));
            d.Press(Buttons.Back);
            Assert.False(prep.IsSummoning);
            Assert.True(gs.GetCursor.Visible);
        }, PlayedBefore());
    }

    [Fact]
    public void AnElementKeptPerfectByItsGuardianWingStillCountsTowardTheSummon()
    {
        GameHarness.Run(d =>
        {
            GameScreen gs = d.StartLevel();
            ElementManager em = gs.GetElementManager;
            Fill(em, "heart", "spade", "diamond");
            ((Element)Driver.Field(em, "diamond")).ReleaseGuardianWing(Microsoft.Xna.Framework.Graphics.SpriteEffects.None);
            // What a breaking element does: every element without a wing loses perfect harmony.
            em.KillAllPerfectHarmony();
            // Diamond is left out of this second fill on purpose, so the summon being ready shows
            // that its wing kept it perfect through KillAllPerfectHarmony.
            Fill(em, "heart", "spade", "club");
            Assert.True(IsShown(em.DidgerySummonPreparer));
        }, PlayedBefore());
    }
}
