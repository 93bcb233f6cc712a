/*
 * Declares a show and hide contract for menus, plus a struct pairing a menu with its name.
 */
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    interface IMainMenu
    {
        void Show();
        void Hide();
    }

    struct MenuType
    {
        public string MenuName;
        public IMainMenu Menu;
    }
}
