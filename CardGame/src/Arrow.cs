/*
 * Draws and animates an arrow sprite that points from one card slot to another. SetOrientation
 * sets its rotation and places it at the midpoint between two slots. Show starts a pop-in scale
 * script, and that script's completion event starts an idle sway. GentleHide removes the arrow at
 * once, while ExplosionHide first plays a short fade that ends in the same HideArrow routine.
 * Every player advances only inside Update while Enabled is true, and Update merges their outputs
 * into Color, Scale and Rotation in a fixed order. A separate outline sprite follows the arrow and
 * glows in the burst state.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
 
using PixelBurst_Core;

using SpriteSheetRuntime;
#endregion

namespace CardGame
{
    public class Arrow : Sprite
    {
        enum ArrowState { Normal, Burst }

        /// <summary>
        /// Shared Refract service taken from Game.Services; Show registers the arrow with it and
        /// HideArrow removes it.
        /// </summary>
        private Refract refract;
        private ColorCurvePlayer normalColorUndulate;
        private ColorCurvePlayer burstColorUndulate;
        private MotionScriptPlayer createScript;
        private MotionScriptPlayer idleScript;
        private ColorCurvePlayer fadeOutPlayer;

        /// <summary>
        /// Resting rotation set by SetOrientation; the wiggle angle is added on top of it, so the
        /// arrow swings around this direction.
        /// </summary>
        private float defaultRotation = 0f;

        /// <summary>
        /// Spring, target scale (2, 2) and force buffer are used only during ExplosionHide's fade,
        /// when Update adds a spring force to Scale each frame.
        /// </summary>
        private Spring spring;
        private Vector2 desiredScale = new Vector2(2f);
        private Vector2[] springForces;
        private bool scaleWhenFade = false;

        /// <summary>
        /// Outline sprite with a lower DrawOrder (500) than the arrow (1250), added to the level
        /// only in the burst state; glowTime is its clock in milliseconds and starts negative to
        /// delay the glow.
        /// </summary>
        private Sprite selectedGlow;
        private ColorCurve glowCurve;
        private float glowTime;

        private MotionScriptPlayer wiggleScript;
        private MotionScriptPlayer pressDown;
        /// <summary>
        /// Scale captured when a press starts; the press dip is subtracted from it, so the dip is
        /// relative to the scale the arrow had.
        /// </summary>
        private Vector2 defaultScale;

        private PBCurvePlayer fadeForDidgeryScript;
           
        /// <summary>
        /// Static, so every Arrow shares one board, and each constructor call replaces it with the
        /// board it was given.
        /// </summary>
        private static GameBoard gameBoard;

        private ArrowState state;

        public Arrow(GameBoard board)
        {
            #region defaults
            Visible = false;
            Enabled = false;
            state = ArrowState.Normal;
            #endregion

            #region loading and setting
            gameBoard = board;

            SpriteSheet sheet = Game.Content.Load<SpriteSheet>("GameSpriteSheet");
            Texture = sheet.Texture;
            SourceRectangle = sheet["Arrow"];
            // A centred origin makes rotation and scaling happen around the middle of the image.
            Origin = new Vector2(SourceRectangle.Value.Width / 2, SourceRectangle.Value.Height / 2);
            #endregion

            #region animation related
            Color = Color.TransparentWhite;

            refract = (Refract)Game.Services.GetService(typeof(Refract));

            springForces = new Vector2[2];
            desiredScale = new Vector2(2f);
            spring = new Spring(0f, 2.75f);
            #endregion

            #region glow overlay setup
            selectedGlow = new Sprite();
            selectedGlow.Texture = sheet.Texture;
            selectedGlow.SourceRectangle = sheet["ArrowOutline"];
            selectedGlow.Origin = new Vector2(selectedGlow.SourceRectangle.Value.Width / 2, selectedGlow.SourceRectangle.Value.Height / 2);
            selectedGlow.DrawOrder = 500;
            #endregion

            SetUpCurves();

            DrawOrder = 1250;
        }

        // motion script for arrow spawn, undulate in color 

        private void SetUpCurves()
        {
            #region color curves
            // Green pulse: green at 0 ms, green-yellow at 1500 ms and green again at 3000 ms, so
            // the loop has no jump. It is left unpaused, so it runs from the first enabled Update.
            ColorCurve cc = new ColorCurve();
            cc.AddColorKey(Color.Green, 0f);
            cc.AddColorKey(Color.GreenYellow, 1500f);
            cc.AddColorKey(Color.Green, 3000f);

            normalColorUndulate = new ColorCurvePlayer(cc);
            normalColorUndulate.PlayCount = -1;

            cc = new ColorCurve();
            cc.AddColorKey(Color.Orange, 0f);
            cc.AddColorKey(Color.OrangeRed, 1500f);
            cc.AddColorKey(Color.Orange, 3000f);         

            burstColorUndulate = new ColorCurvePlayer(cc);
            burstColorUndulate.PlayCount = -1;
            // Burst colour starts paused; SetBurstState and UnsetBurstState swap which of the two
            // colour players runs.
            burstColorUndulate.Pause();

            #region used for fade out (on delete)
            cc = new ColorCurve();
            cc.AddColorKey(Color.White, 0f);

            cc.AddColorKey(Color.TransparentWhite, 175f);
            fadeOutPlayer = new ColorCurvePlayer(cc);
            fadeOutPlayer.ScriptCompletedEvent += new ScriptCompleted(fadeOutPlayer_ColorCurveCompletedEvent);
            fadeOutPlayer.Pause();
            #endregion

            #region used for Glow
            // Glow envelope: fades in over 300 ms, holds opaque orange-red until 900 ms and is
            // transparent again by 1200 ms. Constant post-loop keeps the last key for later times,
            // so the glow plays once per burst.
            glowCurve = new ColorCurve();
            glowCurve.AddColorKey(Color.TransparentWhite, 0f);
            glowCurve.AddColorKey(new Color(Color.OrangeRed, (byte)255), 300f);
            glowCurve.AddColorKey(new Color(Color.OrangeRed, (byte)255), 900f);
            glowCurve.AddColorKey(Color.TransparentWhite, 1200f);
            glowCurve.PostLoopType = CurveLoopType.Constant;
            #endregion
            #endregion


            #region creation script
            // Pop-in: Y scale reaches 1.4 at 150 ms and then settles to 1.0 at 250 ms, which gives
            // a short overshoot.
            MotionScript scr = new MotionScript();
            scr.AddKey(0f, Vector2.Zero, 0f, new Vector2(1f, 0f)); // y[0, 1.4]
            scr.AddKey(150f, Vector2.Zero, 0f, new Vector2(1f, 1.4f));
            scr.AddKey(250f, Vector2.Zero, 0f, new Vector2(1f, 1.0f)); // y[1.4, 1]


            createScript = new MotionScriptPlayer(scr);
            createScript.ScriptCompletedEvent += new ScriptCompleted(createScript_MotionScriptCompletedEvent);
            createScript.Pause();
            #endregion

            #region Idle Script
            // Idle sway over 1200 ms, with scale going between 1.05 and 0.95. Update reads only
            // its scale, so the ±10 rotation keys have no effect.
            scr = new MotionScript();
            scr.AddKey(0f, Vector2.Zero, 0f, Vector2.One);
            scr.AddKey(300f, Vector2.Zero, 10f, new Vector2(1.05f, 1.05f));
            scr.AddKey(900f, Vector2.Zero, -10f, new Vector2(.95f, .95f));
            scr.AddKey(1200f, Vector2.Zero, 0f, Vector2.One);


            idleScript = new MotionScriptPlayer(scr);
            idleScript.PlayCount = -1;
            idleScript.Pause();
            #endregion
            #region Wiggle Script
            Spring springE = new Spring(0, 1.25f);
            
            // Wiggle: rotation goes to +10 at 100 ms, to -10 at 300 ms and back to 0 at 400 ms.
            // Update converts this with MathHelper.ToRadians and adds it to defaultRotation.
            scr = new MotionScript();
            scr.AddKey(0f, Vector2.Zero, 0f, Vector2.One);
            scr.AddKey(100f, Vector2.Zero, 10f, Vector2.One);
            scr.AddKey(300f, Vector2.Zero, -10f, Vector2.One);
            scr.AddKey(400f, Vector2.Zero, 0f, Vector2.One);

            wiggleScript = new MotionScriptPlayer(scr, springE);
            wiggleScript.Pause();

            // Press dip rises from 0 to 0.15 at 100 ms and falls back by 200 ms; subtracted from
            // (1, 1), it gives (0.85, 0.85) at the deepest point.
            scr = new MotionScript();
            scr.AddKey(0f, Vector2.Zero, 0f, Vector2.Zero);
            scr.AddKey(100f, Vector2.Zero, 0f, new Vector2(0.15f));
            scr.AddKey(200f, Vector2.Zero, 0f, Vector2.Zero);
            pressDown = new MotionScriptPlayer(scr);
            pressDown.Pause();
            #endregion

            #region fade script
            // Alpha goes from 255 to 0 over 3500 ms; once Fade puts it in the world, Update uses
            // it in place of the colour players.
            PBCurve pbc = new PBCurve();
            pbc.AddKey(new CurveKey(0, 255));
            pbc.AddKey(new CurveKey(3500, 0));
            fadeForDidgeryScript = new PBCurvePlayer(pbc);
            fadeForDidgeryScript.Pause();
            #endregion
        }

        private void fadeOutPlayer_ColorCurveCompletedEvent()
        {
            HideArrow();
        }

        private void createScript_MotionScriptCompletedEvent()
        {
            idleScript.Reset();
            idleScript.Play();
        }

        /// <summary>
        /// Compares the slots' grid X and Y in three passes (horizontal, vertical, then diagonal),
        /// and each matching branch calls Rotate. For c2 right of and below c1, the calls are 180,
        /// 270 and then 225, with 225 as the last. When the slots match in both X and Y, no branch
        /// runs and the arrow keeps its previous rotation.
        /// </summary>
        public void SetOrientation(Card c1, Card c2)
        {
            if (c2.OccupiedSlot.X > c1.OccupiedSlot.X)
            {
                Rotate(180f);
            }
            else if (c2.OccupiedSlot.X < c1.OccupiedSlot.X)
            {
                Rotate(0f);
            }

            if(c2.OccupiedSlot.Y > c1.OccupiedSlot.Y)
            {
                Rotate(270f);
            }
            else if(c2.OccupiedSlot.Y < c1.OccupiedSlot.Y)
            {
                Rotate(90f);
            }

            if (c2.OccupiedSlot.Y > c1.OccupiedSlot.Y && c2.OccupiedSlot.X > c1.OccupiedSlot.X)
            {
                Rotate(225f);
            }
            else if(c2.OccupiedSlot.Y < c1.OccupiedSlot.Y && c2.OccupiedSlot.X > c1.OccupiedSlot.X)
            {
                Rotate(135f);
            }
            else if(c2.OccupiedSlot.Y < c1.OccupiedSlot.Y && c2.OccupiedSlot.X < c1.OccupiedSlot.X) 
            {
                Rotate(45f);
            }
            else if(c2.OccupiedSlot.Y > c1.OccupiedSlot.Y && c2.OccupiedSlot.X < c1.OccupiedSlot.X) 
            {
                Rotate(-45f);
            }

            // This is read after all the branches, so the wiggle swings around the final
            // direction.
            defaultRotation = Rotation;

            Point slot1 = c1.OccupiedSlot, slot2 = c2.OccupiedSlot;
            Vector2 p1 = gameBoard.GetSlotPos(ref slot1),
                    p2 = gameBoard.GetSlotPos(ref slot2);

            // Midpoint of the two slot positions, e.g. (100, 40) and (200, 40) give (150, 40).
            Coords = p1 + (p2 - p1) / 2f;
        }

        /// <summary>
        /// Restarts the pop-in and holds the idle sway paused until the pop-in's completion event
        /// starts it.
        /// </summary>
        public void Show()
        {
            Visible = true;
            Enabled = true;

            createScript.Reset();
            createScript.Play();

            idleScript.Reset();
            idleScript.Pause();

            refract.AddRefractSprite(this);
            AddToLevel(0, 0);
        }

        /// <summary>
        /// Stops the sway and the green pulse and starts the 175 ms fade, whose completion calls
        /// HideArrow. scaleWhenFade makes Update also spring the scale during that fade.
        /// </summary>
        public void ExplosionHide()
        {
            scaleWhenFade = true;

            idleScript.Pause();
            normalColorUndulate.Pause();
            fadeOutPlayer.Reset();
            fadeOutPlayer.Play();
        }

        public void GentleHide()
        {
            HideArrow();
        }

        /// <summary>
        /// Shared end of both hides. It resets colour and scale, unregisters from Refract, clears
        /// any burst glow and removes the arrow from the world.
        /// </summary>
        private void HideArrow()
        {
            Visible = false;
            Enabled = false;

            Color = Color.TransparentWhite;
            Scale = new Vector2(1.4f, 0f);
            refract.RemoveRefractSprite(this);
            UnsetBurstState();
            RemoveFromWorld(); 
        }

        /// <summary>
        /// glowTime starts at minus the delay and counts up in Update. A delay of 500 gives -500,
        /// so the glow begins after 500 ms of enabled updates. The outline copies the current
        /// transform so it appears in place.
        /// </summary>
        public void SetBurstState(float delayAmt) // delay in ms
        {
            glowTime = -delayAmt;
            state = ArrowState.Burst;

            burstColorUndulate.Reset();
            burstColorUndulate.Play();
            normalColorUndulate.Reset();
            normalColorUndulate.Pause();

            selectedGlow.Color = Color.TransparentWhite;
            selectedGlow.Scale = Scale;
            selectedGlow.Coords = Coords;
            selectedGlow.Rotation = Rotation;

            selectedGlow.AddToLevel(0, 0);
        }

        /// <summary>
        /// Also runs from HideArrow, so the green pulse restarts even after ExplosionHide paused
        /// it.
        /// </summary>
        public void UnsetBurstState()
        {
            glowTime = 0f;
            state = ArrowState.Normal;

            burstColorUndulate.Reset();
            burstColorUndulate.Pause();
            normalColorUndulate.Reset();
            normalColorUndulate.Play();

            selectedGlow.RemoveFromWorld();
        }

        /// <summary>
        /// A call while the wiggle is playing leaves it running rather than restarting it.
        /// </summary>
        public void SetWiggleState()
        {
            if (wiggleScript.IsPaused)
            {
                wiggleScript.Reset();
                wiggleScript.Play();
            }
        }

        /// <summary>
        /// Ignored until the pop-in has completed, so the dip never competes with the creation
        /// scale.
        /// </summary>
        public void SetPressState()
        {
            if (createScript.IsCompleted)
            {
                pressDown.Reset();
                pressDown.Play();

                defaultScale = Scale;
            }
        }

        public void TogglePause()
        {
            Enabled = !Enabled;
        }

        public override void Update(GameTime gameTime)
        {
            if (!Enabled) { return; }

            // These four players take the elapsed milliseconds as a float; the three below take
            // the GameTime itself.
            normalColorUndulate.Update((float)gameTime.ElapsedGameTime.Milliseconds);
            createScript.Update((float)gameTime.ElapsedGameTime.Milliseconds);
            idleScript.Update((float)gameTime.ElapsedGameTime.Milliseconds);
            fadeOutPlayer.Update((float)gameTime.ElapsedGameTime.Milliseconds);

            burstColorUndulate.Update(gameTime);
            wiggleScript.Update(gameTime);
            pressDown.Update(gameTime);
            

            // alpha color takes precedence
            // refract can manipulate the color if the color is used and not the alpha which is used in here
            if (fadeForDidgeryScript.IsInWorld)
            {
                // Keeps the current RGB and replaces only the alpha, so the colour players are
                // skipped while this fade is in the world.
                Color = new Color(Color, (byte)fadeForDidgeryScript.Evaluate());
            }
            else
            {
                if (!normalColorUndulate.IsPaused)
                {
                    Color = normalColorUndulate.GetColor();
                }
                // If both colour players were running, orange would win because it is written
                // last.
                if (!burstColorUndulate.IsPaused)
                {
                    Color = burstColorUndulate.GetColor();
                }
            }
            // Creation scale, wiggle rotation and press dip apply only in the normal state. The
            // dip is written last, so it overrides the creation scale.
            if (state == ArrowState.Normal)
            {
                if (!createScript.IsPaused)
                {
                    Scale = createScript.GetScale();
                }
                if (!wiggleScript.IsPaused)
                {
                    Rotation = defaultRotation + MathHelper.ToRadians(wiggleScript.GetRotation());
                }
                if (!pressDown.IsPaused)
                {
                    Scale = defaultScale - pressDown.GetScale();
                }
            }
            // The idle sway applies in either state but gives way to the press dip while that is
            // playing.
            if(!idleScript.IsPaused && pressDown.IsPaused)
            {
                Scale = idleScript.GetScale();
            }
            if (!fadeOutPlayer.IsPaused)
            {
                Color = new Color(Color, fadeOutPlayer.GetAlpha());
                // The outline takes the arrow's alpha, so the two fade together.
                selectedGlow.Color = new Color(selectedGlow.Color, Color.A);

                if (scaleWhenFade)
                {
                    spring.CalculateForce(Scale, desiredScale, ref springForces);
                    // The first force entry, divided by the frame's milliseconds, is added to
                    // Scale, with desiredScale (2, 2) as the spring's target.
                    Scale = Scale + (springForces[0] / gameTime.ElapsedGameTime.Milliseconds);
                }
            }

            if (state == ArrowState.Burst)
            {
                glowTime += gameTime.ElapsedGameTime.Milliseconds;

                // Until glowTime reaches 0, the outline keeps the transparent colour and the
                // transform it was given in SetBurstState.
                if (glowTime >= 0)
                {
                    selectedGlow.Color = glowCurve.GetColor(glowTime);
                    selectedGlow.Coords = Coords;
                    selectedGlow.Rotation = Rotation;
                }
            }
            selectedGlow.Scale = Scale;

            base.Update(gameTime);
        }   

        public override void Draw(GameTime gameTime)
        {
            if (!Visible) { return; }

            base.Draw(gameTime);
        }

        public void Fade()
        {
            fadeForDidgeryScript.Reset();
            // Putting the player in the world is what switches Update to this alpha via IsInWorld.
            fadeForDidgeryScript.AddToLevel(0, 0);
            fadeForDidgeryScript.Play();
        }
    }

    /// <summary>
    /// Same behaviour as Arrow with another image; the outline keeps the single-arrow outline set
    /// by the base constructor.
    /// </summary>
    public class DoubleSidedArrow : Arrow
    {
        public DoubleSidedArrow(GameBoard board) : base(board)
        {
            SpriteSheet sheet = Game.Content.Load<SpriteSheet>("GameSpriteSheet");
            SourceRectangle = sheet["DoubleSidedArrow"];

            // Re-centre, because the new source rectangle can differ in size from the one the base
            // constructor centred on.
            CenterSourceRectOrigin();
        }
    }
}
