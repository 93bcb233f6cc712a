using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    /// <summary>
    /// Options entry that opens the book shelf of story chapters.
    /// </summary>
    public class ReadStoriesButton : MainMenuButton
    {
        public ReadStoriesButton(Vector2 coords)
            : base("Read Stories", "Heart", coords, Color.Red)
        {
        }

        public override void Clicked()
        {
            MenuManager.SwitchScreen(typeof(BookShelf));
            base.Clicked();
        }
    }
}
