/*
 * Keeps a static name-to-component registry for tutorial components, plus a component that fades a
 * "Press A to play" prompt in and out. The prompt fades in once the tutorial manager's active
 * chapter can advance. Hide fades it out and then calls HideCompleted. Each fade player is added
 * to the level only while it runs and is removed when it completes.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using PixelBurst_Core;

namespace CardGame
{
	public class TutorialComponentMapper
	{
		private static Dictionary<string, Tut_Component> mapper;

		static TutorialComponentMapper()
		{
			mapper = new Dictionary<string, Tut_Component>(10);
		}

		/// <summary>
		/// Dictionary.Add throws if the name is already mapped.
		/// </summary>
		public static void DefineMapping(string mapName, Tut_Component component)
		{
			mapper.Add(mapName, component);
		}

		/// <summary>
		/// Returns null when the name is not mapped, since TryGetValue leaves the default value.
		/// </summary>
		public static Tut_Component GetMapping(string mapName)
		{
			Tut_Component retVal;
			mapper.TryGetValue(mapName, out retVal);
			return retVal;
		}
	}

	public class PlayDidgeryComponent : Tut_Component
	{
		Text playGame;
		ColorCurvePlayer colorIn;
		ColorCurvePlayer colorOut;
		SpriteFont font;
		/// <summary>
		/// Keeps the fade-in from restarting on every frame once the chapter can advance.
		/// </summary>
		bool added;

		public PlayDidgeryComponent(TutorialManager2 tutManager)
			: base(tutManager)
		{
			font = GameFonts.GetFont("PrimerPrint_Regular");
			playGame = new Text("Press A to play", font, Vector2.Zero, Vector2.One, 0, Color.TransparentWhite);
			playGame.CenterOrigin();
			playGame.Coords = World.WorldProperties.GetPixelCoord(0.5f, 0.75f) - playGame.Origin;

			ColorCurve cc = new ColorCurve();
			cc.AddColorKey(Color.TransparentWhite, 0);
			cc.AddColorKey(Color.White, 500);
			colorIn = new ColorCurvePlayer(cc);
			// EvaluateAction copies the curve color into the prompt each time the player
			// evaluates.
			colorIn.EvaluateAction = UpdateColorIn;
			colorIn.ScriptCompletedEvent += () => { colorIn.RemoveFromWorld(); };
			colorIn.Pause();

			cc = new ColorCurve();
			cc.AddColorKey(Color.White, 0);
			cc.AddColorKey(Color.TransparentWhite, 500);
			colorOut = new ColorCurvePlayer(cc);
			colorOut.EvaluateAction = UpdateColorOut;
			colorOut.ScriptCompletedEvent += ColorOutCompleted;
			colorOut.Pause();
		}

		public override void Hide()
		{
			// The fade-in is stopped and removed first so it cannot keep writing its color over
			// the fade-out.
			colorIn.Reset(); colorIn.RemoveFromWorld();
			colorOut.Reset();
			colorOut.Play();
			colorOut.AddToLevel(0, 0);

			base.Hide();
		}

		public override void Update(GameTime gameTime)
		{
			if (tutorialManager.GetActiveChapter.CanAdvance() && !added)
			{
				colorIn.Reset();
				colorIn.Play();
				colorIn.AddToLevel(0, 0);
				added = true;
			}

			playGame.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			playGame.Draw(gameTime);
		}

		private void UpdateColorIn()
		{
			playGame.Color = colorIn.GetColor();
		}

		private void UpdateColorOut()
		{
			playGame.Color = colorOut.GetColor();
		}

		/// <summary>
		/// HideCompleted runs only after the fade-out finishes, not when Hide is called.
		/// </summary>
		private void ColorOutCompleted()
		{
			colorOut.RemoveFromWorld();
			HideCompleted();
		}
	}
}
