/*
 * The largest explosion tier. The base effect is built from the "ExplosionLv3" and
 * "BigExplosionDistort" assets, and an extra glow sprite copies the refraction sprite's scale and
 * the base fade color. Update pushes the refraction scale toward 2.75 with a spring before the
 * base update runs. Draw renders the glow in its own additive batch before the base drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using PixelBurst_Core;

namespace CardGame
{
    public class Lv4Explosion : BaseExplosion
    {
        Sprite explosion;
        public Lv4Explosion() :
            base("ExplosionLv3", "BigExplosionDistort", 500, 500)
        {    
            desiredScale = new Vector2(2.75f);
            // The effect starts hidden and disabled, and stays that way until Show is called.
            Visible = false;
            Enabled = false;

            explosion = new Sprite();
            explosion.LoadTexture("Game/ExplosionLv3_Glow");
            explosion.CenterOrigin();
            explosion.Scale = Vector2.Zero;
        }
        public override void Show(Vector2 coords, Vector2 size, float intensity)
        {
            explosion.Coords = coords;

            base.Show(coords, size, intensity);
        }
        public override void Hide()
        {
            Visible = false;
            Enabled = false;
            // Hide clears the glow to transparent and zero scale, so the next Show starts from
            // nothing.
            explosion.Color = Color.TransparentWhite;
            explosion.Scale = Vector2.Zero;
            base.Hide();
        }

        public override void Update(GameTime gameTime)
        {
            explosion.Color = explosionFadeOut.GetColor();
            // The glow reads the refraction scale before this frame's spring step, so it lags one
            // frame behind.
            explosion.Scale = refractSprite.Scale;

            spring.CalculateForce(refractSprite.Scale, desiredScale, ref springForces);
            // The force is divided by 6 and by the frame's elapsed milliseconds: at 16 ms, a force
            // component of 96 adds 1 to the scale.
            refractSprite.Scale += springForces[0] / 6 / (float)gameTime.ElapsedGameTime.Milliseconds;
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            Set3D();
            spriteBatch.Begin(SpriteBlendMode.Additive);
            explosion.Draw(gameTime);
            spriteBatch.End();
            Unset3D();
            base.Draw(gameTime);
        }
    }
}
