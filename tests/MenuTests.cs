/*
 * Exercises the menus through the real game, each test in a fresh domain. StartToMainMenu reaches
 * the main menu, pad or key presses move the selection and activate items, and TickUntil waits for
 * CurrentMenu, read from MenuManager's static field, to change screen type. The volume tests check
 * VolumeManager's 0 to 100 values, the audio engine's categories and the VolumeConfig file the
 * game writes. Trial items and notices show unless a test sets Guide.SimulateTrialMode to false.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CardGame;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using PixelBurst_Core;
using Xunit;
using static GameHarness;

public class MenuTests
{

    /// <summary>
    /// Reads the private buttons list of the current screen; the tests treat index 0 as the item
    /// selected on entry and the last item as the one Up wraps to.
    /// </summary>
    static List<MainMenuButton> Items(Driver d) { return (List<MainMenuButton>)Driver.Field(d.CurrentMenu, "buttons"); }

    // Moves down the current menu until its T button is selected, then presses Select (A).
    static void ToOptions(Driver d)
    {
        d.StartToMainMenu();
        d.Choose<OptionsButton>();
        d.TickUntil(() => d.CurrentMenu is OptionsScreen);
    }

    /// <summary>
    /// Audio categories use a 0 to 1 scale, so a VolumeManager value of 80 shows here as 0.8.
    /// </summary>
    static float Category(string name) { return SoundManager.GetAudioEngine.GetCategory(name).Volume; }

    static VolumeConfig ReadVolume(string storage)
    {
        using (var s = File.OpenRead(Path.Combine(storage, Saves, VolumeManager.VOLUME_FILE)))
            return (VolumeConfig)new System.Xml.Serialization.XmlSerializer(typeof(VolumeConfig)).Deserialize(s);
    }

    [Fact]
    public void NavigationMovesAndWrapsTheSelectionAndWaitsForTheInputDelay()
    {
        GameHarness.Run(d =>
        {
            d.StartToMainMenu();
            // In the trial menu one Down from the first item selects Options, and Enter activates
            // it as A would.
            d.Press(Buttons.DPadDown);
            Assert.IsType<OptionsButton>(Items(d).Single(b => b.IsSelected));
            d.Press(Keys.Enter);
            d.TickUntil(() => d.CurrentMenu is OptionsScreen);
            // An A pressed within the first 20 frames of Options is ignored. After the delay the
            // top item is selected, Up wraps to Return, and Space activates Return.
            d.Press(Buttons.A);
            d.Tick(20);
            Assert.IsType<OptionsScreen>(d.CurrentMenu);
            d.Tick(60);
            Assert.True(Items(d)[0].IsSelected);
            d.Press(Buttons.DPadUp);
            Assert.IsType<ReturnButton>(Items(d).Single(b => b.IsSelected));
            d.Press(Keys.Space);
            d.TickUntil(() => d.CurrentMenu is MainMenuScreen);
        });
    }

    [Fact]
    public void OptionsListsItsItemsAndReturnGoesBackToTheMainMenu()
    {
        GameHarness.Run(d =>
        {
            ToOptions(d);
            // Sorting by type name makes the check independent of display order; Return's position
            // is checked separately.
            Assert.Equal(new[] { typeof(CreditsButton), typeof(GraphicsButton), typeof(OverallStatsButton), typeof(ReadStoriesButton),
                typeof(ReturnButton), typeof(ViewHighscoresButton), typeof(VolumeButton) }, Items(d).Select(b => b.GetType()).OrderBy(t => t.Name));
            Assert.IsType<ReturnButton>(Items(d).Last());
            d.Choose<ReturnButton>();
            d.TickUntil(() => d.CurrentMenu is MainMenuScreen);
        });
    }

    [Fact]
    public void VolumeStepsByTenSetsTheCategoriesAndIsSavedAtExitAndReadAtTheNextStart()
    {
        string storage = GameHarness.NewStorage();
        GameHarness.Run(d =>
        {
            ToOptions(d);
            d.Choose<VolumeButton>();
            d.TickUntil(() => d.CurrentMenu is VolumeScreen);
            d.Tick(60);
            // Trace: effects start at 100, so two Lefts give 80, which is 0.8 on the Sound
            // category. The B between them leaves the screen open, since the second Left still
            // applies.
            d.Press(Buttons.DPadLeft);
            d.Press(Buttons.B);
            d.Press(Buttons.DPadLeft);
            d.Press(Buttons.A);
            Assert.Equal(80f, VolumeManager.GetEffectsVolume);
            Assert.Equal(0.8f, Category("Sound"), 3);
            d.Press(Buttons.DPadDown);
            // Music at 100 stays at 100 on Right; Left then gives 90, which is 0.9 on the Music
            // category.
            d.Press(Buttons.DPadRight);
            Assert.Equal(100f, VolumeManager.GetMusicVolume);
            d.Press(Buttons.DPadLeft);
            Assert.Equal(90f, VolumeManager.GetMusicVolume);
            Assert.Equal(0.9f, Category("Music"), 3);
            d.Choose<ReturnToOptionsButton>();
            d.TickUntil(() => d.CurrentMenu is OptionsScreen);
            d.Choose<ReturnButton>();
            d.TickUntil(() => d.CurrentMenu is MainMenuScreen);
            d.Choose<ExitButton>();
            Assert.True((bool)Driver.Field(d.Game, "exitRequested"));
        }, storage);
        // Read after the run ends: exit has written the last values, music 90 and sound 80.
        VolumeConfig saved = ReadVolume(storage);
        Assert.Equal(90f, saved.MusicVolume);
        Assert.Equal(80f, saved.SoundVolume);
        // A second run in the same storage starts with the saved 80 and 90 instead of the
        // defaults.
        GameHarness.Run(d =>
        {
            d.StartToMainMenu();
            d.Tick(200);
            Assert.Equal(80f, VolumeManager.GetEffectsVolume);
            Assert.Equal(90f, VolumeManager.GetMusicVolume);
            Assert.Equal(0.9f, Category("Music"), 3);
        }, storage);
    }

    [Fact]
    public void VolumeStaysWithinZeroAndAHundredAndAFirstRunWritesTheDefaults()
    {
        GameHarness.Run(d =>
        {
            ToOptions(d);
            // By the time Options opens, a first run has already written the file with both
            // volumes at 100.
            VolumeConfig saved = ReadVolume(StorageManager.RootFolder);
            Assert.Equal(100f, saved.MusicVolume);
            Assert.Equal(100f, saved.SoundVolume);
            d.Choose<VolumeButton>();
            d.TickUntil(() => d.CurrentMenu is VolumeScreen);
            d.Tick(60);
            // Twelve steps of 10 from 100 would reach -20, but the value stops at 0 and so does
            // the Sound category.
            for (int i = 0; i < 12; i++) d.Press(Buttons.DPadLeft);
            Assert.Equal(0f, VolumeManager.GetEffectsVolume);
            Assert.Equal(0f, Category("Sound"));
        });
    }

    [Fact]
    public void HighscoresAndStatsShowTheirNoticeInTheTrialAndStayOnOptions()
    {
        GameHarness.Run(d =>
        {
            ToOptions(d);
            d.Choose<ViewHighscoresButton>();
            // In the trial these items raise a StatusMessageManager notice and stay on Options.
            Assert.Equal(StatusMessageManager.Notifications.HighscoresDisabled, StatusMessageManager.ActiveScreen);
            d.Choose<OverallStatsButton>();
            Assert.Equal(StatusMessageManager.Notifications.StatsDisabled, StatusMessageManager.ActiveScreen);
            d.Tick(60);
            Assert.IsType<OptionsScreen>(d.CurrentMenu);
        });
    }

    [Fact]
    public void StatsShowTheSavedTotalsInTheFullGameAndBReturns()
    {
        GameHarness.Run(d =>
        {
            Guide.SimulateTrialMode = false;
            // Only the first two increments are written to disk before the game starts, so the
            // viewer shows ': 2' and not the third in-memory count.
            StatsManager.IncrementGameOverCount();
            StatsManager.IncrementGameOverCount();
            StatsManager.WriteStatsToDisk();
            StatsManager.IncrementGameOverCount();
            ToOptions(d);
            d.Choose<OverallStatsButton>();
            d.TickUntil(() => d.CurrentMenu is StatViewerScreen);
            d.Tick(250);
            Assert.Equal(": 2", ((Text)Driver.Field(Driver.Field(d.CurrentMenu, "gameOverStat"), "value")).TextString);
            d.Press(Buttons.B);
            d.TickUntil(() => d.CurrentMenu is OptionsScreen);
        });
    }

    [Fact]
    public void CreditsRollToTheEndAndReturnToOptions()
    {
        GameHarness.Run(d =>
        {
            ToOptions(d);
            d.Choose<CreditsButton>();
            d.TickUntil(() => d.CurrentMenu is CreditsScreen);
            // With no input the credits return to Options by themselves; the wait allows up to
            // 20000 frames.
            d.TickUntil(() => d.CurrentMenu is OptionsScreen, 20000);
        });
    }

    [Fact]
    public void CreditsIgnoreInputAtFirstThenReturnToOptionsOnBack()
    {
        GameHarness.Run(d =>
        {
            ToOptions(d);
            d.Choose<CreditsButton>();
            d.TickUntil(() => d.CurrentMenu is CreditsScreen);
            // A B pressed right after the credits open is ignored; after 40 frames Back returns to
            // Options.
            d.Press(Buttons.B);
            Assert.IsType<CreditsScreen>(d.CurrentMenu);
            d.Tick(40);
            d.Press(Buttons.Back);
            d.TickUntil(() => d.CurrentMenu is OptionsScreen);
        });
    }

    [Fact]
    public void GraphicsOpensItsScreenWhoseReturnGoesBackToOptions()
    {
        GameHarness.Run(d =>
        {
            ToOptions(d);
            d.Choose<GraphicsButton>();
            d.TickUntil(() => d.CurrentMenu is GraphicsSettingsScreen);
            d.Choose<ReturnToOptionsButton>();
            d.TickUntil(() => d.CurrentMenu is OptionsScreen);
        });
    }

    [Fact]
    public void OtherGamesPlaysTheVideoAndReturnsToTheMenuWhenItEnds()
    {
        GameHarness.Run(d =>
        {
            d.StartToMainMenu();
            d.Choose<OtherGamesButton>();
            d.TickUntil(() => d.CurrentMenu is QuadTrixAdScreen);
            var player = (VideoPlayer)Driver.Field(d.CurrentMenu, "videoPlayer");
            // The ad video must start within 300 frames, and once it ends the menu must return
            // within 400 frames with the player stopped.
            d.TickUntil(() => player.State == MediaState.Playing, 300);
            d.TickUntil(() => d.CurrentMenu is MainMenuScreen, 400);
            Assert.Equal(MediaState.Stopped, player.State);
        });
    }

    [Fact]
    public void OtherGamesReturnsToTheMenuOnB()
    {
        GameHarness.Run(d =>
        {
            d.StartToMainMenu();
            d.Choose<OtherGamesButton>();
            d.TickUntil(() => d.CurrentMenu is QuadTrixAdScreen);
            d.Tick(60);
            d.Press(Buttons.B);
            // After the 60-frame delay, B returns to the main menu within the press itself, with
            // no further ticks.
            Assert.IsType<MainMenuScreen>(d.CurrentMenu);
        });
    }

    [Fact]
    public void PurchaseInTheTrialShowsItsNoticeAndUnlocksNothing()
    {
        GameHarness.Run(d =>
        {
            d.StartToMainMenu();
            d.Choose<PurchaseButton>();
            Assert.Equal(StatusMessageManager.Notifications.PurchaseDisabled, StatusMessageManager.ActiveScreen);
            // The notice is the only effect: the game stays in the trial and on the main menu.
            Assert.True(TrialManager.IsTrialMode());
            Assert.IsType<MainMenuScreen>(d.CurrentMenu);
        });
    }

    [Fact]
    public void TheFullGameMenuHasNoPurchaseItem()
    {
        GameHarness.Run(d =>
        {
            Guide.SimulateTrialMode = false;
            d.StartToMainMenu();
            // The full game's menu has no Purchase item, and its first item starts selected.
            Assert.Empty(Items(d).OfType<PurchaseButton>());
            Assert.True(Items(d)[0].IsSelected);
        });
    }

    [Fact]
    public void ExitEndsTheGameAbortsTheLoadersAndWritesTheVolumeFile()
    {
        string storage = GameHarness.NewStorage();
        GameHarness.Run(d =>
        {
            d.StartToMainMenu();
            // Set before exiting; the volume file read after Run then holds 30 as its sound
            // volume.
            VolumeManager.MaxAllowedSoundVolume = 30;
            d.Choose<ExitButton>();
            Assert.True((bool)Driver.Field(d.Game, "exitRequested"));
            // Exit also leaves the game's preSerializationThread no longer running.
            Assert.False(((Thread)Driver.Field(d.Game, "preSerializationThread")).IsAlive);
        }, storage);
        Assert.Equal(30f, ReadVolume(storage).SoundVolume);
    }
}
