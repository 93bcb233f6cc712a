#define XBOX
using Microsoft.Xna.Framework;
using PixelBurst_Core;

namespace CardGame
{
	/// <summary>
	/// This screen appears upon launching the game.
	/// </summary>
	public class MainMenuScreen : MenuScreen
	{
		private PlayButton playButton;
		private HowToButton howToPlayButton;
		private OptionsButton optionsButton;
		private OtherGamesButton otherGamesButton;
		private PurchaseButton purchaseButton;
		private ExitButton exitButton;

		/// <summary>Determines whether or not the device was in trial mode last update.</summary>
		private bool wasInTrial = true;
		/// <summary>Determines whether or not the menu was in first time playing status during first update of screen.</summary>
		private bool isFirst = true;

		/// <summary>
		/// Constructor determines where the menu will go and how it will move.
		/// </summary>
		public MainMenuScreen()
			: base("Didgery")
		{
			Vector2 screenCenter = PixelBurst_Core.World.WorldProperties.ScreenCenter;
			playButton = new PlayButton(GetButtonPos());
			AddButton(playButton);
			// The how-to button is made here but not added; Update adds it once the first play has
			// ended.
			howToPlayButton = new HowToButton(GetButtonPos());
			optionsButton = new OptionsButton(GetButtonPos());
			AddButton(optionsButton);
			// Runs only when XBOX is defined, which it is at the top of this file; otherwise those
			// buttons stay null.
			XboxSpecificAdd();
			exitButton = new ExitButton(GetButtonPos());
			AddButton(exitButton);
		}

		/// <summary>
		/// Adds only Xbox-specific components to the screen.
		/// </summary>
		[System.Diagnostics.Conditional("XBOX")]
		private void XboxSpecificAdd()
		{
			otherGamesButton = new OtherGamesButton(GetButtonPos());
			AddButton(otherGamesButton);
			purchaseButton = new PurchaseButton(GetButtonPos());
			AddButton(purchaseButton);
		}

		internal override void DisplayScreen()
		{
			base.DisplayScreen();
		}

		public override void RemoveFromWorld()
		{
			// Buttons are removed from the world before the screen itself.
			if (exitButton != null) exitButton.RemoveFromWorld();
			if (purchaseButton != null) purchaseButton.RemoveFromWorld();
			if (optionsButton != null) optionsButton.RemoveFromWorld();
			if (otherGamesButton != null) otherGamesButton.RemoveFromWorld();
			if (playButton != null) playButton.RemoveFromWorld();
			base.RemoveFromWorld();
		}

		/// <summary>
		/// Adds the Buttons that are standard for all configurations
		/// of the main menu.
		/// </summary>
		private void AddStdButtons()
		{
			// Coordinates are read before each add so every button takes the next free row.
			optionsButton.ChangeCoords(GetButtonPos());
			AddButton(optionsButton);
			AddOtherGamesButton();
			AddPurchaseButton();
			exitButton.ChangeCoords(GetButtonPos());
			AddButton(exitButton);
			SelectButton(playButton);
		}

		/// <summary>
		/// Adds the other games button.
		/// </summary>
		[System.Diagnostics.Conditional("XBOX")]
		private void AddOtherGamesButton()
		{
			otherGamesButton.ChangeCoords(GetButtonPos());
			AddButton(otherGamesButton);
		}

		/// <summary>
		/// Adds the purchase button if device is still in trial mode.
		/// </summary>
		[System.Diagnostics.Conditional("XBOX")]
		private void AddPurchaseButton()
		{
			if (TrialManager.IsTrialMode())
			{
				purchaseButton.ChangeCoords(GetButtonPos());
				AddButton(purchaseButton);
			}
		}

		/// <summary>
		/// Handles the menu's logical updates: Selecting, setting the state machine to a new screen, etc.
		/// </summary>
		/// <param name="gameTime"></param>
		public override void Update(GameTime gameTime)
		{
			CheckIfPurchaseShouldDisplay();

			// After the first play, every button below Play is removed and re-added with How To
			// inserted beneath Play, which shifts the later ones down a row.
			if (isFirst && !PlayStatus.IsFirstTimePlaying)
			{ //transitioning from first time to no
				RemoveButton(optionsButton);
				RemoveButton(otherGamesButton);
				RemoveButton(purchaseButton);
				RemoveButton(exitButton);
				howToPlayButton.ChangeCoords(GetButtonPos());
				AddButton(howToPlayButton);
				AddStdButtons();
			}//end if
			else if (!isFirst && PlayStatus.IsFirstTimePlaying)
			{//transitioning from non-first time  to first
				RemoveButton(howToPlayButton);
				RemoveButton(optionsButton);
				RemoveButton(otherGamesButton);
				RemoveButton(purchaseButton);
				RemoveButton(exitButton);
				AddStdButtons();
			}//end else if
			// Updated every frame, so each layout change runs once per change in status.
			isFirst = PlayStatus.IsFirstTimePlaying;

			base.Update(gameTime);
		}

		/// <summary>
		/// If user purchased game, remove purchase button.
		/// Only checks for this in Xbox mode.
		/// </summary>
		[System.Diagnostics.Conditional("XBOX")]
		private void CheckIfPurchaseShouldDisplay()
		{
			// Fires once when trial mode ends, or on the first update if the game was never in
			// trial, since wasInTrial starts true.
			if (TrialManager.IsTrialMode() == false && wasInTrial == true)
			{//The player purchased or started in non-trial mode.
				RemoveButton(purchaseButton);
				RemoveButton(exitButton);
				// Exit moves up into the row the purchase button freed.
				exitButton.ChangeCoords(GetButtonPos());
				AddButton(exitButton);
				SelectButton(playButton);
			}//end if
			wasInTrial = TrialManager.IsTrialMode();
		}
	}
}
