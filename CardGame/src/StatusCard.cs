using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PixelBurst_Core;

namespace CardGame
{
	/// <summary>
	/// Base for cards that change a status; subclasses override apply and remove, which do nothing
	/// here.
	/// </summary>
	public class StatusCard : SpecialCard
	{
		protected StatusModifiedData statusModifier;
		
		//--------------------------

		public StatusCard (GameBoard _gameBoard, CardSuite suite) : base(_gameBoard, suite)
		{
				
		}// end of constructor
		
		//--------------------------

		public virtual void ApplyStatusModifier()
		{
			
		}// end of apply status modifier

		//--------------------------
		
		public virtual void RemoveStatusModifier()
		{
			
		}// end of remove status modifier
        
        //--------------------------

		public override void Update (GameTime gameTime)
		{
			base.Update (gameTime);
		}// end of update
		
		//--------------------------



        //--------------------------

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
		}// end of draw
		
	}// end of class
}
