/*
 * Shows a modal overlay asking whether to leave the tutorial: a full-screen black backdrop, a
 * title sprite with a glowing copy over it, and Yes and No buttons held in a menu. Show resets the
 * menu selection and all colors to transparent, restarts the fade-in and glow players and adds the
 * screen to the world. Hide locks input, stores a completion callback, sends the glow target to
 * zero and starts the fade-out players. When the background fade-out completes, the screen removes
 * itself and runs that callback. Each Update turns the button clicks into an ExitState, which
 * callers read and clear through GetExitState.
 */
using System;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;
using Microsoft.Xna.Framework.Input;

namespace CardGame
{
    partial class ExitTutorialScreen : PBComponent
    {
        /// <summary>
        /// Outcome reported to callers; Undecided means neither button registered a click.
        /// </summary>
        public enum ExitState
        {
            Undecided,
            ExitTutorial,
            ReturnToTutorial
        }

        /// <summary>
        /// Rewritten by every Update from the button clicks and put back to Undecided by
        /// GetExitState, so a click is seen by a caller that reads it after that Update.
        /// </summary>
        ExitState exitState;

        Sprite exitTutSprite;
        Sprite exitTutGlowSprite;

        Sprite background;

        ExitTutorialButton yesButton;
        ExitTutorialButton noButton;

        Menu menu;


        ColorCurvePlayer fadeInPlayer;
        ColorCurvePlayer fadeOutPlayer;
        ColorCurvePlayer fadeInBackground;
        ColorCurvePlayer fadeOutBackground;
        


        /// <summary>
        /// glowPlayer supplies the target glow (desiredGlowColor, through UpdateGlow), and the
        /// spring pulls currentGlowColor toward that target each frame; currentGlowColor becomes
        /// the glow sprite's alpha.
        /// </summary>
        PBCurvePlayer glowPlayer;
        float desiredGlowColor;
        float currentGlowColor;
        Spring spring;
        
        /// <summary>
        /// While true, Update skips menu navigation; Hide sets it and FadeInCompleted clears it.
        /// </summary>
        bool isLocked;

        /// <summary>
        /// Run once, after the background has finished fading out.
        /// </summary>
        Action hiddenCompletedAction;

        public ExitTutorialScreen()
        {
            // Drawing and updating share one high order value.
            DrawOrder = 100000;
            UpdateOrder = DrawOrder;
            exitState = ExitState.Undecided;
            exitTutSprite = new Sprite();
            exitTutSprite.LoadTexture("Menu//ExitTutorialScreen//ExitTutorialNormal");
            exitTutSprite.CenterOrigin();
            exitTutSprite.Coords = World.WorldProperties.GetPixelCoord(0.5f, 0.4f);

            exitTutGlowSprite = new Sprite();
            exitTutGlowSprite.LoadTexture("Menu//ExitTutorialScreen//ExitTutorialGlow");
            exitTutGlowSprite.CenterOrigin();
            exitTutGlowSprite.Coords = World.WorldProperties.GetPixelCoord(0.5f, 0.4f);

            // A 1x1 black texture is stretched over the whole screen through UseRectScale to dim
            // everything underneath; the background fade players animate its alpha.
            Texture2D blackTex = new Texture2D(Game.GraphicsDevice, 1, 1);
            blackTex.SetData(new Color[] { Color.Black });
            background = new Sprite();
            background.Texture = blackTex;
            background.UseRectScale = true;
            background.RectangleCoords = new Rectangle(0, 0, World.WorldProperties.ScreenWidth, World.WorldProperties.ScreenHeight);

            
            // The buttons sit at 50% and 60% of screen height, below the title at 40%.
            yesButton = new ExitTutorialButton("Yes", World.WorldProperties.GetPixelCoord(0.5f, 0.5f));
            noButton = new ExitTutorialButton("No", World.WorldProperties.GetPixelCoord(0.5f, 0.6f));

            menu = new Menu();
            menu.IgnoreWhenInactive = true;
            menu.AddItem(yesButton);
            menu.AddItem(noButton);

            spring = new Spring(0, 2.75f);
            SetUpCurves();
      
        }

        public ExitState GetExitState()
        {
            // Read-and-clear: the caller gets the current outcome, and later reads return
            // Undecided until the next click.
            ExitState toReturn = exitState;
            exitState = ExitState.Undecided;
            return toReturn;
        }

