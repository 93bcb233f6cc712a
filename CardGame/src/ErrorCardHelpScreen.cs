/*
 * A help panel that shows wrapped text over a background image centered on the desired resolution,
 * fading both with a spring-driven alpha. Show resets the timer, targets full opacity and adds the
 * panel to the world. Update moves the alpha toward its target and starts hiding on a button click
 * once more than 100 of elapsed time has passed. It removes the panel once both the text and the
 * background reach zero alpha.
 */
using PixelBurst_Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    class ErrorCardHelpScreen : PBComponent
    {
        Sprite background;
        Text text;

        /// <summary>
        /// Shared by every instance; its force pulls currentAlpha toward desiredAlpha each frame.
        /// </summary>
        static Spring spring = new Spring(0f, 3.75f);
        float desiredAlpha;
        float currentAlpha;

        float time;

        InputManager input = InputManager.GetInputManager();

        public ErrorCardHelpScreen(string text)
        {
            // Update order copies the draw order of 1000, so the panel is placed after
            // lower-ordered components in both passes.
            DrawOrder = 1000;
            UpdateOrder = DrawOrder;
            this.text = new Text(text, GameFonts.GetFont("PrimerPrint_Small"), Vector2.Zero, Vector2.One, 0, Color.Black);
            // The wrap box is 565 by 250, centered on the desired resolution: at 1280x720 it
            // starts at (640-283, 360-125) = (357, 235).
            this.text.WrapWithin(new Rectangle((int)(World.WorldProperties.DesiredResolution.X * .5f - 283), (int)(World.WorldProperties.DesiredResolution.Y * .5f - 125), 565, 250));
            background = new Sprite();
            background.LoadTexture("Menu//ErrorCardHelpScreen");
            background.CenterOrigin();
            background.Coords = World.WorldProperties.DesiredResolution * .5f;
        }

        public void Show()
        {
            time = 0;
            desiredAlpha = 1f;
            // Both colors start fully transparent; Update then rebuilds their alpha from
            // currentAlpha every frame.
            text.Color = Color.TransparentBlack;
            background.Color = Color.TransparentWhite;
            AddToWorld();
        }
        public void Hide()
        {
            desiredAlpha = 0;
        }

        public override void Update(GameTime gameTime)
        {
            time += gameTime.ms();
            // The spring force's X component is scaled by the frame time from ms() divided by
            // 1000, so a force of 2 over a 16 ms frame adds 0.032.
            currentAlpha += spring.CalculateForce(currentAlpha, desiredAlpha).X * (gameTime.ms() / 1000f);
            background.Color = new Color(background.Color, currentAlpha);
            text.Color = new Color(text.Color, currentAlpha);
            // The time check keeps a click in the first 100 after Show from starting the fade-out.
            if (time > 100 && input.IsAnyButtonClicked())
            {
                Hide();
            }
            // Removal waits until both alpha bytes reach zero, which is after Hide's target of 0
            // has been reached.
            if (text.Color.A == 0 && background.Color.A == 0)
            {
                RemoveFromWorld();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            background.Draw(gameTime);
            text.Draw(gameTime);
        }
    }
}
