using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CardGame;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

public class TutorialTests
{
    static TutorialManager2 ToTutorial(Driver d)
    {
        d.StartToMainMenu();
        d.Select();
        var tm = d.Service<GameScreen>().GetTutorialScreen;
        d.TickUntil(() => Driver.Field(tm, "loadingThread") != null);
        ((Thread)Driver.Field(tm, "loadingThread")).Join();
        d.TickUntil(() => tm.GetActiveChapter != null);
        return tm;
    }

    static string Step(TutorialManager2 tm)
    {
        var ch = tm.GetActiveChapter;
        var comps = (List<Tut_Component>)Driver.Field(ch.GetActiveScreen, "components");
        return ((Queue<Tutorial_Chapter>)Driver.Field(tm, "chapters")).Count + ":" + Driver.Field(ch, "currentScreen") + ":" + string.Join(",", comps.Select(c => c.GetType().Name));
    }

    static void MoveTo(Driver d, Point slot)
    {
        var cursor = d.Service<GameScreen>().GetCursor;
        for (int i = 0; cursor.Slot != slot && i < 20; i++)
            d.Press(cursor.Slot.X < slot.X ? Buttons.DPadRight : cursor.Slot.X > slot.X ? Buttons.DPadLeft : cursor.Slot.Y < slot.Y ? Buttons.DPadDown : Buttons.DPadUp);
    }

    // Makes and bursts a two-card chain found by the game's own rules.
    static void Chain(Driver d)
    {
        var gs = d.Service<GameScreen>();
        List<Card> chain = null;
        for (int y = 0; y < GameBoard.BOARD_ROWS && chain == null; y++)
            for (int x = 0; x < GameBoard.BOARD_COLUMNS && chain == null; x++)
            {
                Point p = new Point(x, y);
                var c = gs.GetGameBoard.GetCard(ref p);
                var list = new List<Card> { c };
                if (c != null && gs.GetMoveManager.GetPossibleChain(p, list)) chain = list;
            }
        Assert.NotNull(chain);
        Console.WriteLine("chain " + string.Join(" ", chain.Select(c => c.Suite + "" + c.FaceValue + "@" + c.OccupiedSlot)));
        MoveTo(d, chain[0].OccupiedSlot);
        d.Press(Buttons.A);
        MoveTo(d, chain[1].OccupiedSlot);
        d.Press(Buttons.A);
        d.Press(Buttons.A);
        d.Press(Buttons.A);
    }

    [Fact]
    public void Explore()
    {
        GameHarness.Run(d =>
        {
            var tm = ToTutorial(d);
            var gs = d.Service<GameScreen>();
            for (int i = 0; i < 22 && tm.IsInWorld; i++)
            {
                d.TickUntil(() => tm.GetActiveChapter.GetActiveScreen.IsInWorld, 600);
                d.Tick(5);
                string s = Step(tm);
                Console.WriteLine(i + " " + s + " cursor=" + gs.GetCursor.Slot + " chains=" + StatsManager.GetTotalChainsCount);
                var comp = ((List<Tut_Component>)Driver.Field(tm.GetActiveChapter.GetActiveScreen, "components"))[0];
                if (s.EndsWith(":PracticeComponent")) { Chain(d); d.Tick(400); Console.WriteLine("reached=" + Driver.Field(comp, "hasPlayerReachedGoal") + " count=" + Driver.Field(comp, "movementCount")); continue; }
                else if (s.EndsWith(":MovementComponent")) { for (int k = 0; k < 5; k++) { d.Press(k % 2 == 0 ? Buttons.DPadRight : Buttons.DPadLeft); Console.WriteLine(" m " + gs.GetCursor.Slot + Driver.Field(gs.GetCursor, "bindFlags") + gs.GetCursor.Enabled + " " + Driver.Field(comp, "movementCount")); } }
                else if (s.Contains(":Movement"))
                {
                    var card = (Card)Driver.Field(comp, "cardToSelect");
                    Console.WriteLine("target " + (card == null ? "null" : card.OccupiedSlot.ToString()));
                    if (card != null) MoveTo(d, card.OccupiedSlot);
                    d.Press(Buttons.A);
                    if (s.Contains(":Movement3")) d.Press(Buttons.A);
                }
                else
                {
                    d.TickUntil(() => tm.GetActiveChapter.CanAdvance(), 600);
                    d.Press(Buttons.A);
                }
                int t = 0;
                for (; t < 600 && tm.IsInWorld && Step(tm) == s; t++) d.Tick();
                Console.WriteLine("  after " + t);
            }
            Console.WriteLine("end inworld=" + tm.IsInWorld + " first=" + PlayStatus.IsFirstTimePlaying + " state=" + Driver.Field(gs, "gameState"));
        });
    }
}
