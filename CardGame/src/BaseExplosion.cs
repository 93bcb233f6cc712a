/*
 * A pooled explosion effect that stays hidden until Show places two sprites at a point, one drawn
 * directly and one handed to the shared Refract service. Each Update pulls both sprite scales from
 * zero toward the requested size through a spring. Two colour-curve players fade the sprites'
 * alpha, scaled by the shockwave intensity. When each player completes, it compares the two
 * Timeline values, so only one of the two completion handlers calls Hide. Hide unregisters the
 * refraction sprite and pauses the explosion fade.
 */
using PixelBurst_Core;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using SpriteSheetRuntime;

namespace CardGame
{
	public class BaseExplosion : PBComponent
	{
		/// <summary>
		/// Looked up from the game services by the first constructor and then shared by every
		/// instance.
		/// </summary>
		protected static Refract refract;

		/// <summary>
		/// Static and reassigned by every constructor, so all instances share one spring and one
		/// force buffer. Update reads only element 0.
		/// </summary>
		protected static Vector2[] springForces;
		protected static Spring spring;

		protected Vector2 desiredScale;
		
		/// <summary>
		/// A null sprite path leaves that sprite without a texture, but its origin is still
		/// centred.
		/// </summary>
		protected Sprite explosionSprite, refractSprite;

		protected ColorCurvePlayer explosionFadeOut, refractFadeOut;
		/// <summary>
		/// Clamped to 0..1 in Show and multiplied into each fade's alpha. For example, an alpha of
		/// 200 at intensity 0.5 gives 100.
		/// </summary>
		protected float shockwaveIntensity;

		public BaseExplosion(string explosionSpritePath, string refractSpritePath, float explosionTime, float refractTime)
		{
			// A high order runs and draws this effect after lower-ordered components.
			DrawOrder = 15000;
			UpdateOrder = 15000;

			SpriteSheet explosionSheet = Game.Content.Load<SpriteSheet>("ExplosionParticleSpriteSheet");

			if (refract == null)
			{
				refract = (Refract)Game.Services.GetService(typeof(Refract));
			}

			// Starts inactive; only Show turns updating and drawing on.
			Visible = false;
			Enabled = false;
	
			explosionSprite = new Sprite();
			if (explosionSpritePath != null)
			{
				explosionSprite.Texture = explosionSheet.Texture;
				explosionSprite.SourceRectangle = explosionSheet[explosionSpritePath];
			}
			explosionSprite.CenterSourceRectOrigin();

			refractSprite = new Sprite();
			if (refractSpritePath != null)
			{
				refractSprite.Texture = explosionSheet.Texture;
				refractSprite.SourceRectangle = explosionSheet.SourceRectangle(refractSpritePath);
			}
			refractSprite.CenterSourceRectOrigin();

			springForces = new Vector2[2];
			spring = new Spring(0, 0.95f);

			// Curves are built last because their delegates capture both sprites.
			SetUpCurves(explosionTime, refractTime);
		}

		void SetUpCurves(float explosionTime, float refractTime)
		{
			ColorCurve fadeOutCurve = new ColorCurve();
			fadeOutCurve.AddColorKey(Color.White, 0);
			fadeOutCurve.AddColorKey(Color.TransparentWhite, explosionTime);
			explosionFadeOut = new ColorCurvePlayer(fadeOutCurve);
			explosionFadeOut.Pause();
			explosionFadeOut.ScriptCompletedEvent += delegate
			{
				// Uses >= here but a strict > in the refraction handler, so a tie hides only from
				// this handler.
				if (explosionFadeOut.Timeline >= refractFadeOut.Timeline)
					Hide();
				
				explosionFadeOut.RemoveFromWorld();
			};
			explosionFadeOut.EvaluateAction = delegate
			{
				explosionSprite.Color = new Color(explosionSprite.Color, (byte)((float)explosionFadeOut.GetAlpha() * shockwaveIntensity));
			};


			fadeOutCurve = new ColorCurve();
			fadeOutCurve.AddColorKey(Color.White, 0);
			fadeOutCurve.AddColorKey(Color.TransparentWhite, refractTime);
			refractFadeOut = new ColorCurvePlayer(fadeOutCurve);
			refractFadeOut.Pause();
			refractFadeOut.ScriptCompletedEvent += delegate 
			{
				if (refractFadeOut.Timeline > explosionFadeOut.Timeline)
					Hide();

				refractFadeOut.RemoveFromWorld();
			};
			refractFadeOut.EvaluateAction = delegate
			{
				refractSprite.Color = new Color(refractSprite.Color, (byte)((float)refractFadeOut.GetAlpha() * shockwaveIntensity));
			};
		}

		public virtual void Show(Vector2 coords, Vector2 size, float intensity)
		{
			// Clamping keeps the alpha product within the byte range.
			intensity = MathHelper.Clamp(intensity, 0, 1);

			Visible = true;
			Enabled = true;

			desiredScale = size;

			// Both sprites start at zero scale and grow toward desiredScale through the spring in
			// Update.
			explosionSprite.Scale = Vector2.Zero;
			explosionSprite.Coords = coords;

			refractSprite.Scale = Vector2.Zero;
			refractSprite.Coords = coords;

			// Hide removes this sprite again.
			refract.AddRefractSprite(refractSprite);
			refractFadeOut.Reset();
			refractFadeOut.Play();
			refractFadeOut.AddToLevel(0, 0);

			shockwaveIntensity = intensity;

			explosionFadeOut.Reset();
			explosionFadeOut.Play();
			explosionFadeOut.AddToLevel(0, 0);
		}

		public virtual void Hide()
		{
			Visible = false;
			Enabled = false;

			refract.RemoveRefractSprite(refractSprite);
			explosionFadeOut.Pause();
		}

		public override void Update(GameTime gameTime)
		{
			spring.CalculateForce(explosionSprite.Scale, desiredScale, ref springForces);

			// The spring force is divided by the frame's elapsed milliseconds. At 16 ms, a force
			// of (32, 32) adds (2, 2) to the scale.
			explosionSprite.Scale += springForces[0] / gameTime.ElapsedGameTime.Milliseconds;
			explosionSprite.Update(gameTime);

			spring.CalculateForce(refractSprite.Scale, desiredScale, ref springForces);

			refractSprite.Scale += springForces[0] / gameTime.ElapsedGameTime.Milliseconds;
			refractSprite.Update(gameTime);

			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			// Only the explosion sprite is drawn here; the refraction sprite goes through the
			// Refract service.
			explosionSprite.Draw(gameTime);
		}
	}
}
