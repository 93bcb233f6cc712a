/*
 * Shows a glow sprite over a card that fades in and back out along a colour curve, copying the
 * card's position and rotation on each update. A paused curve player drives the fade through its
 * evaluate action. When the script completes, the player leaves the world and RemoveDelegate hands
 * the glow back, so RemoveDelegate must be set before the first release.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using PixelBurst_Core;
namespace CardGame
{
    public class BurstStateGlow : Sprite
    {
        public delegate void RemovedFromWorldDelegate(BurstStateGlow stateGlow);
        private Card parent;

        private ColorCurvePlayer fadeCurve;

        public RemovedFromWorldDelegate RemoveDelegate;

        public BurstStateGlow()
        {
            LoadTexture("Game/ExplosionLv2CardBrighten");
            CenterOrigin();

            Scale = new Vector2(0.525f);

            ColorCurve curve = new ColorCurve();
            curve.AddColorKey(Color.TransparentWhite, 0);
            // Alpha rises from 0 to 225 by time 300 and falls back to 0 at time 600, so the glow
            // is brightest in the middle of the curve.
            curve.AddColorKey(new Color(Color.White, 225), 300);
            curve.AddColorKey(Color.TransparentWhite, 300 * 2);

            fadeCurve = new ColorCurvePlayer(curve);
            fadeCurve.Pause();
            fadeCurve.EvaluateAction = () =>
                {
                    this.Color = fadeCurve.GetColor();
                };

            fadeCurve.ScriptCompletedEvent += () =>
                {
                    fadeCurve.RemoveFromWorld();
                    RemoveDelegate(this);
                };
        }

        public void Release(Card parent)
        {
            Color = Color.TransparentWhite;

            fadeCurve.PlayRate = 1f;
            fadeCurve.Reset();
            fadeCurve.Play();
            fadeCurve.AddToLevel(0, 0);

            this.parent = parent;
        }

        public void ReleaseAsExplosion(Card parent)
        {
            Color = Color.TransparentWhite;

            fadeCurve.PlayRate = 1f;
            fadeCurve.Reset();
            // If Timeline is the last key time of 600, playback starts at 200, part way up the
            // brightening, so the glow appears without the slow start.
            fadeCurve.Seek(fadeCurve.Timeline / 3.0f);
            fadeCurve.Play();
            fadeCurve.AddToLevel(0, 0);

            this.parent = parent;
        }

        public void ForceEnd()
        {
            // Unlike a completed fade, this does not call RemoveDelegate, so the owner has to
            // return the glow to its pool itself.
            parent = null;
            fadeCurve.Reset();
            fadeCurve.Pause();
            fadeCurve.RemoveFromWorld();
        }

        public void SpeedUp(float amt)
        {
            fadeCurve.PlayRate = amt;
        }
        public override void Update(GameTime gameTime)
        {
            Coords = parent.Coords;

            Rotation = parent.Rotation;
            base.Update(gameTime);
        }
    }
}
