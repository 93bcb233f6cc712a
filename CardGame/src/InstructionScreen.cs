/*
 * Extends the chapter viewer with chapters that depend on game progress. The constructor loads one
 * chapter per special card suite and a forbidden-card chapter. Each Show first runs the base
 * reset, then appends newly unlocked suite chapters and inserts the forbidden chapter after
 * "Controls".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PixelBurst_Core;
using Microsoft.Xna.Framework.Content;
using IntermediateStructs;

namespace CardGame
{
	class InstructionScreen : InstructionViewer
	{
		InstructionsChapter forbiddenCardChapter;
		InstructionsChapter[] unlockedCardChapters;

		List<int> unlockedList;
		bool isForbiddenAdded;

		public InstructionScreen()
			: base("InstructionsDta//InstructionsChapters")
		{
			unlockedList = new List<int>();

			// The base constructor has already run here, so TutParchment exists for Convert.
			Struct_Intermediate_Instructions_Chapter[] intermediaryChapters =
				Game.Content.Load<Struct_Intermediate_Instructions_Chapter[]>("InstructionsDta//Instructions_UnlockedScreens");
			unlockedCardChapters = new InstructionsChapter[intermediaryChapters.Length];
			for (int i = 0; i < intermediaryChapters.Length; i++)
			{
				unlockedCardChapters[i] = InstructionsChapter.Convert(TutParchment, intermediaryChapters[i]);
			}

			Struct_Intermediate_Instructions_Chapter[] intermediary =
				Game.Content.Load<Struct_Intermediate_Instructions_Chapter[]>("InstructionsDta//Instructions_ForbiddenParchment");
			// Only the first entry of this asset is used.
			forbiddenCardChapter = InstructionsChapter.Convert(TutParchment, intermediary[0]);
		}

		public override void Show(Action screenHiddenAction)
		{
			base.Show(screenHiddenAction);

			// Suites 4 to 9 map to unlockedCardChapters 0 to 5, so suite 6 opens index 2.
			// unlockedList stops a chapter from being added twice, which Dictionary.Add would
			// reject with an exception.
			for (int i = 4; i <= 9; i++)
			{
				if (!unlockedList.Contains(i) && UnlockedCardManager.IsCardUnlocked((Card.CardSuite)i))
				{
					unlockedList.Add(i);
					AddChapter(unlockedCardChapters[i - 4]);
				}
			}

			if (unlockedList.Count > 0)
			{
				RemoveChapter("SpecialCardsLocked");
			}

			// The flag matters because a second AddChapter with the same title would throw.
			if (!isForbiddenAdded)
			{
				if (StoryLineManager.GetMaxUnlockedScreen >= 0
					|| StoryLineManager.HasEncounteredUnlockedCard)
				{
					AddChapter(forbiddenCardChapter, "Controls");
					isForbiddenAdded = true;
				}
			}
		}
	}
}
