/*
 * Drives a two-emitter particle effect that gathers toward a card when its row or column is
 * charged. ReleaseCol or ReleaseRow adds the component to the level, resets both emitters to white
 * and unfreezes them. It then places their spawn areas on opposite sides of the card and gives
 * each an attractor at the card's coordinates. Hide freezes the emitters and plays a colour curve
 * that writes the same fading colour into both, so they fade together. Update and Draw forward to
 * both emitters.
 */
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using PixelBurst_Core;
using SpriteSheetRuntime;

namespace CardGame
{
	public class ChargeParticleSystem:PBComponent
	{
		#region Fields
		private ColorCurvePlayer fadeOutSystem;
		private DynamicParticleSystem system1;
		private DynamicParticleSystem system2;
		/// <summary>
		/// Static, so each new instance rebuilds and reassigns it; both emitters receive it by
		/// reference.
		/// </summary>
		private static ParticleParameters parameters;
		#endregion

		#region Constructor

		public ChargeParticleSystem():base()
		{
			DrawOrder = 650;
			UpdateOrder = 650;

			SpriteSheet sheet = Game.Content.Load<SpriteSheet>("ExplosionParticleSpriteSheet");

			ChargeParticleSystem.parameters = new ParticleParameters();

			parameters.startScale = Vector2.Zero;
			parameters.scaleVariance = new Vector2(0.75f);
			parameters.endScale = Vector2.One;
			parameters.lifeTime = 2500f;
			parameters.lifetimeVariance = 500f;
			parameters.rotationAmt = 1.5f;
			parameters.rotationVariance = 3.5f;
			parameters.Blending = ParticleParameters.BlendType.AdditiveOnBlack;
			parameters.Texture = sheet.Texture;
			parameters.useAsSpriteSheet = true;
			parameters.SourceRectangle = sheet["TinyExplosionParticle"];
			parameters.speed = 0f;
			parameters.speedVariance = 0f;
			parameters.startColor = Color.White;
			parameters.endColor = Color.White;
			// Both emitters are built from the same parameters; only the spawn bounds set at
			// release tell them apart.
			system1 = new DynamicParticleSystem(2175, Vector2.Zero, 0f, 360f, 0f, ref parameters, DynamicParticleSystem.Priority.Last);

			//set up second system
			system2 = new DynamicParticleSystem(2175, Vector2.Zero, 0f, 360f, 0f, ref parameters, DynamicParticleSystem.Priority.Last);

			SetUpCurves();
		}

		private void SetUpCurves()
		{
			ColorCurve curve = new ColorCurve();
			curve.AddColorKey(Color.White, 0f);
			// Fades from opaque white to transparent over 350 curve units; Hide is what starts it.
			curve.AddColorKey(Color.TransparentWhite, 350f);

			fadeOutSystem = new ColorCurvePlayer(curve);

			fadeOutSystem.EvaluateAction = () =>
			{
				system1.Color = fadeOutSystem.GetColor();
				system2.Color = system1.Color;
			};

			fadeOutSystem.ScriptCompletedEvent += () =>
			{
				fadeOutSystem.RemoveFromWorld();
			};

			// Paused after setup so nothing fades until Hide resets and plays it.
			fadeOutSystem.Pause();
		}
		#endregion

		#region Methods

		/// <summary>
		/// Releases explosion burst in it's ready state...
		/// </summary>
		public void ReleaseCol(Card card)
		{
			AddToLevel();
			
			//color reset
			system1.Color = Color.White;
			system2.Color = Color.White;
			
			// Pulls any running fade off the level so it cannot overwrite the white just set on
			// both emitters.
			fadeOutSystem.RemoveFromWorld();

			system1.UnFreeze();
			system2.UnFreeze();
			
			Vector2 cardCenter = card.Coords;
			// SourceRectangle.Value throws if the card has no source rectangle, so the card must
			// have one set.
			Vector2 halfSize = new Vector2(card.SourceRectangle.Value.Width, card.SourceRectangle.Value.Height) / 2f;

			// For a card at (400, 300) with a 100 by 150 source, halfSize is (50, 75), so the left
			// area starts at (250, 225) and the right one at (500, 225), each 50 wide and 200
			// tall.
			Rectangle spawnBoundsLeft = new Rectangle((int)(cardCenter.X - 150f),
															(int)(cardCenter.Y - halfSize.Y),
															50, 200);

			Rectangle spawnBoundsRight = new Rectangle((int)(cardCenter.X + 100f),
															(int)(cardCenter.Y - halfSize.Y),
															50, 200);

			system1.SetParticleBounds(spawnBoundsLeft);
			system2.SetParticleBounds(spawnBoundsRight);

			//add attractor at card position
			system1.AddAttractor(card.Coords, 400f, 55f);
			system2.AddAttractor(card.Coords, 400f, 55f);
		}

		/// <summary>
		/// Releases explosion burst in it's ready state...
		/// </summary>
		public void ReleaseRow(Card card)
		{
			AddToLevel();

			//color reset
			system1.Color = Color.White;
			system2.Color = Color.White;

			fadeOutSystem.RemoveFromWorld();

			system1.UnFreeze();
			system2.UnFreeze();

			Vector2 cardCenter = card.Coords;
			Vector2 halfSize = new Vector2(card.SourceRectangle.Value.Width, card.SourceRectangle.Value.Height) / 2f;

			// With the same card, the top area is at (300, 125) and the bottom at (300, 425), each
			// 100 by 50, sitting clear of the card's top and bottom edges.
			Rectangle SpawnBoundsTop = new Rectangle((int)(cardCenter.X - 100f),
															(int)(cardCenter.Y - halfSize.Y - 100f),
															100, 50);

			Rectangle SpawnBoundsBottom = new Rectangle((int)(cardCenter.X - 100f),
															(int)(cardCenter.Y + halfSize.Y + 50f),
															100, 50);

			system1.SetParticleBounds(SpawnBoundsTop);
			system2.SetParticleBounds(SpawnBoundsBottom);

			//add attractor at card position
			system1.AddAttractor(card.Coords, 400f, 55f);
			system2.AddAttractor(card.Coords, 400f, 55f);
		}

		public void Hide()
		{
			// Freezing rather than removing keeps the emitters in place so a later release can
			// unfreeze them.
			system1.FreezeSystem();
			system2.FreezeSystem();
			fadeOutSystem.Reset();
			fadeOutSystem.Play();
			fadeOutSystem.AddToLevel();
		}

		#endregion
		#region Overriden methods

		public override void Update(GameTime gameTime)
		{
			system1.Update(gameTime);
			system2.Update(gameTime);
			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			Set3D();

			system1.Draw(gameTime);
			system2.Draw(gameTime);

			Unset3D();
			base.Draw(gameTime);
		}

		#endregion
	}
}
