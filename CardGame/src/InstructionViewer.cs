/*
 * Shows a paged instructions screen. Chapters are kept both in a title dictionary and in an
 * ordered title list, and a current index plus the current chapter's own page track the reader's
 * place. Show needs chapters already set; it resets to the first chapter, starts the fade-in and,
 * through a timer, enables controller input later. Each Update moves the bobbing arrows and the
 * fades, reads input and updates the parchment. Draw shows arrows only where paging further is
 * possible, plus the button hints chosen by CtrlDrawStatus. Hide fades out, and a timer then fires
 * the caller's callback and removes the component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;
using IntermediateStructs;

namespace CardGame
{
	public class InstructionViewer : PBComponent
	{
		/// <summary>
		/// Flags: DrawBack and DrawNormal can be combined, and the constructor sets both.
		/// </summary>
		[System.FlagsAttribute]
		public enum ControlDrawStatus
		{
			DrawNone = 0,
			DrawBack = 1, //Draws just the back button.
			DrawNormal = 2, //Draws the rest of the buttons.
		}

		/// <summary>
		/// LockBackButton blocks only the Back button; LockAll blocks every input in UpdateInput.
		/// </summary>
		public enum InputEnum
		{
			None,
			LockBackButton,
			LockAll,
		}

		public ControlDrawStatus CtrlDrawStatus
		{
			get;
			set;
		}

		public InputEnum InputLockStatus
		{
			get;
			set;
		}

		public InstructionsChapter Chapter
		{
			get { return currentChapter; }
		}

		public Tut_Parchment TutParchment
		{
			get { return parchment; }
		}

		public bool IsInputEnabled
		{
			get { return isInputEnabled; }
		}

		InputManager input;
		SoundManager sound;
		Sprite bButton; //Buttons and arrows.
		Sprite aButton;
		Sprite xButton;
		Sprite yButton;
		Sprite backButton;
		Sprite leftArrow;
		Sprite rightArrow;
		PBCurvePlayer leftScript; //These move the arrows back and forth.
		PBCurvePlayer rightScript;
		ColorCurvePlayer fadeInPlayer; //These bring the div things in and out.
		ColorCurvePlayer fadeOutPlayer;
		Text returnText;
		Text nextPageText;
		Text previousPageText;
		Text nextChapterText;
		Text previousChapterText;
		Tut_Parchment parchment;

		/// <summary>
		/// False until enableInputTimer fires after Show, and cleared again when Back hides the
		/// screen.
		/// </summary>
		bool isInputEnabled;
		System.Action screenHiddenEvent;

		/// <summary>
		/// Keyed by chapter title, so titles must be unique; chapterIndex holds the same titles in
		/// reading order.
		/// </summary>
		Dictionary<string, InstructionsChapter> chapters;
		List<string> chapterIndex; //All the chapters, in their order.
		InstructionsChapter currentChapter;
		/// <summary>
		/// Position of currentChapter within chapterIndex.
		/// </summary>
		int currentIndex;

		bool isChapterLocked; //Disables next chapter and previous chapter functionality.
		/// <summary>
		/// Both timers are created paused and only run once Show or Hide resets and resumes them.
		/// </summary>
		Timer removeFromWorldTimer;
		Timer enableInputTimer;

		public InstructionViewer()
		{
			Game game = Game;

			input = InputManager.GetInputManager();
			sound = SoundManager.GetSoundManager();

			CtrlDrawStatus = ControlDrawStatus.DrawBack | ControlDrawStatus.DrawNormal;
			parchment = new Tut_Parchment();
			chapterIndex = new List<string>();

			// Every sprite starts fully transparent, so nothing shows until the fade-in raises its
			// alpha.
			leftArrow = new Sprite();
			leftArrow.Texture = game.Content.Load<Texture2D>("Menu/InstructionSelectArrow");
			leftArrow.Origin = new Vector2(leftArrow.Texture.Width / 2, leftArrow.Texture.Height / 2);
			leftArrow.Rotate(-90f);
			leftArrow.Coords = WorldProperties.DesiredResolution * new Vector2(.25f, .5f);
			leftArrow.Color = Color.TransparentWhite;

			rightArrow = new Sprite();
			rightArrow.Texture = game.Content.Load<Texture2D>("Menu/InstructionSelectArrow");
			rightArrow.Origin = new Vector2(rightArrow.Texture.Width / 2, rightArrow.Texture.Height / 2);
			rightArrow.Rotate(90f);
			rightArrow.Coords = WorldProperties.DesiredResolution * new Vector2(.75f, .5f);
			rightArrow.Color = Color.TransparentWhite;

			backButton = new Sprite();
			backButton.Texture = game.Content.Load<Texture2D>("Controller Images/xboxControllerBack");
			backButton.Origin = new Vector2(backButton.Texture.Width / 2, backButton.Texture.Height / 2);
			backButton.Coords = WorldProperties.DesiredResolution * new Vector2(.8f, .88f);
			backButton.Scale = new Vector2(.55f);
			backButton.Color = Color.TransparentWhite;

			bButton = new Sprite();
			bButton.Texture = game.Content.Load<Texture2D>("Controller Images/xboxControllerButtonB");
			bButton.Origin = new Vector2(bButton.Texture.Width / 2, bButton.Texture.Height / 2);
			bButton.Coords = WorldProperties.DesiredResolution * new Vector2(.75f, .8f);
			bButton.Scale = new Vector2(.45f);
			bButton.Color = Color.TransparentWhite;

			aButton = new Sprite();
			aButton.Texture = game.Content.Load<Texture2D>("Controller Images/xboxControllerButtonA");
			aButton.Origin = new Vector2(aButton.Texture.Width / 2, aButton.Texture.Height / 2);
			aButton.Coords = WorldProperties.DesiredResolution * new Vector2(.75f, .75f);
			aButton.Scale = new Vector2(.45f);
			aButton.Color = Color.TransparentWhite;

			xButton = new Sprite();
			xButton.Texture = game.Content.Load<Texture2D>("Controller Images/xboxControllerButtonX");
			xButton.Origin = new Vector2(xButton.Texture.Width / 2, xButton.Texture.Height / 2);
			xButton.Coords = WorldProperties.DesiredResolution * new Vector2(.85f, .75f);
			xButton.Scale = new Vector2(.45f);
			xButton.Color = Color.TransparentWhite;

			yButton = new Sprite();
			yButton.Texture = game.Content.Load<Texture2D>("Controller Images/xboxControllerButtonY");
			yButton.Origin = new Vector2(yButton.Texture.Width / 2, yButton.Texture.Height / 2);
			yButton.Coords = WorldProperties.DesiredResolution * new Vector2(.85f, .8f);
			yButton.Scale = new Vector2(.45f);
			yButton.Color = Color.TransparentWhite;

			// Texts start transparent black; Update later changes only their alpha, so they stay
			// black.
			returnText = new Text("Return", GameFonts.GetFont("Lindsey_Medium"), WorldProperties.DesiredResolution * new Vector2(.855f, .89f),
				Vector2.One, 0f, Color.TransparentBlack);
			returnText.Origin = returnText.Font.MeasureString(returnText.TextString) / 2f;

			nextPageText = new Text("+ Pg", GameFonts.GetFont("Lindsey_Medium"), WorldProperties.DesiredResolution * new Vector2(.8f, .75f),
				Vector2.One, 0f, Color.TransparentBlack);
			nextPageText.Origin = returnText.Font.MeasureString(returnText.TextString) / 2f;

			previousPageText = new Text("- Pg", GameFonts.GetFont("Lindsey_Medium"), WorldProperties.DesiredResolution * new Vector2(.8f, .8f),
				Vector2.One, 0f, Color.TransparentBlack);
			previousPageText.Origin = returnText.Font.MeasureString(returnText.TextString) / 2f;

			nextChapterText = new Text("+ Ch", GameFonts.GetFont("Lindsey_Medium"), WorldProperties.DesiredResolution * new Vector2(.9f, .75f),
				Vector2.One, 0f, Color.TransparentBlack);
			nextChapterText.Origin = returnText.Font.MeasureString(returnText.TextString) / 2f;

			previousChapterText = new Text("- Ch", GameFonts.GetFont("Lindsey_Medium"), WorldProperties.DesiredResolution * new Vector2(.9f, .8f),
				Vector2.One, 0f, Color.TransparentBlack);
			previousChapterText.Origin = returnText.Font.MeasureString(returnText.TextString) / 2f;

			// The 1750 delay outlasts the 1500-long fade-out curve that Hide starts, so the
			// callback and removal come after the controls have faded.
			removeFromWorldTimer = new Timer(1750f, () =>
			{
				if (screenHiddenEvent != null)
				{
					screenHiddenEvent.Invoke();
				}

				RemoveFromWorld();
			}, 1);
			removeFromWorldTimer.Pause();

			// Matches the 1500 length of the fade-in curve, so input opens once the controls are
			// fully shown.
			enableInputTimer = new Timer(1500f, () =>
			{
				isInputEnabled = true;
			}, 1);
			enableInputTimer.Pause();

			SetUpCurves();
		}

		/// <summary>
		/// Loads the chapter array from the given content path, converts each entry against this
		/// viewer's parchment and hands the result to SetChapters.
		/// </summary>
		public InstructionViewer(string instructionsPath)
			: this()
		{
			Struct_Intermediate_Instructions_Chapter[] intermediateChapters =
				Game.Content.Load<Struct_Intermediate_Instructions_Chapter[]>(instructionsPath);
			InstructionsChapter[] realChapter = new InstructionsChapter[intermediateChapters.Length];
			for (int i = 0; i < realChapter.Length; i++)
			{
				realChapter[i] = InstructionsChapter.Convert(parchment, intermediateChapters[i]);
			}

			SetChapters(realChapter);
		}

		/// <summary>
		/// Returns the title at that reading position; an index outside chapterIndex throws.
		/// </summary>
		public string GetIndexChapter(int index)
		{
			return chapterIndex[index];
		}

		public void SetChapters(InstructionsChapter[] chapter)
		{
			// Both the dictionary and the order list are rebuilt, so a later call replaces the
			// earlier chapters.
			chapters = new Dictionary<string, InstructionsChapter>();
			chapterIndex.Clear();

			foreach (InstructionsChapter n in chapter)
			{
				AddChapter(n);
			}
		}

		/// <summary>
		/// Inserts the title right after the first entry equal to insertAfter. If no entry matches,
		/// the chapter is stored in the dictionary but not in the order list, so paging never
		/// reaches it. A repeated title throws from Dictionary.Add before the list is touched.
		/// </summary>
		protected void AddChapter(InstructionsChapter chapter, string insertAfter)
		{
			chapters.Add(chapter.Title, chapter);
			for (int i = 0; i < chapterIndex.Count; i++) //The name of this comes after this index.
			{
				if (chapterIndex[i] == insertAfter)
				{
					chapterIndex.Insert(i + 1, chapter.Title);
					break;
				}
			}
		}

		/// <summary>
		/// Appends the chapter to the end of the reading order; a repeated title throws.
		/// </summary>
		protected void AddChapter(InstructionsChapter chapter)
		{
			chapters.Add(chapter.Title, chapter);
			chapterIndex.Add(chapter.Title);
		}

		/// <summary>
		/// List.Remove and Dictionary.Remove both return false for an absent title, so removing a
		/// missing chapter does nothing.
		/// </summary>
		protected void RemoveChapter(string chapterName)
		{
			chapterIndex.Remove(chapterName);
			chapters.Remove(chapterName);
		}

		/// <summary>
		/// Builds the arrow bobbing curves and the two fade curves; both arrow players share one
		/// spring.
		/// </summary>
		private void SetUpCurves()
		{
			Spring s = new Spring(0f, 1.15f);

			// Left arrow X runs from 25% to 23% and back to 25% of the desired width over 4000.
			// With a width of 1280 that is 320, 294.4, 320. Update writes this value into the
			// arrow's X each frame.
			PBCurve curve = new PBCurve();
			curve.AddKey(new CurveKey(0f, WorldProperties.DesiredResolution.X * .25f));
			curve.AddKey(new CurveKey(2000f, WorldProperties.DesiredResolution.X * .23f));
			curve.AddKey(new CurveKey(4000f, WorldProperties.DesiredResolution.X * .25f));

			leftScript = new PBCurvePlayer(curve, s);
			leftScript.PlayCount = -1;

			// Mirror of the left curve: 75% out to 77% and back.
			curve = new PBCurve();
			curve.AddKey(new CurveKey(0f, WorldProperties.DesiredResolution.X * .75f));
			curve.AddKey(new CurveKey(2000f, WorldProperties.DesiredResolution.X * .77f));
			curve.AddKey(new CurveKey(4000f, WorldProperties.DesiredResolution.X * .75f));

			rightScript = new PBCurvePlayer(curve, s);
			rightScript.PlayCount = -1;

			ColorCurve col = new ColorCurve();
			col.AddColorKey(Color.TransparentWhite, 0f);
			col.AddColorKey(Color.White, 1500f);

			fadeInPlayer = new ColorCurvePlayer(col);
			// Sets final colors for the arrows, the B button and the Return text when the fade-in
			// completes.
			fadeInPlayer.ScriptCompletedEvent += delegate ()
			{
				leftArrow.Color = Color.White;
				rightArrow.Color = Color.White;
				bButton.Color = Color.White;
				returnText.Color = Color.Black;
			};
			fadeInPlayer.Pause();

			col = new ColorCurve();
			col.AddColorKey(Color.White, 0f);
			col.AddColorKey(Color.TransparentWhite, 1500f);

			fadeOutPlayer = new ColorCurvePlayer(col);
			fadeOutPlayer.Pause();
		}

		/// <summary>
		/// Requires at least one chapter, since chapterIndex[0] is read. Any pending removal and
		/// fade-out are reset and paused first, so a Hide still in progress cannot remove the
		/// screen after it is reopened.
		/// </summary>
		public virtual void Show(System.Action screenHiddenAction)
		{
			screenHiddenEvent = screenHiddenAction;

			removeFromWorldTimer.Reset();
			removeFromWorldTimer.Pause();

			fadeOutPlayer.Reset();
			fadeOutPlayer.Pause();

			isInputEnabled = false;
			currentIndex = 0;
			currentChapter = chapters[chapterIndex[0]];
			currentChapter.Validate();
			// The viewer-level PageForward opens the first page; if the first chapter yields no
			// page, it moves on to the next chapter.
			PageForward();

			parchment.Show();

			fadeInPlayer.Reset();
			fadeInPlayer.Play();

			// Input stays off until this timer fires.
			enableInputTimer.Reset();
			enableInputTimer.Resume();
		}

		/// <summary>
		/// Starts the removal timer and the fade-out together; each call restarts the timer from
		/// zero.
		/// </summary>
		public void Hide()
		{
			removeFromWorldTimer.Reset();
			removeFromWorldTimer.Resume();

			parchment.Hide();

			fadeOutPlayer.Reset();
			fadeOutPlayer.Play();
		}

		/// <summary>
		/// Returns false when chapters are locked or the current chapter is the last one; with 3
		/// chapters at index 2 nothing changes. Otherwise the next chapter is opened with
		/// PageForward.
		/// </summary>
		public bool ChapterForward()
		{
			if (isChapterLocked)
			{
				return false;
			}

			if (currentIndex + 1 < chapterIndex.Count)
			{
				currentIndex++;
				currentChapter = chapters[chapterIndex[currentIndex]];
				currentChapter.Validate();
				currentChapter.PageForward();

				return true;
			}

			return false;
		}

		/// <summary>
		/// Works in two steps. From any page but the first, it jumps to the chapter's first page
		/// and returns false, so UpdateInput plays no sound. Only from page 0 does it move to the
		/// previous chapter and return true.
		/// </summary>
		public bool ChapterBackward()
		{
			if (isChapterLocked)
			{
				return false;
			}

			if (currentChapter.CurrentPage != 0)
			{
				currentChapter.PageToFirst();
			}
			else if (currentIndex - 1 >= 0)
			{
				currentIndex--;
				currentChapter = chapters[chapterIndex[currentIndex]];
				currentChapter.Validate();
				currentChapter.PageForward();
				return true;
			}

			return false;
		}

		/// <summary>
		/// When the chapter has no next page, falls through to the next chapter; returns true if
		/// either one moved.
		/// </summary>
		public bool PageForward()
		{
			if (!currentChapter.PageForward())
			{
				if (ChapterForward())
				{
					return true;
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// When the chapter can't go back, tries the previous chapter and, if that moved, jumps to
		/// its last page so backward reading continues across the boundary.
		/// </summary>
		public bool PageBackward()
		{
			if (!currentChapter.PageBackward())
			{
				if (ChapterBackward())
				{
					currentChapter.PageToLast();
					return true;
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Does nothing while locked, so LockToChapter cannot move an already locked viewer; call
		/// UnlockChapter first. An unknown title throws from the dictionary lookup before
		/// currentIndex changes.
		/// </summary>
		public void SkipToChapter(string chapter)
		{
			if (isChapterLocked)
			{
				return;
			}

			currentChapter = chapters[chapter];
			currentChapter.Validate();
			currentChapter.PageForward();
			for (int i = 0; i < chapterIndex.Count; i++)
			{
				if (chapterIndex[i] == chapter)
				{
					currentIndex = i;
					break;
				}
			}
		}

		/// <summary>
		/// Moves to the chapter, then locks. The order matters because SkipToChapter is ignored
		/// once locked.
		/// </summary>
		public void LockToChapter(string chapter)
		{
			SkipToChapter(chapter);
			isChapterLocked = true;
		}

		public void UnlockChapter()
		{
			isChapterLocked = false;
		}

		/// <summary>
		/// Reads player one only, and only when input is enabled, the lock is not LockAll and the
		/// game window is active. Each button check is separate, so several presses in one frame
		/// can all act.
		/// </summary>
		private void UpdateInput(GameTime gameTime)
		{
			if (isInputEnabled && InputLockStatus != InputEnum.LockAll && Game.IsActive)
			{
				//Page forward: DPad right, left stick right or A.
				if (input.ButtonClicked(Buttons.DPadRight, PlayerIndex.One)
					|| input.ButtonClicked(Buttons.LeftThumbstickRight, PlayerIndex.One)
					|| input.ButtonClicked(Buttons.A, PlayerIndex.One))
				{
					if (PageForward())
					{
						sound.PlaySound("PageFlip");
					}
				}

				//Page backward: DPad left, left stick left or B.
				if (input.ButtonClicked(Buttons.DPadLeft, PlayerIndex.One)
					|| input.ButtonClicked(Buttons.LeftThumbstickLeft, PlayerIndex.One)
					|| input.ButtonClicked(Buttons.B, PlayerIndex.One))
				{
					if (PageBackward())
					{
						sound.PlaySound("PageFlip");
					}
				}

				//Chapter backward: Y.
				if (input.ButtonClicked(Buttons.Y, PlayerIndex.One))
				{
					if (ChapterBackward())
					{
						sound.PlaySound("PageFlip");
					}
				}

				//Chapter forward: X.
				if (input.ButtonClicked(Buttons.X, PlayerIndex.One))
				{
					if (ChapterForward())
					{
						sound.PlaySound("PageFlip");
					}
				}

				//The Back button hides the screen.
				if (InputLockStatus != InputEnum.LockBackButton && input.ButtonClicked(Buttons.Back, PlayerIndex.One))
				{
					Hide();
					isInputEnabled = false;
				}
			}
		}

		public override void Update(GameTime gameTime)
		{
			//Updates the four 'helper' classes.
			leftScript.Update(gameTime);
			rightScript.Update(gameTime);
			fadeInPlayer.Update(gameTime);
			fadeOutPlayer.Update(gameTime);

			leftArrow.Coords = new Vector2(leftScript.Evaluate(), leftArrow.Coords.Y);
			rightArrow.Coords = new Vector2(rightScript.Evaluate(), rightArrow.Coords.Y);

			// The fade color goes to every sprite, while texts take only its alpha through the
			// Color(Color, byte) constructor and keep their black RGB. The fade-out block runs
			// second, so its color wins if both players run.
			if (!fadeInPlayer.IsPaused)
			{
				leftArrow.Color = fadeInPlayer.GetColor();
				rightArrow.Color = leftArrow.Color;
				backButton.Color = rightArrow.Color;
				aButton.Color = rightArrow.Color;
				bButton.Color = rightArrow.Color;
				yButton.Color = rightArrow.Color;
				xButton.Color = rightArrow.Color;
				returnText.Color = new Color(returnText.Color, bButton.Color.A);
				returnText.Color = new Color(returnText.Color, bButton.Color.A);
				nextPageText.Color = new Color(nextPageText.Color, bButton.Color.A);
				previousPageText.Color = new Color(previousPageText.Color, bButton.Color.A);
				nextChapterText.Color = new Color(nextChapterText.Color, bButton.Color.A);
				previousChapterText.Color = new Color(previousChapterText.Color, bButton.Color.A);
			}

			if (!fadeOutPlayer.IsPaused)
			{
				leftArrow.Color = fadeOutPlayer.GetColor();
				rightArrow.Color = leftArrow.Color;
				backButton.Color = rightArrow.Color;
				aButton.Color = rightArrow.Color;
				bButton.Color = rightArrow.Color;
				yButton.Color = rightArrow.Color;
				xButton.Color = rightArrow.Color;
				returnText.Color = new Color(returnText.Color, bButton.Color.A);
				nextPageText.Color = new Color(nextPageText.Color, bButton.Color.A);
				previousPageText.Color = new Color(previousPageText.Color, bButton.Color.A);
				nextChapterText.Color = new Color(nextChapterText.Color, bButton.Color.A);
				previousChapterText.Color = new Color(previousChapterText.Color, bButton.Color.A);
			}

			// Input is read after this frame's colors are set.
			UpdateInput(gameTime);
			parchment.Update(gameTime);
			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			parchment.Draw(gameTime);

			// When unlocked, the arrows mark the ends of the whole book: left is hidden only on
			// the first page of the first chapter, right only on the last page of the last
			// chapter.
			if (!isChapterLocked)
			{
				if (!(currentIndex == 0 && currentChapter.CurrentPage == 0)) //Not on the very first page.
				{
					leftArrow.Draw(gameTime);
				}

				if (!(currentIndex == chapterIndex.Count - 1 &&
					currentChapter.CurrentPage == currentChapter.PageCount - 1)) //Not on the very last page.
				{
					rightArrow.Draw(gameTime);
				}
			}
			else
			{
				// When locked to one chapter, the arrows mark that chapter's first and last pages
				// instead.
				if (currentChapter.CurrentPage != 0)
				{
					leftArrow.Draw(gameTime);
				}

				if (currentChapter.CurrentPage != currentChapter.PageCount - 1)
				{
					rightArrow.Draw(gameTime);
				}
			}

			// Each flag is tested on its own, so DrawBack alone shows just Back and Return.
			if (CtrlDrawStatus != ControlDrawStatus.DrawNone)
			{
				if ((CtrlDrawStatus & ControlDrawStatus.DrawBack) == ControlDrawStatus.DrawBack)
				{
					backButton.Draw(gameTime);
					returnText.Draw(gameTime);
				}

				if ((CtrlDrawStatus & ControlDrawStatus.DrawNormal) == ControlDrawStatus.DrawNormal)
				{
					aButton.Draw(gameTime);
					bButton.Draw(gameTime);
					yButton.Draw(gameTime);
					xButton.Draw(gameTime);
					nextPageText.Draw(gameTime);
					previousPageText.Draw(gameTime);
					nextChapterText.Draw(gameTime);
					previousChapterText.Draw(gameTime);
				}
			}

			base.Draw(gameTime);
		}
	}
}
