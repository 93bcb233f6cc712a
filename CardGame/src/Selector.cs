/*
 * Draws a focus marker made of a selector sprite, a brighter overlay drawn additively on top of
 * it, and two arrows 200 pixels above and below it. Show puts everything back at the construction
 * position and fades it in, and MoveTo sets a target X that the selector and both arrows spring
 * toward over later frames. Meanwhile the arrows bob on looping curves driven by the shared time
 * field. PressUp and PressDown flash an arrow and the overlay, and a spring eases them back. Hide
 * fades the marker out while it grows to 1.5 times its size, and the end of that growth removes
 * the component. Update must run UpdateSelector before UpdateArrows, because the fade players are
 * advanced in the first and their paused state is read in the second.
 */
using Microsoft.Xna.Framework;
using PixelBurst_Core;
using CardGame;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;

namespace CardGame
{
    public class Selector : PBComponent
    {
        Sprite arrowTop;
        Sprite arrowBottom;
        PBCurve arrowTopScript;
        PBCurve arrowBottomScript;
        Vector2[] springForces;
        /// <summary>
        /// One spring pulls several values toward a target: the X positions, the arrows' brightness
        /// toward 175, and the overlay's alpha toward 0.
        /// </summary>
        Spring spring;
        /// <summary>
        /// Milliseconds since the last Show. It is the input to both bob curves.
        /// </summary>
        float time;
        Sprite selector;
        Sprite selectorBright;
        /// <summary>
        /// Show sends every sprite back here, not to the last MoveTo target.
        /// </summary>
        Vector2 startPos;
        /// <summary>
        /// Only the X of this target is used. Vertical positions come from the bob curves.
        /// </summary>
        Vector2 desiredPos;
        /// <summary>
        /// fadeIn and fadeOut colour the selector, and their paused state also decides when the
        /// arrow fade players are applied.
        /// </summary>
        ColorCurvePlayer fadeIn;
        ColorCurvePlayer arrowFadeIn;
        ColorCurvePlayer fadeOut;
        ColorCurvePlayer arrowFadeOut;
        MotionScriptPlayer fadeOutScript;

        public Selector(Vector2 coords)
            : base()
        {
            SpriteSheet symbols = Game.Content.Load<SpriteSheet>("MenuSymbolSpriteSheet");
            
            selector = new Sprite();
            selector.Texture = symbols.Texture;
            selector.SourceRectangle = symbols.SourceRectangle("CharSelector");
            // Centring the origin makes Coords the centre point, so the 1.5 times growth on Hide
            // expands evenly around it.
            selector.Origin = new Vector2(selector.SourceRectangle.Value.Width / 2, selector.SourceRectangle.Value.Height / 2);
            selector.Coords = coords;
            startPos = coords;
            desiredPos = coords;

            selectorBright = (Sprite)selector.Clone();
            selectorBright.SourceRectangle = symbols.SourceRectangle("CharSelectorFade");
            selectorBright.Origin = new Vector2(selectorBright.SourceRectangle.Value.Width/2, selectorBright.SourceRectangle.Value.Height/2);
            // Both sprites start fully transparent and only appear when Show plays the fade-in.
            selectorBright.Color = Color.TransparentWhite;

            selector.Color = Color.TransparentWhite;

            arrowTop = new Sprite();
            arrowTop.Texture = symbols.Texture;
            arrowTop.SourceRectangle = symbols["CharSelectArrow"];
            arrowTop.Origin = new Vector2(arrowTop.SourceRectangle.Value.Width / 2, arrowTop.SourceRectangle.Value.Height / 2);
            Vector2 arrowPos = coords;
            arrowPos.Y -= 200;
            arrowTop.Coords = arrowPos;
            arrowTop.Color = Color.TransparentWhite;

            arrowPos = coords;
            arrowPos.Y += 200;

            // The bottom arrow is a clone of the top one, so it shares texture, origin and colour.
            // It is flipped to point the other way.
            arrowBottom = (Sprite)arrowTop.Clone();
            arrowBottom.Coords = arrowPos;
            arrowBottom.SpriteMirror = SpriteEffects.FlipVertically;

            springForces = new Vector2[2];
            spring = new Spring(0f, 1.65f);

            IsLayerIndependent = true;

            DrawOrder = 2000;

            // This runs after the arrow positions are set, because the bob curves store those
            // absolute Y values as their keys.
            SetUpCurves();
        }

