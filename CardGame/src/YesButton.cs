/*
 * A save-highscore button that, when clicked, hides the highscore screen with the game screen's
 * initial-selection display as the callback, then runs the base click handling.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace CardGame
{
	public class YesButton:SaveHighscoreButton
	{
		#region Fields
		GameScreen gameScreen;
		SaveHighscoreScreen highscoreScreen;
		#endregion
		public YesButton(Vector2 coords, GameScreen gameScreen, SaveHighscoreScreen highscoreScreen) 
            :base(coords, Game.Content.Load<Texture2D>("Game/SaveYesButton"))
		{
			this.gameScreen = gameScreen;
			this.highscoreScreen = highscoreScreen;
		}

		public override void Clicked()
		{
			highscoreScreen.Hide(gameScreen.ShowInitialSelectionScreen);
			base.Clicked();
		}

		/// <summary>
		/// Adds nothing to the base behaviour.
		/// </summary>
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
