/*
 * Shows and animates one card beside the hand. AddToHand loads a card's texture, places it at
 * startLoc, fades it in and lets a spring pull it toward displayLoc. CancelFromHand fades it out
 * while springing it sideways toward endLoc. AddToSacredMantle instead builds a motion path from
 * the card's current pose and runs a transition player. While that player runs, its pan, scale and
 * rotation replace the spring motion in Update. Each frame, Update also picks the card's color
 * from whichever fade curves are running, makes the drop shadow follow the card, and makes the
 * chain sprites follow it when chained.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using System;
using PixelBurst_Core;

namespace CardGame
{
	public partial class DisplayCard : Sprite
	{
		public const int DEFAULT_DRAW_ORDER = 350;
		
		private Card card = null;
		Random random = new Random();
		SpriteSheet sheet = PBComponent.Game.Content.Load<SpriteSheet>("GameSpriteSheet");
		MotionScript referenceScript;
		MotionScriptPlayer transitionToMoneyBagPlayer;
		ColorCurvePlayer fadeOutTransferPlayer;
		ColorCurvePlayer fadeInCurve, fadeOutCurve;
		PBCurvePlayer dropShadowFadeInCurve;

		/// <summary>
		/// Static, yet reassigned in every constructor, so all DisplayCards share the spring
		/// created by the most recent construction.
		/// </summary>
		static Spring spring;
		/// <summary>
		/// Two-slot buffer filled by spring.CalculateForce; only slot 0 is applied to the position
		/// in Update.
		/// </summary>
		Vector2[] springForces;
		Vector2 desiredLoc;
		float currentDropShadowAlpha;
		float desiredDropShadowAlpha;

		private float desiredRotation; //spring value for rotation
		/// <summary>
		/// startLoc and endLoc sit 35 pixels left and right of displayLoc, so cards slide in from
		/// the left and leave toward the right.
		/// </summary>
		readonly public Vector2 startLoc;
		readonly public Vector2 endLoc;
		readonly public Vector2 displayLoc;
		
		HandManager handManager;

		PBCurve rotationCurve;
		float rotationTime;

		bool isFinal;

		/// <summary>
		/// Shared by every DisplayCard, so one fade drives the alpha of all cards while it runs.
		/// </summary>
		public static PBCurvePlayer curvePlayer;
		float rotationOffset;

		Sprite dropShadow;
		Sprite chainBottom;
		Sprite chainTop;
		bool isChained = false;
		bool isParchment = false;
		
		public DisplayCard(HandManager handManager)
		{
			springForces = new Vector2[] { new Vector2(), new Vector2() };
			spring = new Spring(0, 3.15f);
			// The rest point is 85% across and 80% down the desired resolution; at 1280 by 720
			// that is (1088, 576), giving startLoc (1053, 576) and endLoc (1123, 576).
			desiredLoc = new Vector2(WorldProperties.DesiredResolution.X * 0.85f, (WorldProperties.DesiredResolution.Y * 0.8f));
			startLoc = desiredLoc - new Vector2(35, 0);
			endLoc = desiredLoc + new Vector2(35, 0);
			displayLoc = desiredLoc;
			rotationCurve = new PBCurve();
			// With XNA's CycleOffset, the curve repeats past its last key, shifted each cycle by
			// its end-minus-start value, so the ever-growing rotationTime keeps producing values.
			rotationCurve.PostLoop = CurveLoopType.CycleOffset;
			// Goes through this class's Rotation setter, which sets only the spring targets, not
			// the sprite's actual rotation.
			Rotation = 0;

		    dropShadow = new Sprite();
		    dropShadow.LoadTexture(@"Cards//Card_DropShadow");
			
			this.handManager = handManager;
			SetUpCurves();
		}

		/// <summary>
		/// Chain sprites start transparent; while chained, Update copies the card's Color onto them
		/// each frame so they fade together with the card.
		/// </summary>
		public void SetAsChained() {
		    isChained = true;
		    chainBottom = new Sprite();
		    chainBottom.Texture = sheet.Texture;
		    chainBottom.SourceRectangle = sheet["LockedCardBottom"];
		    chainBottom.CenterSourceRectOrigin();
		    chainBottom.Color = Color.TransparentWhite;
		    chainBottom.Scale = new Vector2(1.25f);
		    chainTop = new Sprite();
		    chainTop.Texture = sheet.Texture;
		    chainTop.SourceRectangle = sheet["LockedCardTop"];
		    chainTop.CenterSourceRectOrigin();
		    chainTop.Color = Color.TransparentWhite;
		    chainTop.Scale = new Vector2(1.25f);
		}

		/// <summary>
		/// Only clears the flag; the old chain sprites stay allocated, and calling SetAsChained
		/// again replaces them.
		/// </summary>
		public void RemoveChains() {
		    isChained = false;
		}

		public void SetAsParchment() {
		    isParchment = true;
		}
		public void UnsetAsParchment() {
		    isParchment = false;
		}

		public Microsoft.Xna.Framework.Vector2 Coords { set { desiredLoc = value; } }
		public Card GetCard { get { return card; } }
		public float Rotation { set { rotationOffset = value; desiredRotation = value; } }

		public void HideDropShadow() {
            desiredDropShadowAlpha = 0;
		}
		public void ShowDropShadow() {
            desiredDropShadowAlpha = 1;
		}
		
		public void AddToSacredMantle()
		{
			transitionToMoneyBagPlayer.Reset();
			// Key 0 of both scripts is seeded with the current position and rotation, converted to
			// degrees, so the path starts from wherever the spring left the card.
			transitionToMoneyBagPlayer.Script.PanPath.SetValue(0, base.Coords);
			transitionToMoneyBagPlayer.Script.RotationCurve.SetValue(0, MathHelper.ToDegrees(base.Rotation));

			referenceScript.PanPath.SetValue(0, base.Coords);
			referenceScript.RotationCurve.SetValue(0, MathHelper.ToDegrees(base.Rotation));

			// Samples referenceScript at half its timeline and writes that pose, shifted 65 pixels
			// right, into the player's script at the same time, bending the path's midpoint.
			float time = referenceScript.Timeline / 2f;

			Vector2 pan = referenceScript.GetPan(time) + new Vector2(65, 0);
			Vector2 scale = referenceScript.GetScale(time);
			float rotation = referenceScript.GetRotation(time);
			transitionToMoneyBagPlayer.Script.PanPath.SetValue(time, pan);
			transitionToMoneyBagPlayer.Script.ScalePath.SetValue(time, scale);
			transitionToMoneyBagPlayer.Script.RotationCurve.SetValue(time, rotation);

			// Re-centres the origin, which AddToHand had set at 75% height, so the scripted
			// rotation and scale pivot about the card's middle.
			Origin = new Vector2(SourceRectangle.Value.Width / 2, SourceRectangle.Value.Height / 2);
			dropShadow.CenterOrigin();

			fadeOutTransferPlayer.Reset();
			fadeOutTransferPlayer.Play();
			transitionToMoneyBagPlayer.Play();
			dropShadowFadeInCurve.RemoveFromWorld();
			desiredDropShadowAlpha = 0;
		}

		public void AddToHand(Card card)
		{
			this.card = card;

			this.texture = card.Texture;
			this.SourceRectangle = card.SourceRectangle;
			// A pivot low on the card makes the spring rotation swing the top; the drop shadow's
			// 72% origin roughly matches it.
			Origin = new Vector2(SourceRectangle.Value.Width / 2, SourceRectangle.Value.Height * 0.75f);
			Scale = new Vector2(1);
			Rotate(0);

			base.Coords = startLoc;
			Color = Color.TransparentWhite;
			isFinal = false;
			DrawOrder = DEFAULT_DRAW_ORDER;
			
		    dropShadow.Scale = new Vector2(0.98f);
		    dropShadow.Origin = new Vector2(dropShadow.Texture.Width / 2, dropShadow.Texture.Height * 0.72f);
		    dropShadow.Coords = base.Coords;
		    dropShadow.Rotation = 0;
		    dropShadow.Color = Color.TransparentBlack;

			// Pausing the transition player is what switches Update into spring-driven motion.
			transitionToMoneyBagPlayer.Reset();
            transitionToMoneyBagPlayer.Pause();
		    currentDropShadowAlpha = 0;
			desiredDropShadowAlpha = 0;
			dropShadowFadeInCurve.Reset();
			dropShadowFadeInCurve.Play();
			dropShadowFadeInCurve.AddToLevel(0, 0);
			fadeOutCurve.Pause();
			fadeInCurve.Reset();
			fadeInCurve.Play();
			// Set after the card is placed at startLoc, so the spring slides it to displayLoc
			// while fadeInCurve raises its alpha.
			desiredLoc = displayLoc;
			AddToLevel(0,0);
		}

		public void RemoveFromHand()
		{
			RemoveFromWorld();
		}

		public void CancelFromHand() {
			fadeInCurve.Pause();
			fadeOutCurve.Reset();
			fadeOutCurve.Play();
			desiredLoc = endLoc;
			// Keeps the current height so the exit moves only horizontally.
			desiredLoc.Y = base.Coords.Y;
			dropShadowFadeInCurve.RemoveFromWorld();
			desiredDropShadowAlpha = 0;
		}
		
		public void MarkAsFinal()
		{
			isFinal = true;
		}

		private void HideCard()
		{
			RemoveFromWorld();
		}

		private void AddToSacredMantleAndHide()
		{
			handManager.gameScreen.GetElementManager.AddCardValueToHarmonyChain(card);
			HideCard();
			// Clears isFinal after finalizing, so a reused card does not finalize the score twice.
			if (isFinal)
			{
				handManager.gameScreen.GetElementManager.FinalizeScore();
				isFinal = false;
			}
		}

		public void Translate(Vector2 amt)
		{
			desiredLoc += amt;
		}

		public void FadeOut()
		{
			// Because curvePlayer is shared, the IsInWorld check stops every card from restarting
			// a fade that is already running.
			if (!curvePlayer.IsInWorld)
			{
				curvePlayer.Reset();
				curvePlayer.Play();
				curvePlayer.AddToLevel(0, 0);
			}
		}

		public override void Update(GameTime gameTime)
		{
			// Returns before base.Update as well, so the card and its helpers freeze completely.
			if (handManager.gameScreen.GetGameState == GameScreen.GameState.Paused) {
				return;
			}
			// Milliseconds is the 0–999 millisecond component of the elapsed TimeSpan, used here
			// as the frame time.
			fadeInCurve.Update((float)gameTime.ElapsedGameTime.Milliseconds);
			fadeOutCurve.Update((float)gameTime.ElapsedGameTime.Milliseconds);
			transitionToMoneyBagPlayer.Update((float)gameTime.ElapsedGameTime.Milliseconds);
			fadeOutTransferPlayer.Update(gameTime);

			//pan is set by the motion script unless the transition player is paused, that means we are in the hand
			if (transitionToMoneyBagPlayer.IsPaused)
			{
				//update the springforce. Also need to divide by elapsed milliseconds to get it as a percentage amount
				spring.CalculateForce(base.Coords, desiredLoc, ref springForces);
				// Dividing by frame time scales the force; a force of 20 over a 16 ms frame moves
				// the card 1.25 pixels.
				base.Coords = base.Coords + springForces[0] / (float)gameTime.ElapsedGameTime.Milliseconds;
				
				base.Rotation = base.Rotation + spring.CalculateForce(base.Rotation, desiredRotation).X / gameTime.ElapsedGameTime.Milliseconds;
				rotationTime += gameTime.ElapsedGameTime.Milliseconds;
				// The target rotation follows the looping curve plus the offset set through
				// Rotation.
				desiredRotation = rotationCurve.Evaluate(rotationTime) + rotationOffset;
			}
			else
			{ //otherwise the transition player is running and these have priority
				base.Coords = transitionToMoneyBagPlayer.GetPan();
				Scale = transitionToMoneyBagPlayer.GetScale();
				Rotate(transitionToMoneyBagPlayer.GetRotation());
			}

			//color takes priority above all else
			if (!fadeInCurve.IsPaused)
			{
				Color = fadeInCurve.GetColor();
			}
			if (!fadeOutCurve.IsPaused)
			{
				Color = fadeOutCurve.GetColor();
			}
			if (!curvePlayer.IsPaused)
			{
				Color = new Color(Color.White, (byte)curvePlayer.Evaluate());
			}

            // The same spring eases shadow alpha toward its target, so ShowDropShadow and
            // HideDropShadow fade instead of snapping.
            currentDropShadowAlpha += spring.CalculateForce(currentDropShadowAlpha, desiredDropShadowAlpha).X / gameTime.ms();
		    dropShadow.Rotation = base.Rotation;
		    dropShadow.Coords = base.Coords;
		    dropShadow.Color = new Color(dropShadow.Color, currentDropShadowAlpha);
		    // Kept 0.02 smaller than the card so its edges stay hidden under it.
		    dropShadow.Scale = this.Scale - new Vector2(0.02f);

	        if (isChained) {
	            chainBottom.Color = Color;
	            chainTop.Color = Color;
	            // The bottom chain is offset by (5, 18) from the card, while the top chain sits
	            // exactly on it.
	            chainBottom.Coords = base.Coords + new Vector2(5, 18);
	            chainTop.Coords = base.Coords;
	            chainBottom.Rotation = base.Rotation;
	            chainTop.Rotation = base.Rotation;
	            chainTop.Origin = Origin;
	            chainBottom.Origin = Origin;
	        }
			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
		    // Layering is bottom chain, then drop shadow (only when neither chained nor
		    // parchment), then the card, then the top chain on top.
		    if (isChained) {
		        chainBottom.Draw(gameTime);
		    }
		    if (!isChained && !isParchment) {
		        dropShadow.Draw(gameTime);
		    }

			base.Draw(gameTime);

		    if (isChained) {
		        chainTop.Draw(gameTime);
		    }
		}

		private void ResetColor()
		{
			Color = Color.White;
		}

		private void UpdateDropShadowAlpha()
		{
			desiredDropShadowAlpha = dropShadowFadeInCurve.Evaluate();
		}

		private void ApplyTransferFadeColor()
		{
			Color = fadeOutTransferPlayer.GetColor();
		}

		private void RemoveTransferFade()
		{
			fadeOutTransferPlayer.RemoveFromWorld();
		}
	}
}