        void SetUpCurves()
        {
            // Keys fall at 0, 800, 2400 and 3200 ms and then cycle. The top arrow at Y goes to
            // Y-5, then Y+5, then back to Y, while the bottom arrow mirrors it. Because the curves
            // hold fixed values, MoveTo never changes the arrows' height.
            float bobStep = 800f;

            arrowTopScript = new PBCurve();
            arrowTopScript.AddKey(new CurveKey(0, arrowTop.Coords.Y));
            arrowTopScript.AddKey(new CurveKey(bobStep, arrowTop.Coords.Y - 5));
            arrowTopScript.AddKey(new CurveKey(bobStep * 3, arrowTop.Coords.Y + 5));
            arrowTopScript.AddKey(new CurveKey(bobStep * 4, arrowTop.Coords.Y));
            arrowTopScript.PostLoop = CurveLoopType.Cycle;

            arrowBottomScript = new PBCurve();
            arrowBottomScript.AddKey(new CurveKey(0f, arrowBottom.Coords.Y));
            arrowBottomScript.AddKey(new CurveKey(bobStep, arrowBottom.Coords.Y + 5));
            arrowBottomScript.AddKey(new CurveKey(bobStep * 3, arrowBottom.Coords.Y - 5));
            arrowBottomScript.AddKey(new CurveKey(bobStep * 4, arrowBottom.Coords.Y));
            arrowBottomScript.PostLoop = CurveLoopType.Cycle;

            ColorCurve clear2White = new ColorCurve();
            clear2White.AddColorKey(Color.TransparentWhite, 0f);
            clear2White.AddColorKey(Color.White, 350f);

            fadeIn = new ColorCurvePlayer(clear2White); 
            fadeIn.Pause();

            ColorCurve white2Clear = new ColorCurve();
            white2Clear.AddColorKey(Color.White, 0f);
            white2Clear.AddColorKey(Color.TransparentWhite, 350f);

            fadeOut = new ColorCurvePlayer(white2Clear);
            fadeOut.Pause();

            ColorCurve clear2White2 = new ColorCurve();
            clear2White2.AddColorKey(Color.TransparentWhite, 0f);
            // The arrows fade only to grey 175, dimmer than the selector. 175 is also the
            // brightness the spring returns them to after a press.
            clear2White2.AddColorKey(new Color(175, 175, 175, 255), 350f);

            arrowFadeIn = new ColorCurvePlayer(clear2White2);
            arrowFadeIn.Pause();

            ColorCurve white2Clear2 = new ColorCurve();
            white2Clear2.AddColorKey(new Color(175, 175, 175, 255), 0f);
            white2Clear2.AddColorKey(Color.TransparentWhite, 350f);

            arrowFadeOut = new ColorCurvePlayer(white2Clear2);
            arrowFadeOut.Pause();

            MotionScript fadeOutMotionScript = new MotionScript();
            fadeOutMotionScript.AddKey(0f, Vector2.Zero, 0f, Vector2.One);
            // Over 350 ms the last argument grows from 1 to 1.5, and that is the scale GetScale
            // returns while Hide plays.
            fadeOutMotionScript.AddKey(350f, Vector2.Zero, 0f, new Vector2(1.5f));
            fadeOutScript = new MotionScriptPlayer(fadeOutMotionScript);
            fadeOutScript.Pause();
            // When this growth finishes, the component removes itself from the world.
            fadeOutScript.ScriptCompletedEvent += new ScriptCompleted(HideSelector);
        }

        /// <summary>
        /// This only sets the target. The sprites reach it gradually through the spring in later
        /// Updates.
        /// </summary>
        public void MoveTo(Vector2 coords)
        {
            desiredPos = coords;
        }

        /// <summary>
        /// The top arrow goes to full white and the overlay to full opacity. UpdateArrows and
        /// UpdateSelector then ease them back, though the arrows only ease back when neither
        /// selector fade is playing.
        /// </summary>
        public void PressUp()
        {
            arrowTop.Color = new Color((byte)255, (byte)255, (byte)255, (byte)255);
            selectorBright.Color = Color.White;
        }

        public void PressDown()
        {
            arrowBottom.Color = new Color((byte)255, (byte)255, (byte)255, (byte)255);
            selectorBright.Color = Color.White;
        }

        /// <summary>
        /// Each fade is Reset before Play so it restarts from its first key. With time at 0 the bob
        /// curves also restart at their base Y.
        /// </summary>
        public void Show()
        {
            fadeIn.Reset();
            fadeIn.Play();
            arrowFadeIn.Reset();
            arrowFadeIn.Play();

            time = 0f;
            selector.Color = Color.TransparentWhite;
            selector.Scale = Vector2.One;
            selector.Coords = startPos;

            arrowBottom.Color = Color.TransparentWhite;
            arrowBottom.Scale = Vector2.One;
            arrowBottom.Coords = new Vector2(startPos.X, arrowBottom.Coords.Y);

            arrowTop.Color = Color.TransparentWhite;
            arrowTop.Scale = Vector2.One;
            arrowTop.Coords = new Vector2(startPos.X, arrowTop.Coords.Y);

            selectorBright.Scale = Vector2.One;
            selectorBright.Coords = startPos;

            desiredPos = startPos;

            AddToLevel();
        }

        /// <summary>
        /// The component stays in the world until the 350 ms scale script completes and calls
        /// HideSelector.
        /// </summary>
        public void Hide()
        {
            fadeOut.Reset();
            fadeOut.Play();
            arrowFadeOut.Reset();
            arrowFadeOut.Play();
            fadeOutScript.Reset();
            fadeOutScript.Play();
        }

