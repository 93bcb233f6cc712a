/*
 * Red "Awards" main-menu button. In trial mode a click first shows the AwardsDisabled status
 * message, and in every case the base click handling runs afterwards. Update and Draw only pass
 * through to MainMenuButton.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class ViewAwardsButton : MainMenuButton
    {
        public ViewAwardsButton(Vector2 coords)
            : base("Awards", "Heart", coords, Color.Red)
        {
        }

        public override void Clicked()
        {
            if (TrialManager.IsTrialMode())
            {
                StatusMessageManager.Show(StatusMessageManager.Notifications.AwardsDisabled);
            }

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