        public void Show()
        {
            isLocked = true;
            // Selection moves back to the first item, Yes, with input locked while the reset
            // happens.
            menu.SelectAt(new Point(0, 0));
            exitState = ExitState.Undecided;
            isLocked = false;

            // Every element starts fully transparent, so the fade-in players animate from
            // invisible.
            currentGlowColor = 0;
            exitTutGlowSprite.Color = Color.TransparentWhite;
            exitTutSprite.Color = Color.TransparentWhite;
            background.Color = Color.TransparentBlack;
            // Each player is reset, started and added to the level, so it runs again from its
            // first key.
            fadeInPlayer.Reset();
            fadeInPlayer.Play();
            fadeInPlayer.AddToLevel(0, 0);
            glowPlayer.Reset();
            glowPlayer.Play();
            glowPlayer.AddToLevel(0, 0);
            fadeInBackground.Reset();
            fadeInBackground.Play();
            fadeInBackground.AddToLevel(0, 0);
            
            AddToWorld();
                     
        }

        public void Hide(Action hiddenCompletedAction)
        {
            isLocked = true;
            this.hiddenCompletedAction = hiddenCompletedAction;
            // The glow target drops to 0 and the glow player is removed, so UpdateGlow no longer
            // raises it; the spring then carries the glow down to 0.
            desiredGlowColor = 0;
            glowPlayer.RemoveFromWorld();
            fadeOutPlayer.Reset();
            fadeOutPlayer.Play();
            fadeOutPlayer.AddToLevel(0, 0);
            fadeOutBackground.Reset();
            fadeOutBackground.Play();
            fadeOutBackground.AddToLevel(0, 0);
            
        }

        public override void Update(GameTime gameTime)
        {
            // Menu navigation stops while locked, but both buttons still update and are polled.
            if (!isLocked)
                menu.Update(gameTime);
            yesButton.Update(gameTime);
            noButton.Update(gameTime);

            // Yes is checked first, so it takes precedence if both buttons report a click.
            if (yesButton.WasClicked())
                exitState = ExitState.ExitTutorial;
            else if (noButton.WasClicked())
                exitState = ExitState.ReturnToTutorial;
            else
                exitState = ExitState.Undecided;
                

            // A spring step: the force's X component times the elapsed seconds (milliseconds /
            // 1000) is added to the glow. For example, a force of 2 over a 16 ms frame adds 0.032.
            currentGlowColor += spring.CalculateForce(currentGlowColor, desiredGlowColor).X * (gameTime.ms() / 1000f);
            // The RGB values stay the same and only the alpha is replaced with the sprited glow
            // value.
            exitTutGlowSprite.Color = new Color(exitTutGlowSprite.Color, currentGlowColor);
        }

        public override void Draw(GameTime gameTime)
        {
            // Drawn back to front: backdrop, buttons, glow, title.
            background.Draw(gameTime);
            yesButton.Draw(gameTime);
            noButton.Draw(gameTime);
            exitTutGlowSprite.Draw(gameTime);
            exitTutSprite.Draw(gameTime);
        }

        private void UpdateFadeIn()
        {
            // The buttons take the title's alpha, so the whole panel fades as one.
            exitTutSprite.Color = fadeInPlayer.GetColor();
            yesButton.Color = new Color(yesButton.Color, exitTutSprite.Color.A);
            noButton.Color = new Color(noButton.Color, exitTutSprite.Color.A);
        }

        private void FadeInCompleted()
        {
            fadeInPlayer.RemoveFromWorld();
            isLocked = false;
        }

        private void UpdateFadeOut()
        {
            exitTutSprite.Color = fadeOutPlayer.GetColor();
            yesButton.Color = new Color(yesButton.Color, exitTutSprite.Color.A);
            noButton.Color = new Color(noButton.Color, exitTutSprite.Color.A);
        }

        private void UpdateFadeInBackground()
        {
            background.Color = fadeInBackground.GetColor();
        }

        private void UpdateFadeOutBackground()
        {
            background.Color = fadeOutBackground.GetColor();
        }

        /// <summary>
        /// Final step of hiding: the player and the screen leave the world before the callback
        /// runs, so the callback can safely show the screen again.
        /// </summary>
        private void FadeOutBackgroundCompleted()
        {
            fadeOutBackground.RemoveFromWorld();
            RemoveFromWorld();
            if(hiddenCompletedAction != null)
                hiddenCompletedAction();
        }

        private void UpdateGlow()
        {
            // Each evaluation of the glow curve becomes the target that the spring chases in
            // Update.
            desiredGlowColor = glowPlayer.Evaluate();
        }
    }
}