        void HideSelector()
        {
            RemoveFromWorld();
        }

        void UpdateArrows(GameTime gameTime)
        {
            // This adds whole milliseconds of the elapsed time.
            time += gameTime.ElapsedGameTime.Milliseconds;

            arrowFadeIn.Update(gameTime);
            arrowFadeOut.Update(gameTime);

            Vector2 coords = arrowTop.Coords;
            coords.Y = arrowTopScript.Evaluate(time);
            arrowTop.Coords = coords;

            coords = arrowBottom.Coords;
            coords.Y = arrowBottomScript.Evaluate(time);
            arrowBottom.Coords = coords;

            coords = arrowTop.Coords;
            // The spring force is divided by the frame's elapsed milliseconds and added to X, so
            // the arrow closes in on desiredPos over several frames.
            coords.X = coords.X + (spring.CalculateForce(arrowTop.Coords.X, desiredPos.X).X) / gameTime.ElapsedGameTime.Milliseconds;
            arrowTop.Coords = coords;

            coords = arrowBottom.Coords;
            coords.X = coords.X + (spring.CalculateForce(arrowBottom.Coords.X, desiredPos.X).X) / gameTime.ElapsedGameTime.Milliseconds;
            arrowBottom.Coords = coords;

            // The brightness is only relaxed when no fade is playing, so it does not fight the
            // fade curves. The red channel stands for the brightness, all three channels get the
            // same change, and alpha is forced to 255.
            if (fadeIn.IsPaused && fadeOut.IsPaused)
            {
                int change = (int)spring.CalculateForce(arrowTop.Color.R, 175).X / gameTime.ElapsedGameTime.Milliseconds;
                arrowTop.Color = new Color((byte)(arrowTop.Color.R + change), (byte)(arrowTop.Color.G + change), (byte)(arrowTop.Color.B + change), (byte)255);

                change = (int)spring.CalculateForce(arrowBottom.Color.R, 175).X / gameTime.ElapsedGameTime.Milliseconds;
                arrowBottom.Color = new Color((byte)(arrowBottom.Color.R + change), (byte)(arrowBottom.Color.G + change), (byte)(arrowBottom.Color.B + change), (byte)255);
            }

            // The arrow fade players are chosen by the selector's fade state, and they overwrite
            // any press flash. The bottom arrow copies the top one so both always match.
            if (!fadeIn.IsPaused)
            {
                arrowTop.Color = arrowFadeIn.GetColor();
                arrowBottom.Color = arrowTop.Color;
            }
            else if (!fadeOut.IsPaused)
            {
                arrowTop.Color = arrowFadeOut.GetColor();
                arrowBottom.Color = arrowTop.Color;
            }

            if (!fadeOutScript.IsPaused)
            {
                arrowTop.Scale = fadeOutScript.GetScale();
                arrowBottom.Scale = arrowTop.Scale;
            }
        }

        void UpdateSelector(GameTime gameTime)
        {
            // All three players advance here, before UpdateArrows reads their IsPaused state in
            // the same frame.
            fadeIn.Update(gameTime);
            fadeOut.Update(gameTime);
            fadeOutScript.Update(gameTime);

            Vector2 coords = selector.Coords;
            coords.X = coords.X + (spring.CalculateForce(selector.Coords.X, desiredPos.X).X) / gameTime.ElapsedGameTime.Milliseconds;
            selector.Coords = coords;

            // The overlay's alpha springs toward 0, so the flash from PressUp or PressDown fades
            // away. This Color constructor keeps RGB and replaces only alpha.
            int change = (int)(spring.CalculateForce(selectorBright.Color.A, 0f).X / gameTime.ElapsedGameTime.Milliseconds);
            selectorBright.Color = new Color(selectorBright.Color, (byte)(selectorBright.Color.A + change));
            selectorBright.Coords = selector.Coords;

            if (!fadeIn.IsPaused)
            {
                selector.Color = fadeIn.GetColor();
            }

            // This check comes after the fade-in check, so if both players are running the
            // fade-out colour wins. When neither runs, the selector keeps its last colour.
            if (!fadeOut.IsPaused)
            {
                selector.Color = fadeOut.GetColor();
            }

            if (!fadeOutScript.IsPaused)
            {
                selector.Scale = fadeOutScript.GetScale();
                selectorBright.Scale = selector.Scale;
            }
        }

        public override void Update(GameTime gameTime)
        {
            UpdateSelector(gameTime);
            UpdateArrows(gameTime);

            selector.Update(gameTime);
            arrowTop.Update(gameTime);
            arrowBottom.Update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// The overlay is drawn last, in its own additive batch between Set3D and Unset3D, so it
        /// brightens the selector drawn just before it.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            arrowTop.Draw(gameTime);
            arrowBottom.Draw(gameTime);
            
            selector.Draw(gameTime);
            Set3D();
            spriteBatch.Begin(SpriteBlendMode.Additive);
            selectorBright.Draw(gameTime);
            spriteBatch.End();
            Unset3D();

            base.Draw(gameTime);
        }
    }
}
