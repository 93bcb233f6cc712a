using System;
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace CardGame
{
	/// <summary>
	/// Tutorial step that waits for the player to put the cursor on the hinted card and press A,
	/// then hands off to the next step.
	/// </summary>
	public class Movement2Component : Tut_Component
	{
		private InputManager input;
		private SoundManager sound;
		private GameScreen gameScreen;
		private Boolean hasPlayerReachedGoal;

		private Card cardToSelect;
		private Boolean disableSelections;


		//--------------------------

		public Movement2Component(TutorialManager2 tutManager) : base(tutManager)
		{
			input = InputManager.GetInputManager();
			sound = SoundManager.GetSoundManager();

			hasPlayerReachedGoal = false;

		}// end of constructor
		
		
		
		//--------------------------

		public override void Show()
		{
			tutorialManager.DisableBackButton();
			IsLockRequested = true;
			// Looked up here rather than in the constructor, so the game screen must be registered
			// as a service before Show runs.
			gameScreen = (GameScreen) Game.Services.GetService(typeof(GameScreen));
			base.Show();
			tutorialManager.UndarkenBackground ();
			// Binding everything and then unbinding movement is the pattern used throughout; the
			// unbind must follow the bind or it is undone.
			gameScreen.GetCursor.Bind(Cursor.CursorBind.BindAll); // player can use all move in this tutorial
			gameScreen.GetCursor.Unbind(Cursor.CursorBind.BindMovement);
			
			Point cursorSlot = gameScreen.GetCursor.Slot;
			List<Card> cardChain = new List<Card>();
			cardChain.Add(gameScreen.GetGameBoard.GetCard(ref cursorSlot));
			// Index 1 below assumes the chain gained at least one card beyond the cursor's own; a
			// shorter chain throws.
			gameScreen.GetMoveManager.GetPossibleChain(cursorSlot, cardChain);
			cardToSelect = gameScreen.GetHelpManager.TutorialHelp(cardChain[1]);
			
		}// end of show
		
		
		
		//---------------------------

		public override void Hide()
		{
			tutorialManager.EnableBackButton();
			base.Hide();
			HideCompleted ();
		}// end
		
		
		//----------------------------
		
		void ControlSelectStatus()
		{
			if(!disableSelections)
			{
				if(cardToSelect != null)
				{
					// Re-applied every frame, so the bindings always follow the current cursor
					// slot.
					if((gameScreen.GetCursor.Slot == cardToSelect.OccupiedSlot))
					{
						// if player is on the card alllow the player to select the card
						gameScreen.GetCursor.Bind(Cursor.CursorBind.BindAll);
						gameScreen.GetCursor.Unbind(Cursor.CursorBind.BindSelection);
						gameScreen.GetCursor.Unbind(Cursor.CursorBind.BindMovement);
					}
					else
					{
						//otherwise do not allow it
						gameScreen.GetCursor.Bind(Cursor.CursorBind.BindAll);
						gameScreen.GetCursor.Unbind(Cursor.CursorBind.BindMovement);
					}
				}
				
			}
		}
		
		
		//---------------------------

		public override void Update(GameTime gameTime)
		{
			ControlSelectStatus();
			
			// this tutorial only checks if the gamer has moved onto a card and pressed A
			if(!hasPlayerReachedGoal && cardToSelect != null && 
			   (gameScreen.GetCursor.Slot == cardToSelect.OccupiedSlot) && 
			   (input.ButtonClicked(Buttons.A, PlayerIndex.One)))
			{
				// Without this flag the block would run again on every later A press while on the
				// card.
				hasPlayerReachedGoal = true; // gamer can only do it once
				gameScreen.GetCursor.Bind(Cursor.CursorBind.BindAll);
				gameScreen.GetHelpManager.HideTutorialHelp();
				disableSelections = true;
				// Hide runs before the lock is released and the background darkened, so the next
				// step starts from a re-enabled back button.
				Hide();
				IsLockRequested = false;
				tutorialManager.DarkenBackground();
				tutorialManager.AdvanceNext();
				HideCompleted();
			}
			
			base.Update(gameTime);
		}// end of update



	}// end of class
}
