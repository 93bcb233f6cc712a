/*
 * An explosion variant with no explosion texture, only the "BigExplosionDistort" refraction. It
 * adds a brightening sprite and a point light in the NorMap2D post effect. Its brighten curve
 * completes at 450, before both 500 fades, and that completion calls Hide.
 */
using PixelBurst_Core;
using static PixelBurst_Core.NorMap2D;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
	public class Lv2Explosion : BaseExplosion
	{
		Sprite brighten;
		ColorCurvePlayer brightenScript;

		PointLight light;

		public Lv2Explosion()
			: base(null, "BigExplosionDistort", 500, 500)
		{
			brighten = new Sprite();
			brighten.LoadTexture("Game/Brighten");
			brighten.Origin = new Vector2(brighten.Texture.Width / 2, brighten.Texture.Height / 2);
			brighten.Color = Color.TransparentWhite;

			// Starts transparent with zero attenuation; the brighten script drives it each
			// evaluation.
			light = new PointLight(Vector3.Zero, Color.TransparentWhite, Color.TransparentWhite, 0);

			SetUpScripts();
		}

		void SetUpScripts()
		{
			ColorCurve colorCurve = new ColorCurve();

			// Fades in to white by 100, then out to transparent by 450.
			colorCurve.AddColorKey(Color.TransparentWhite, 0);
			colorCurve.AddColorKey(Color.White, 100);
			colorCurve.AddColorKey(Color.TransparentWhite, 450);

			brightenScript = new ColorCurvePlayer(colorCurve);

			brightenScript.EvaluateAction = delegate
			{
				brighten.Color = brightenScript.GetColor();
				// Follows the spring-driven explosion scale at 85%.
				brighten.Scale = explosionSprite.Scale * 0.85f;

				light.DiffuseColor = brighten.Color;
				// For example, a scale of 1 on a 128-pixel-wide texture gives an attenuation of
				// 224.
				light.Attenuation = brighten.Scale.X * brighten.Texture.Width * 1.75f;
			};

			brightenScript.ScriptCompletedEvent += delegate
			{
				brightenScript.Reset();
				brightenScript.RemoveFromWorld();

				Hide();
			};
		}

		public override void Show(Vector2 coords, Vector2 size, float intensity)
		{
			brightenScript.Reset();
			brightenScript.Play();
			brightenScript.AddToLevel(0, 0);

			brighten.Coords = coords;

			light.DiffuseColor = Color.TransparentWhite;
			light.SpecularColor = Color.TransparentWhite;
			light.Pos = new Vector3(coords, 55);
			light.Attenuation = 0;

			// The light is registered before base.Show starts the fades, and Hide removes it.
			World.PostProcessEffects.GetEffect<NorMap2D>().AddPointLight(light);

			base.Show(coords, size, intensity);
		}

		public override void Hide()
		{
			brightenScript.Pause();
			brighten.Color = Color.TransparentWhite;

			World.PostProcessEffects.GetEffect<NorMap2D>().RemovePointLight(light);

			base.Hide();
		}

		/// <summary>
		/// Lets the caller draw the base explosion sprite separately from the brightening drawn in
		/// Draw.
		/// </summary>
		public void DrawExplosion(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

		public override void Draw(GameTime gameTime)
		{
			brighten.Draw(gameTime);
		}
	}
}
