/*
 * Draws a glowing overlay and a ring of twenty spinning god rays on top of a card while it is
 * shown. Show starts a fade-in, gives each ray a random start angle and adds the component to the
 * level. Update then fades the shine, grows and turns the rays, and keeps everything on the card's
 * position. Hide starts a fade-out and hides the rays. When that fade-out finishes, HideShine
 * disables the component, resets its clock and removes it from the world, so Show and Hide can be
 * called in turn for the same card.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using PixelBurst_Core;

namespace CardGame
{
    public class Lv3Shine : PBComponent
    {
        /// <summary>
        /// The card whose position every ray and the shine copy each frame in Update.
        /// </summary>
        private Card parentCard;
        private Sprite shine;
        private GodRay[] godRays;
        private float[] defaultRotations;
        private ColorCurvePlayer fadeIn, fadeOut;
        /// <summary>
        /// Milliseconds counted since Show, excluding paused frames; it drives ray rotation and
        /// scale and returns to zero only in HideShine.
        /// </summary>
        private float time;
        /// <summary>
        /// Degrees of turn per second added on top of each ray's start rotation.
        /// </summary>
        private float godRayRotationAmt = 180f;

        public Lv3Shine(Card card)
        {
            Visible = false;
            Enabled = false;
            this.DrawOrder = 2500;
            parentCard = card;
            shine = new Sprite();
            shine.Texture = Game.Content.Load<Texture2D>("Game/ExplosionLv2CardBrighten");
            shine.Origin = new Vector2(shine.Texture.Width / 2, shine.Texture.Height / 2);
            shine.Color = Color.TransparentWhite;
            shine.Visible = false;
            shine.Enabled = false;
            godRays = new GodRay[20];
            // Holds each ray's random start rotation from Show, so Update can add the elapsed turn
            // to a fixed base instead of accumulating rotation frame by frame.
            this.defaultRotations = new float[this.godRays.Length];

            for (int c = 0; c < godRays.Length; c++)
            {
                this.godRays[c] = new GodRay(60, 80, 305);
            }

            SetUpCurves();
        }

        private void SetUpCurves()
        {
            ColorCurve fadeInCurveData = new ColorCurve();
            fadeInCurveData.AddColorKey(Color.TransparentWhite, 0);
            fadeInCurveData.AddColorKey(new Color(Color.White, (byte)255), 305);
            fadeIn = new ColorCurvePlayer(fadeInCurveData);
            fadeIn.Pause();

            fadeInCurveData = new ColorCurve();
            fadeInCurveData.AddColorKey(Color.White, 0);
            fadeInCurveData.AddColorKey(Color.TransparentWhite, 305);
            fadeOut = new ColorCurvePlayer(fadeInCurveData);
            fadeOut.Pause();
            // Completion of the fade-out is the only path in this class to HideShine.
            fadeOut.ScriptCompletedEvent += HideShine;
        }

        public void Show(PBComponent component)
        {
            this.Visible = true;
            this.Enabled = true;
            int counter = 0;
            foreach (var iGodRays in godRays)
            {
                iGodRays.Show(component);
                iGodRays.Rotate(random.Next(0, 360));              
                // The ray's rotation after the random turn is stored as its base for Update.
                this.defaultRotations[counter++] = iGodRays.Rotation;
            }

            // A fade-out still running from an earlier Hide is paused, so it stops overriding the
            // fade-in color in Update.
            fadeOut.Pause();
            fadeIn.Reset();
            fadeIn.Play();
            this.AddToLevel(0, 0);
        }

        public void Hide()
        {
            fadeOut.Reset();
            fadeOut.Play();
            foreach (var iGodRays in godRays)
            {
                iGodRays.Hide();
            }          
        }

        /// <summary>
        /// Runs when the fade-out curve completes; clearing time makes the next Show restart ray
        /// growth and rotation from zero.
        /// </summary>
        private void HideShine()
        {
            this.Visible = false;
            this.Enabled = false;
            this.shine.Color = Color.TransparentWhite;
            time = 0;
            fadeIn.Pause();
            RemoveFromWorld(); // so hide works properly!
        }

        public override void Update(GameTime gameTime)
        {
            // While the game is paused, nothing advances: curves, clock and ray motion all freeze
            // in place.
            if (Card.gameBoard.gameScreen.GetGameState == GameScreen.GameState.Paused)
            {
                return;
            }

            fadeIn.Update(gameTime.ElapsedGameTime.Milliseconds);
            fadeOut.Update(gameTime.ElapsedGameTime.Milliseconds);
            if (!fadeIn.IsPaused)
            {
                shine.Color = fadeIn.GetColor();
            }

            // This is checked after the fade-in, so while both curves are running the fade-out
            // color wins.
            if (!fadeOut.IsPaused)
            {
                shine.Color = fadeOut.GetColor();
            }

            time += gameTime.ElapsedGameTime.Milliseconds;
            // Example: at 500 ms this is 180 * 0.5 = 90 degrees, about 1.57 radians added to every
            // ray's start rotation.
            float rotationAmt = godRayRotationAmt * (time / 1000);
            rotationAmt = MathHelper.ToRadians(rotationAmt);
            // The amount stops at 1 after 200 ms; the resulting scale is set on every ray each
            // frame.
            float scale = MathHelper.Lerp(.35f, .5f, MathHelper.Clamp(time / 200, 0f, 1f));
            
            // Indexes defaultRotations in the same order Show filled it, so each ray keeps its own
            // start angle.
            int counter = 0;
            foreach(var iGodRay in godRays)
            {
                iGodRay.Scale = new Vector2(scale);
                iGodRay.Coords = parentCard.Coords;
                iGodRay.Rotation = defaultRotations[counter++] + rotationAmt;
            }

            shine.Coords = parentCard.Coords;
            shine.Scale = parentCard.Scale;

            shine.Update(gameTime);
            base.Update(gameTime);
        }

        private static Random random = new Random();

        public override void Draw(GameTime gameTime)
        {
            Set3D();
            // Additive blending with deferred sorting draws the shine first and the rays over it,
            // in call order.
            spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None);
            shine.Draw(gameTime);
            foreach(var iGodRay in this.godRays)
            {
                iGodRay.Draw(gameTime);
            }
            spriteBatch.End();
            Unset3D();
            base.Draw(gameTime);
        }

    }
}
