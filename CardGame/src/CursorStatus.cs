/*
 * Overlay sprites that sit on the cursor: each copies the cursor's coordinates every update and
 * pulses its scale from 1 to 0.85 and back over two seconds. PadLockStatus updates and draws only
 * while the cursor reports Locked.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpriteSheetRuntime;
using PixelBurst_Core;

namespace CardGame
{
    #region CursorStatus
    public class CursorStatus : Sprite
    {
        /// <summary>
        /// Static, so every status sprite reads the cursor most recently passed to any constructor.
        /// </summary>
        protected static Cursor parent;

        PBCurvePlayer scaleCurve;
        public CursorStatus(Cursor cursor, string textureName)
        {
            parent = cursor;
            SpriteSheet spriteSheet = Game.Content.Load<SpriteSheet>("GameSpriteSheet");
            Texture = spriteSheet.Texture;
            SourceRectangle = spriteSheet[textureName];

            Origin = new Vector2(SourceRectangle.Value.Width / 2, SourceRectangle.Value.Height / 2);

            // Starts on the cursor, then Update copies the cursor's position each frame.
            Coords = cursor.Coords;

            Spring spring = new Spring(0, .75f);

            PBCurve curve = new PBCurve();
            curve.AddKey(new CurveKey(0, 1));
            curve.AddKey(new CurveKey(1000, .85f));
            curve.AddKey(new CurveKey(2000, 1f));

            scaleCurve = new PBCurvePlayer(curve, spring);
            scaleCurve.PlayCount = -1;

            IsLayerIndependent = true;
            // Draw order 15500, which is above the cursor's 500.
            DrawOrder = 15500;

            AddToLevel(0, 0);
        }

        public override void Update(GameTime gameTime)
        {
            scaleCurve.Update(gameTime);
            Coords = parent.Coords;
            Scale = new Vector2(scaleCurve.Evaluate());
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    } 
    #endregion CursorStatus

    #region PadLockStatus
    public class PadLockStatus : CursorStatus
    {
        public PadLockStatus(Cursor cursor)
            : base(cursor, "PadLock")
        {

        }

        public override void Update(GameTime gameTime)
        {
            // While the cursor is not Locked, this overlay skips both its pulse and its position
            // update, and it draws nothing.
            if (parent.GetCursorStatusState != Cursor.CursorStatusState.Locked)
                return;

            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            if (parent.GetCursorStatusState != Cursor.CursorStatusState.Locked)
                return;

            base.Draw(gameTime);
        }
    } 
    #endregion PadLockStatus
}
