/*
 * Red "Exit" main-menu button with the "Club" string. A click calls Game.Exit and then runs the
 * base click handling. Update and Draw only pass through to MainMenuButton.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class ExitButton : MainMenuButton
    {
        public ExitButton(Vector2 coords)
            : base("Exit", "Club", coords, Color.Red)
        {
        }

        public override void Clicked()
        {
            // Because there's no menu point here, just exit the entire game.
            Game.Exit();
            base.Clicked();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
