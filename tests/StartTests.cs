/*
 * Checks that a first start reaches the main menu with storage initialized and creates the save
 * container in the given storage folder.
 */
using System.IO;
using CardGame;
using PixelBurst_Core;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartLeadsThroughLogoAndStartScreenToTheMainMenu()
    {
        string storage = GameHarness.NewStorage();
        GameHarness.Run(d =>
        {
            d.StartToMainMenu();
            Assert.IsType<MainMenuScreen>(d.CurrentMenu);
            Assert.True(StorageManager.IsStorageInited());
        }, storage);
        Assert.True(Directory.Exists(Path.Combine(storage, "Didgery_TheAncientTableOfSaves")));
    }
}
