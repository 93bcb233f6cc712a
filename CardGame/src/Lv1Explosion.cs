/*
 * A level-one explosion that adds a randomly rotated burst of line artwork to the base ring
 * effect. Show rotates the lines, restarts their fade curve and places them at the explosion
 * point. Update fades the lines over 400 and keeps their scale at 1.2 times the base explosion
 * sprite's scale. Draw renders only the lines, while DrawExplosion renders the base effect, so a
 * caller draws the two layers separately.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using PixelBurst_Core;

namespace CardGame
{
    public class Lv1Explosion : BaseExplosion
    {
        Sprite explosionLines;
        ColorCurvePlayer explosionLinesFadeOut;
        /// <summary>
        /// Static, so every instance draws its rotations from the same generator.
        /// </summary>
        static System.Random random = new System.Random();
        public Lv1Explosion() : 
            base("ExplosionRing", "ExplosionRing", 500, 500)
        {
            SpriteSheet spriteSheet = Game.Content.Load<SpriteSheet>("ExplosionParticleSpriteSheet");

            explosionLines = new Sprite();
            explosionLines.Texture = spriteSheet.Texture;
            explosionLines.SourceRectangle = spriteSheet["ExplosionLines2"];
            explosionLines.CenterSourceRectOrigin();
            
            SetUpCurves();
        }
        void SetUpCurves()
        {
            ColorCurve explosionLinesFade = new ColorCurve();
            // The lines start white at alpha 155 and reach full transparency at time 400.
            explosionLinesFade.AddColorKey(new Color(255, 255, 255, 155), 0);
            explosionLinesFade.AddColorKey(Color.TransparentWhite, 400);
            explosionLinesFadeOut = new ColorCurvePlayer(explosionLinesFade);
            // Paused right after creation so the fade stays at its first key until Show plays it.
            explosionLinesFadeOut.Pause();
        }

        public override void Show(Vector2 coords, Vector2 size, float intensity)
        {
            // A random whole number from 0 to 359 is passed to Rotate on every Show.
            explosionLines.Rotate(random.Next(0, 360));
            explosionLinesFadeOut.Reset();
            explosionLinesFadeOut.Play();

            explosionLines.Coords = coords;
            // The scale starts at zero; from the next Update on, it follows the base sprite's
            // scale.
            explosionLines.Scale = Vector2.Zero;
            base.Show(coords, size, intensity);
        }
        public override void Hide()
        {
            explosionLinesFadeOut.Pause();
            base.Hide();
        }
        public override void Update(GameTime gameTime)
        {
            explosionLinesFadeOut.Update(gameTime);

            explosionLines.Color = explosionLinesFadeOut.GetColor();
            // With a base sprite scale of 0.5, the lines are drawn at 0.6.
            explosionLines.Scale = explosionSprite.Scale * 1.2f;
            explosionLines.Update(gameTime);

            base.Update(gameTime);
        }

        public void DrawExplosion(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
        
        public override void Draw(GameTime gameTime)
        {
            explosionLines.Draw(gameTime);
        }
    }
}
