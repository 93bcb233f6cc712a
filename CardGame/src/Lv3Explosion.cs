/*
 * Plays a level-three explosion: two swirl sprites spinning in opposite directions and a glow
 * sprite, layered on the base class's refraction effect. Show places all three at a point, starts
 * a shared fade and registers the swirls with the refract list. Update drives their color, spin
 * and growth from elapsed time, and Hide undoes each of these steps so the object can be shown
 * again. Draw covers only the three sprites, while DrawExplosion draws the base.
 */
using PixelBurst_Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CardGame
{
    public class Lv3Explosion : BaseExplosion
    {
        #region Fields

        private Sprite explosion;
        private Sprite whirly1;
        private Sprite whirly2;

        private ColorCurvePlayer fade;

        /// <summary>
        /// Spin rate: rot grows by this amount for each second of elapsed time.
        /// </summary>
        private float whirlDegrees = 180;

        private float time = 0;

        #endregion

        public Lv3Explosion() : base(null, "ExplosionLv3_Refract", 300, 500)
        {
            desiredScale = new Vector2(2.75f);

            Visible = false;
            Enabled = false;

            whirly1 = new Sprite();
            whirly1.Texture = Game.Content.Load<Texture2D>("Game/SwirlExplosion");
            whirly1.Origin = new Vector2(whirly1.Texture.Width / 2, whirly1.Texture.Height / 2);
            whirly1.Scale = Vector2.Zero;
            whirly1.Color = Color.TransparentWhite;

            // The clone copies the texture, origin, zero scale and transparent color, so both
            // swirls start out identical.
            whirly2 = (Sprite)whirly1.Clone();

            explosion = new Sprite();
            explosion.LoadTexture("Game/ExplosionLv3_Glow");
            explosion.CenterOrigin();
            explosion.Scale = Vector2.Zero;

            SetUpCurves();
        }

        private void SetUpCurves()
        {
            // Alpha rises from 0 to full over 150 ms and falls back to 0 by 350 ms.
            ColorCurve c = new ColorCurve();
            c.AddColorKey(Color.TransparentWhite, 0);
            c.AddColorKey(new Color(255, 255, 255, 255), 150);
            c.AddColorKey(Color.TransparentWhite, 350);

            fade = new ColorCurvePlayer(c);
            // Stays paused until Show, so Update does not advance the fade before the explosion
            // appears.
            fade.Pause();
        }

        public override void Show(Vector2 coords, Vector2 size, float intensity)
        {
            time = 0;

            Visible = true;
            Enabled = true;

            whirly1.Coords = coords;
            whirly2.Coords = coords;
            explosion.Coords = coords;

            fade.Reset();
            fade.Play();

            // These must be matched by the RemoveRefractSprite calls in Hide, or the swirls stay
            // in the refract list.
            refract.AddRefractSprite(whirly1);
            refract.AddRefractSprite(whirly2);

            base.Show(coords, size, intensity);
        }

        public override void Hide()
        {
            Visible = false;
            Enabled = false;

            fade.Reset();
            fade.Pause();

            whirly1.Color = Color.TransparentWhite;
            whirly2.Color = Color.TransparentWhite;
            explosion.Color = Color.TransparentWhite;

            // Zero scale and transparent color make the next Show start from nothing.
            whirly1.Scale = Vector2.Zero;
            whirly2.Scale = Vector2.Zero;
            explosion.Scale = Vector2.Zero;

            refract.RemoveRefractSprite(whirly1);
            refract.RemoveRefractSprite(whirly2);

            base.Hide();
        }

        public override void Update(GameTime gameTime)
        {
            fade.Update((float)gameTime.ElapsedGameTime.Milliseconds);
            // Milliseconds is only the millisecond part of the frame time, from 0 to 999.
            time += gameTime.ElapsedGameTime.Milliseconds;

            whirly1.Color = fade.GetColor();
            whirly2.Color = whirly1.Color;
            explosion.Color = whirly1.Color;

            // At 500 ms, rot = 180 × 0.5 = 90; whirly2 gets the negated value.
            float rot = whirlDegrees * (time / 1000);
            whirly1.Rotate(rot);
            whirly2.Rotate(-rot);

            // Reaches desiredScale / 2 = 1.375 at 350 ms (0.6875 at 175 ms); Vector2.Lerp does not
            // clamp, so the scale keeps growing past 350 ms. whirly2 is always half the size of
            // whirly1.
            whirly1.Scale = Vector2.Lerp(Vector2.Zero, desiredScale / 2, time / 350);
            whirly2.Scale = whirly1.Scale / 2;
            // The glow follows whatever scale the base class gives its refract sprite.
            explosion.Scale = refractSprite.Scale;

            whirly1.Update(gameTime);
            whirly2.Update(gameTime);
            explosion.Update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// Draws the base explosion separately, so the caller chooses its layer relative to Draw.
        /// </summary>
        public void DrawExplosion(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            whirly1.Draw(gameTime);
            whirly2.Draw(gameTime);
            explosion.Draw(gameTime);
        }
    }
}
