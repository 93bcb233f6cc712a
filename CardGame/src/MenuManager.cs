/*
 * Static registry that creates every menu screen once and switches between them by type. The
 * static constructor keys each MenuType by its screen's runtime type. Show looks a type up, shows
 * that screen, plays the menu sound, and shows or hides the title banner. SwitchScreen hides the
 * current screen before doing the same.
 */
using System;
using System.Collections.Generic;
using PixelBurst_Core;

namespace CardGame
{
    internal class MenuManager
    {
        private static Dictionary<Type, MenuType> screens;
        private static MenuNameDisplayer nameDisplayer;
        private static IMainMenu currentScreen;

        static MenuManager()
        {
            screens = new Dictionary<Type, MenuType>(10);

            // A null MenuName means the screen shows no title banner.
            List<MenuType> types = new List<MenuType>()
            {
                new MenuType() { MenuName = "Didgery", Menu = new MainMenuScreen() },
                new MenuType() { MenuName = null, Menu = new MainMenuInstructionsScreen() },
                new MenuType() { MenuName = null, Menu = new QuadTrixAdScreen() },
                new MenuType() { MenuName = "Options", Menu = new OptionsScreen() },
                new MenuType() { MenuName = "Graphics", Menu = new GraphicsSettingsScreen() },
                new MenuType() { MenuName = null, Menu = new HighscoreScreen() },
                new MenuType() { MenuName = null, Menu = new StatViewerScreen() },
                new MenuType() { MenuName = null, Menu = new BookShelf() },
                new MenuType() { MenuName = "Volume", Menu = new VolumeScreen() },
                new MenuType() { MenuName = null, Menu = new CreditsScreen() }
            };

            foreach (var type in types)
            {
                // Add throws if two entries share a screen type, so each screen class can appear
                // only once.
                screens.Add(type.Menu.GetType(), type);
            }

            string[] names = new string[] { "Didgery", "Options", "Graphics", "Volume" };
            nameDisplayer = new MenuNameDisplayer(names);
        }

        /// <summary>
        /// Needs a screen already shown through Show, because the current screen is hidden without
        /// a check.
        /// </summary>
        public static void SwitchScreen(Type type)
        {
            currentScreen.Hide();
            Show(type);
        }

        public static void Show(Type type)
        {
            // An unregistered type throws KeyNotFoundException here.
            MenuType menuType = screens[type];

            currentScreen = menuType.Menu;
            currentScreen.Show();

            SoundManager.GetSoundManager().PlaySound("MainMenuShow");

            if (!string.IsNullOrEmpty(menuType.MenuName))
                nameDisplayer.Show(menuType.MenuName);
            else nameDisplayer.Hide();
        }

        public static void Hide()
        {
            currentScreen.Hide();
            nameDisplayer.Hide();
            // After this, Show must be called before SwitchScreen, since no current screen is
            // left.
            currentScreen = null;
        }

        public static void Load()
        {
        }
    }
}
