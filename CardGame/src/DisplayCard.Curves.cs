using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
	public partial class DisplayCard
	{
		private void SetUpCurves()
		{
			ColorCurve cc = new ColorCurve();
			cc.AddColorKey(Color.TransparentWhite, 0);
			cc.AddColorKey(Color.White, 250);
			fadeInCurve = new ColorCurvePlayer(cc);
			fadeInCurve.ScriptCompletedEvent += () =>
			{
				// Paused so the colour is free for the transfer fade and the group fade-out.
				fadeInCurve.Pause();
				ResetColor();
			};
			fadeInCurve.Pause();

			cc = new ColorCurve();
			cc.AddColorKey(Color.White, 0);
			cc.AddColorKey(Color.TransparentWhite, 250);
			fadeOutCurve = new ColorCurvePlayer(cc);
			fadeOutCurve.ScriptCompletedEvent += () =>
			{
				fadeOutCurve.Pause();
				HideCard();
			};
			fadeOutCurve.Pause();

			cc = new ColorCurve();
			cc.AddColorKey(Color.White, 0);
			cc.AddColorKey(Color.White, 300);
			cc.AddColorKey(Color.TransparentWhite, 600);
			fadeOutTransferPlayer = new ColorCurvePlayer(cc);
			fadeOutTransferPlayer.EvaluateAction = ApplyTransferFadeColor;
			fadeOutTransferPlayer.ScriptCompletedEvent += RemoveTransferFade;
			fadeOutTransferPlayer.Pause();

			PBCurve pbc = new PBCurve();
			pbc.AddKey(new CurveKey(0, 0));
			pbc.AddKey(new CurveKey(350, 1));
			dropShadowFadeInCurve = new PBCurvePlayer(pbc);
			dropShadowFadeInCurve.EvaluateAction = UpdateDropShadowAlpha;
			dropShadowFadeInCurve.ScriptCompletedEvent += () => { dropShadowFadeInCurve.RemoveFromWorld(); };
			dropShadowFadeInCurve.Pause();

			// Shared by every card: each new card replaces it, like the spring.
			pbc = new PBCurve();
			pbc.AddKey(new CurveKey(0, 255));
			pbc.AddKey(new CurveKey(500, 0));
			curvePlayer = new PBCurvePlayer(pbc);
			curvePlayer.ScriptCompletedEvent += () =>
			{
				curvePlayer.Pause();
				curvePlayer.RemoveFromWorld();
			};
			curvePlayer.Pause();
			curvePlayer.RemoveFromWorld();

			// The flight ends on the sacred mantle, shrunk and turned a full circle. Key 0 and the
			// midpoint key are rewritten by AddToSacredMantle from the card's pose.
			Vector2 mantle = WorldProperties.DesiredResolution * new Vector2(0.82f, 0.25f);
			referenceScript = new MotionScript();
			referenceScript.AddKey(0, Vector2.Zero, 0, Vector2.One);
			referenceScript.AddKey(600, mantle, 360, new Vector2(0.25f));

			MotionScript script = new MotionScript();
			script.AddKey(0, Vector2.Zero, 0, Vector2.One);
			script.AddKey(300, Vector2.Zero, 0, Vector2.One);
			script.AddKey(600, mantle, 360, new Vector2(0.25f));
			transitionToMoneyBagPlayer = new MotionScriptPlayer(script);
			transitionToMoneyBagPlayer.ScriptCompletedEvent += () =>
			{
				transitionToMoneyBagPlayer.Pause();
				AddToSacredMantleAndHide();
			};
			transitionToMoneyBagPlayer.Pause();
		}
	}
}
