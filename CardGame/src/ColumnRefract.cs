/*
 * Plays a short refraction burst when a board column or row is released: two mirror-image wave
 * sprites start 50 pixels either side of the line and are pulled apart by a spring toward targets
 * 640 pixels further out for a column or 360 for a row. While they move, a color curve fades them
 * from white to transparent and a scale curve grows them from 1.0 to 1.5. Both curves are reset,
 * played and added to the level on each release, and when the fade ends the waves are taken off
 * the shared Refract service.
 */
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class ColumnRefract : PBComponent
    {
        private PBCurvePlayer scaleCurve;
        private ColorCurvePlayer fadeCurve;

        private Sprite refractWaveRight;
        private Sprite refractWaveLeft;
        private Vector2 desiredPosLeft;
        private Vector2 desiredPosRight;
        private Spring spring;
        private Vector2[] springForces;

        /// <summary>
        /// Shared by every instance and reassigned from the game's service container in each
        /// constructor, so the Refract service has to be registered before the first ColumnRefract
        /// is built.
        /// </summary>
        private static Refract refract;

        public ColumnRefract()
        {
            refract = (Refract)PBComponent.Game.Services.GetService(typeof(Refract));

            refractWaveLeft = new Sprite();
            refractWaveLeft.LoadTexture("Game/Col_Explosion_Refract_Right");
            // The texture faces right, so the left wave mirrors it; the right wave is cloned from
            // this one after texture and origin are set and then has the mirroring cleared.
            refractWaveLeft.SpriteMirror = SpriteEffects.FlipHorizontally;
            // A centered origin makes the 90 degree row rotation and the scale curve pivot on the
            // middle of the wave.
            refractWaveLeft.Origin = new Vector2(refractWaveLeft.Texture.Width / 2, refractWaveLeft.Texture.Height / 2);

            refractWaveRight = (Sprite)refractWaveLeft.Clone();
            refractWaveRight.SpriteMirror = SpriteEffects.None;

            // Targets match the current coordinates until a release sets them, so Update has
            // nothing to pull toward before then.
            desiredPosLeft = refractWaveLeft.Coords;
            desiredPosRight = refractWaveRight.Coords;

            springForces = new Vector2[2];
            spring = new Spring(0, 2.75f);

            SetUpCurves();
        }

        private void SetUpCurves()
        {
            ColorCurve cc = new ColorCurve();
            cc.AddColorKey(Color.White, 0);
            cc.AddColorKey(Color.TransparentWhite, 400);

            fadeCurve = new ColorCurvePlayer(cc);
            // Both curves stay paused until a release calls Reset and Play.
            fadeCurve.Pause();

            fadeCurve.EvaluateAction = () =>
            {
                refractWaveLeft.Color = fadeCurve.GetColor();
                refractWaveRight.Color = fadeCurve.GetColor();
            };

            // The fade decides how long the effect lasts: when it ends, the waves leave the
            // refract service, while the scale curve only removes itself.
            fadeCurve.ScriptCompletedEvent += delegate
            {
                fadeCurve.RemoveFromWorld();
                Hide();
            };

            PBCurve pb = new PBCurve();
            pb.AddKey(new CurveKey(0, 1.0f));
            pb.AddKey(new CurveKey(400, 1.5f));

            scaleCurve = new PBCurvePlayer(pb);
            scaleCurve.Pause();
            scaleCurve.EvaluateAction = () =>
            {
                refractWaveLeft.Scale = new Vector2(scaleCurve.Evaluate());
                refractWaveRight.Scale = new Vector2(scaleCurve.Evaluate());
            };

            scaleCurve.ScriptCompletedEvent += delegate
            {
                scaleCurve.RemoveFromWorld();
            };
        }

        public void ReleaseCol(float xPos)
        {
            // Set back to zero because a row release turns these same sprites with Rotate(90).
            refractWaveLeft.Rotation = 0;
            refractWaveRight.Rotation = 0;

            fadeCurve.Reset();
            fadeCurve.Play();
            fadeCurve.AddToLevel(0, 0);

            scaleCurve.Reset();
            scaleCurve.Play();
            scaleCurve.AddToLevel(0, 0);

            // Example: ReleaseCol(300) puts the left wave at (250, centerY) with target (-390,
            // centerY) and the right wave at (350, centerY) with target (990, centerY).
            Vector2 centerPos = new Vector2(xPos, WorldProperties.ScreenCenter.Y);
            Vector2 desiredPositionOffset = new Vector2();
            desiredPositionOffset.X = 640;

            refractWaveLeft.Coords = centerPos - new Vector2(50, 0);
            refractWaveRight.Coords = centerPos + new Vector2(50, 0);
            desiredPosLeft = refractWaveLeft.Coords - desiredPositionOffset;
            desiredPosRight = refractWaveRight.Coords + desiredPositionOffset;

            // Registered here and removed again in Hide once the fade completes.
            refract.AddRefractSprite(refractWaveLeft);
            refract.AddRefractSprite(refractWaveRight);
        }

        public void ReleaseRow(float yPos)
        {
            refractWaveLeft.Rotate(90);
            refractWaveRight.Rotate(90);

            fadeCurve.Reset();
            fadeCurve.Play();
            fadeCurve.AddToLevel(0, 0);

            scaleCurve.Reset();
            scaleCurve.Play();
            scaleCurve.AddToLevel(0, 0);

            // Rows always burst around the screen center; the waves start 50 pixels above and
            // below it and are pulled 360 pixels further apart.
            Vector2 centerPos = new Vector2(WorldProperties.ScreenCenter.X, WorldProperties.ScreenCenter.Y);
            Vector2 desiredPositionOffset = new Vector2();
            desiredPositionOffset.Y = 360;

            refractWaveLeft.Coords = centerPos - new Vector2(0, 50);
            refractWaveRight.Coords = centerPos + new Vector2(0, 50);
            desiredPosLeft = refractWaveLeft.Coords - desiredPositionOffset;
            desiredPosRight = refractWaveRight.Coords + desiredPositionOffset;

            refract.AddRefractSprite(refractWaveLeft);
            refract.AddRefractSprite(refractWaveRight);
        }

        private void Hide()
        {
            refract.RemoveRefractSprite(refractWaveLeft);
            refract.RemoveRefractSprite(refractWaveRight);
        }

        public override void Update(GameTime gameTime)
        {
            // Each call overwrites the shared force array, so each wave's force is applied before
            // the next is computed; the force is divided by the frame's elapsed milliseconds.
            spring.CalculateForce(refractWaveLeft.Coords, desiredPosLeft, ref springForces);
            refractWaveLeft.Coords += springForces[0] / (float)gameTime.ElapsedGameTime.Milliseconds;

            spring.CalculateForce(refractWaveRight.Coords, desiredPosRight, ref springForces);
            refractWaveRight.Coords += springForces[0] / (float)gameTime.ElapsedGameTime.Milliseconds;
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
    }
}
