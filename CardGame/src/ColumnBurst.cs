/*
 * Plays a one-shot flash that sweeps along a card's column or row. A release shows and enables the
 * sprite, then restarts two curve players: one fades its colour in and out, the other grows its
 * scale from 1 to 2.5. When the scale curve completes, the sprite hides and disables itself until
 * the next release.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;

using PixelBurst_Core;

namespace CardGame
{
	public class ColumnBurst:Sprite
	{
		#region Fields
		ColorCurvePlayer colorScript;
		PBCurvePlayer scaleScript;
		#endregion
		#region Constructor
		public ColumnBurst():base()
		{
			this.Visible = false;
			this.Enabled = false;
			LoadTexture("Game/Col_Explosion_White");
			CenterOrigin();
			SetUpCurves();
		}

		private void SetUpCurves()
		{
			ColorCurve curve = new ColorCurve();

			curve.AddColorKey(Color.TransparentWhite, 0f);
			curve.AddColorKey(Color.White, 150f);
			// Transparent at 0, full white at 150, transparent again at 450, ending together with
			// the 450-unit scale curve.
			curve.AddColorKey(Color.TransparentWhite, 450f);

			colorScript = new ColorCurvePlayer(curve);
			
			colorScript.Pause();
			
			colorScript.EvaluateAction = () =>
			{
				this.Color = colorScript.GetColor();
			};

			colorScript.ScriptCompletedEvent += () =>
			{
				colorScript.RemoveFromWorld();
			};

			//setup scaling curve
			PBCurve scaleCurve = new PBCurve();
			scaleCurve.AddKey(new CurveKey(0f, 1f));
			scaleCurve.AddKey(new CurveKey(450f, 2.5f));

			scaleScript = new PBCurvePlayer(scaleCurve);

			scaleScript.EvaluateAction = () =>
			{
				Scale = new Vector2(scaleScript.Evaluate());
			};

			scaleScript.ScriptCompletedEvent += () =>
			{
				scaleScript.RemoveFromWorld();
				this.Visible = false;
				this.Enabled = false;
			};


		}
		#endregion
		#region Methods

		/// <summary>
		/// Releases column burst in it's ready state...
		/// </summary>
		public void ReleaseCol(Card card)
		{
			this.Rotation = 0f;
			this.Enabled = true;
			this.Visible = true;
			// Centred horizontally on the card at the top edge; the row variant overrides this
			// after rotating.
			this.Coords = new Vector2(card.Coords.X, 0f);

			//start color
			this.color = Color.TransparentWhite;
			colorScript.Reset();
			colorScript.Play();
			colorScript.AddToLevel(); //beginning color

			scaleScript.Reset();
			scaleScript.Play();
			scaleScript.AddToLevel(); //beginning scale
		}

		/// <summary>
		/// Releases row burst in it's ready state...
		/// </summary>
		public void ReleaseRow(Card card)
		{
			ReleaseCol(card);
			// Reuses the column setup, then turns the sprite sideways and moves it to the left
			// edge at the card's height.
			Rotate(90f); //rotate 90 degrees...
			Coords = new Vector2(0f, card.Coords.Y);
		}

		public override void Update(GameTime gameTime)
		{
			//stretching sprite to screen height
			if (Enabled)
			{
				// The vertical scale is multiplied by the screen height, stretching the texture
				// across the screen along its long axis while the horizontal factor is kept.
				Scale = new Vector2(1f * this.Scale.X, WorldProperties.ScreenHeight * this.Scale.Y);
				base.Update(gameTime);
			}
		}

		public override void Draw(GameTime gameTime)
		{
			if (Visible)
				base.Draw(gameTime);
		}

		#endregion
	}

}
