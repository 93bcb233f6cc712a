/*
 * Draws one of three randomly chosen ray textures as a sprite that follows a component's
 * coordinates and spins at a random rate. Show fades it in with one color curve player, and Hide
 * fades it out with another. Show must be called before Update, because Update reads the parent's
 * coordinates.
 */
using System;
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class GodRay : Sprite
    {
        /// <summary>
        /// Shared by every ray, so the texture, start angle, speed and fade lengths differ between
        /// instances.
        /// </summary>
        static Random random = new Random();

        public float RotationSpeed { get; set; }

        ColorCurvePlayer fadeIn;
        ColorCurvePlayer fadeOut;

        PBComponent parent;

        bool hidden;

        public GodRay(int minRotSpeed, int maxRotSpeed, float fadeTime)
        {
            int textureInt = random.Next(3);
            LoadTexture("Game/God Rays/God Rays " + textureInt);

            // Pivot at the left edge, halfway down, so the ray turns around its base.
            Origin = new Vector2(0, texture.Height / 2);

            Rotate(random.Next(360));
            // The upper bound is exclusive, so the defaults give 5 to 14 degrees per second.
            RotationSpeed = random.Next(minRotSpeed, maxRotSpeed);
            SetUpScripts(fadeTime);
        }

        public GodRay()
            :this(5, 15, 2000)
        {
        }

        void SetUpScripts(float fadeTime)
        {
            ColorCurve curve = new ColorCurve();
            curve.AddColorKey(Color.TransparentWhite, 0);
            // Fade length is fadeTime plus up to half of it again; with 2000 it is 2000 to 2999.
            curve.AddColorKey(Color.White, fadeTime + random.Next((int)(fadeTime / 2)));

            fadeIn = new ColorCurvePlayer(curve);
            fadeIn.EvaluateAction = () =>
            {
                // Once Hide sets hidden, a still-running fade-in stops writing color and cannot
                // override the fade-out.
                if (!hidden)
                    color = fadeIn.GetColor();
            };

            fadeIn.ScriptCompletedEvent += () =>
            {
                // Each player removes itself when finished, which is why Show and Hide add it to
                // the level again.
                fadeIn.RemoveFromWorld();
            };

            curve = new ColorCurve();
            curve.AddColorKey(Color.White, 0);
            curve.AddColorKey(Color.TransparentWhite, fadeTime + random.Next((int)(fadeTime / 2)));

            fadeOut = new ColorCurvePlayer(curve);
            fadeOut.EvaluateAction = () =>
            {
                color = fadeOut.GetColor();
            };

            fadeOut.ScriptCompletedEvent += () =>
            {
                fadeOut.RemoveFromWorld();
            };
        }

        public void Show(PBComponent component)
        {
            parent = component;
            Coords = component.Coords;
            hidden = false;

            color = Color.TransparentWhite;

            fadeIn.PlayRate = 1;
            fadeIn.Reset();
            fadeIn.Play();
            fadeIn.AddToLevel(0, 0);
        }

        public void Hide()
        {
            hidden = true;
            fadeOut.Reset();
            fadeOut.Play();
            fadeOut.AddToLevel(0, 0);
        }

        public override void Update(GameTime gameTime)
        {
            Coords = parent.Coords;
            // Converts degrees per second to radians for this frame, using only the Milliseconds
            // part of the elapsed time.
            Rotation += MathHelper.ToRadians(RotationSpeed) * (gameTime.ElapsedGameTime.Milliseconds / 1000f);

            base.Update(gameTime);
        }
    }
}
