/*
 * Shows an energy sprite that orbits a center point while spinning and trailing additive
 * particles. Show sets the center and starting angle, then fades the sprite and trail in; Hide
 * fades them out. Each fade player writes its color into both the trail and the sprite, so the two
 * always fade together, and it removes itself when done. Update advances the orbit angle, places
 * the sprite on the circle and moves the particle emitter and its bounds onto the sprite.
 */
using System;
using Microsoft.Xna.Framework;
using PixelBurst_Core;

namespace CardGame
{
	public class ShieldEnergy : PBComponent
	{
		const float rotationSpeed = 1.8316667f;
		const float radius = 40f;
		/// <summary>
		/// Degrees per second along the orbit, so one lap takes 360 / 135, about 2.67 seconds;
		/// rotationSpeed is in radians per second of spin.
		/// </summary>
		const float directionSpeed = 135f;

		float direction;
		Vector2 center;

		Sprite twirl;
		DynamicParticleSystem particleTrail;

		ColorCurvePlayer fadeIn;
		ColorCurvePlayer fadeOut;

		public ShieldEnergy()
		{
			twirl = new Sprite();
			twirl.LoadTexture("Game/ShieldEnergy");
			twirl.CenterOrigin();
			twirl.Scale = new Vector2(.65f);

			var pParams = new ParticleParameters();

			pParams.startScale = new Vector2(1);
			pParams.scaleVariance = new Vector2(.2f);
			pParams.endScale = Vector2.Zero;

			pParams.lifeTime = 1600;
			pParams.lifetimeVariance = 375;

			pParams.rotationAmt = 3;
			pParams.rotationVariance = 5;

			pParams.Blending = ParticleParameters.BlendType.Additive;
			pParams.Texture = Game.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Game/ShieldParticle");
				pParams.startColor = new Microsoft.Xna.Framework.Graphics.Color(Microsoft.Xna.Framework.Graphics.Color.White, 255);
			pParams.endColor = Microsoft.Xna.Framework.Graphics.Color.TransparentWhite;
			pParams.speedVariance = 0.75f;
			pParams.startPosVariance = new Vector2(10);

			particleTrail = new DynamicParticleSystem(225, Vector2.Zero, -15, 15, 0, ref pParams, DynamicParticleSystem.Priority.High);
			// Emits without end; visibility is controlled only through the fade colors.
			particleTrail.IsInfinite = true;

			particleTrail.SetParticleBounds(new Microsoft.Xna.Framework.Rectangle(0, 0, 5, 5));

			SetUpColorCurves();
		}

		private void SetUpColorCurves()
		{
			var curve = new ColorCurve();
			curve.AddColorKey(Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, 0.0f);
			// Fades from transparent to white between curve times 0 and 1000; fadeOut below
			// reverses it.
			curve.AddColorKey(Microsoft.Xna.Framework.Graphics.Color.White, 1000f);

			fadeIn = new ColorCurvePlayer(curve);

			fadeIn.EvaluateAction = new Action(delegate()
				{
					particleTrail.Color = fadeIn.GetColor();
					this.twirl.Color = particleTrail.Color;
				});

			fadeIn.ScriptCompletedEvent += delegate()
			{
				fadeIn.RemoveFromWorld();
			};

			fadeIn.Pause();

			curve = new ColorCurve();
			curve.AddColorKey(Microsoft.Xna.Framework.Graphics.Color.White, 0.0f);
			curve.AddColorKey(Microsoft.Xna.Framework.Graphics.Color.TransparentWhite, 1000);

			fadeOut = new ColorCurvePlayer(curve);

			fadeOut.EvaluateAction = new Action(delegate()
				{
					particleTrail.Color = fadeOut.GetColor();
					this.twirl.Color = particleTrail.Color;
				});

			fadeOut.ScriptCompletedEvent += delegate()
			{
				fadeOut.RemoveFromWorld();
			};

			fadeOut.Pause();
		}

		public void Show(Vector2 center, float startingDirection)
		{
			// Starts transparent so the trail does not show at full color before the fade-in's
			// first evaluation.
			particleTrail.Color = Microsoft.Xna.Framework.Graphics.Color.TransparentWhite;

			fadeIn.Reset();
			fadeIn.Play();
			fadeIn.AddToLevel();

			this.center = center;
			twirl.Coords = center;
			direction = startingDirection;
		}

		public void Hide()
		{
			fadeOut.Reset();
			fadeOut.Play();
			fadeOut.AddToLevel();
		}


		public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
		{
			// Only the Milliseconds part of the elapsed time is used, converted to seconds.
			twirl.Rotation += rotationSpeed * (gameTime.ElapsedGameTime.Milliseconds / 1000f);

			direction += directionSpeed * (gameTime.ElapsedGameTime.Milliseconds / 1000f);

			// Wraps only once per frame, keeping the angle near 0 to 360.
			if (direction > 360)
			{
				direction -= 360;
			}

			float rads = MathHelper.ToRadians(direction);

			// Sin for X and cos for Y, so an angle of 0 places the sprite at +Y from the center
			// and 90 places it at +X.
			Vector2 dir = new Vector2((float)Math.Sin(rads), (float)Math.Cos(rads));

			twirl.Coords = center + dir * radius;

			twirl.Update(gameTime);

			particleTrail.Coords = twirl.Coords;
			// Bounds are a 5 by 5 rectangle whose corner is at the sprite, moved each frame with
			// it.
			particleTrail.SetParticleBounds(new Microsoft.Xna.Framework.Rectangle((int) twirl.Coords.X, (int) twirl.Coords.Y, 5, 5));

			particleTrail.Rotation = rads;

			particleTrail.Update(gameTime);

			base.Update(gameTime);
		}

		public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
		{
			// The trail is drawn first so the sprite is layered over it.
			particleTrail.Draw(gameTime);
			twirl.Draw(gameTime);

			base.Draw(gameTime);
		}
	}
}
