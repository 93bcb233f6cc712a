using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CardGame;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PixelBurst_Core;

// Runs a test body against the real Game1 in a fresh AppDomain, so the game's statics start clean.
// The body must capture nothing (it crosses the domain); saves go to the storage folder given.
public static class GameHarness
{
    public const string Saves = "Didgery_TheAncientTableOfSaves";

    public static string NewStorage()
    {
        return Path.Combine(Path.GetTempPath(), "cardgame-tests", Path.GetRandomFileName());
    }

    // Writes a file into the game's save container in the storage folder; returns the folder.
    public static string Save(string storage, string file, string text)
    {
        Directory.CreateDirectory(Path.Combine(storage, Saves));
        File.WriteAllText(Path.Combine(storage, Saves, file), text);
        return storage;
    }

    public static string Saved(string storage, string file)
    {
        string path = Path.Combine(storage, Saves, file);
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    // The storage of a player who has played before, so Play Game skips the tutorial.
    public static string PlayedBefore() { return Save(NewStorage(), "PlayStatus.txt", "False"); }

    public static void Run(Action<Driver> body, string storage = null)
    {
        Start(body, storage);
    }

    static void Start(Delegate body, string storage)
    {
        AppDomain domain = AppDomain.CreateDomain("game", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
        try
        {
            var runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
            string error = runner.Run(body, storage ?? NewStorage());
            if (error != null) throw new Exception(error);
        }
        finally { AppDomain.Unload(domain); }
    }

    // Runs a body that starts its own host in a fresh AppDomain.
    public static void Isolated(Action body)
    {
        Start(body, null);
    }

    public class Runner : MarshalByRefObject
    {
        public string Run(Delegate body, string storage)
        {
            try
            {
                StorageManager.RootFolder = storage;
                if (body is Action isolated) isolated();
                else using (var driver = new Driver()) ((Action<Driver>)body)(driver);
                return null;
            }
            catch (Exception e) { return e.ToString(); }
        }
    }
}

// Drives the started game: frames, pad buttons and keys for a frame at a time, and what it shows.
public class Driver : IDisposable
{
    public readonly Game1 Game = new Game1();

    public void Tick(int frames = 1)
    {
        for (int i = 0; i < frames; i++) Game.Tick();
    }

    public void TickUntil(Func<bool> condition, int maxFrames = 4000)
    {
        for (int i = 0; !condition(); i++)
        {
            if (i > maxFrames) throw new TimeoutException("condition not reached in " + maxFrames + " frames");
            Game.Tick();
        }
    }

    // Starts the game and waits for its loading thread in real time, without running game time.
    public void WaitForLoad()
    {
        Tick();
        ((Thread)Field(Game, "loadTread")).Join();
    }

    public void Press(params Buttons[] buttons)
    {
        GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, buttons));
        Tick();
        GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0));
        Tick();
    }

    public void Press(Keys key)
    {
        Keyboard.SetState(new KeyboardState(key));
        Tick();
        Keyboard.SetState(new KeyboardState());
        Tick();
    }

    public T Service<T>() { return (T)Game.Services.GetService(typeof(T)); }

    public static object Field(object owner, string name)
    {
        Type type = owner as Type ?? owner.GetType();
        for (; type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (field != null) return field.GetValue(owner is Type ? null : owner);
        }
        throw new MissingFieldException(name);
    }

    public object CurrentMenu { get { return Field(typeof(MenuManager), "currentScreen"); } }

    // Waits out the menu's input delay, moves down to the menu's button of type T and clicks it.
    public void Choose<T>() where T : MainMenuButton
    {
        Tick(60);
        T button = ((System.Collections.Generic.List<MainMenuButton>)Field(CurrentMenu, "buttons")).OfType<T>().Single();
        for (int i = 0; i < 9 && !button.IsSelected; i++) Press(Buttons.DPadDown);
        Press(Buttons.A);
    }

    // Waits out the menu's input delay, then presses Select (A).
    public void Select(int ticksFirst = 60)
    {
        Tick(ticksFirst);
        Press(Buttons.A);
    }

    // From the game's start: loading, the logo (A skips it), the start screen, Start, the main menu.
    public void StartToMainMenu()
    {
        WaitForLoad();
        TickUntil(StartScreenReady);
        Press(Buttons.Start);
        TickUntil(() => CurrentMenu is MainMenuScreen);
        Tick(60);
    }

    // With the tutorial done (as the game records it): Play Game, A skips the quote (once a 25th of
    // it has shown), then waits until the board takes input.
    public GameScreen Play()
    {
        PlayStatus.WritePlayStatusAsTrue();
        Select();
        Tick(60);
        Press(Buttons.A);
        GameScreen gs = Service<GameScreen>();
        WaitForCursor(gs);
        return gs;
    }

    public GameScreen StartLevel()
    {
        StartToMainMenu();
        return Play();
    }

    public void WaitForCursor(GameScreen gs)
    {
        TickUntil(() => gs.GetCursor.Visible && gs.GetGameState == GameScreen.GameState.Playing
            && !gs.GetGameBoard.IsBoardBeingFilled() && !gs.GetGameBoard.IsHoldIssued() && !gs.GetCursor.IsBound(Cursor.CursorBind.BindAll));
    }

    bool StartScreenReady()
    {
        Press(Buttons.A);
        return Field(Game, "startScreen") is StartScreen s && (bool)Field(s, "isInputReady");
    }

    public void Dispose()
    {
        Game.Exit();
        Game.Dispose();
    }
}
