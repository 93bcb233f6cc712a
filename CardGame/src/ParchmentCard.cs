using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    /// <summary>
    /// Card locked behind a padlock until an explosion unlocks it; chaining it after that fades it
    /// out and unlocks the next story screen.
    /// </summary>
    class ParchmentCard : Card
    {
        #region Fields

        /// <summary>
        /// Starts true and only Break sets it false; Reset restores it. While true, AddedToChain
        /// does nothing and UnlockCard can run.
        /// </summary>
        public bool IsUnreadable { get; private set; }
        //Particle system for unlocked card "sparkle"
        DynamicParticleSystem sparkleSystem;
        //Particle systems that negative the effect of the shield particles
        DynamicParticleSystem chainSystem1, chainSystem2; 
        //Heads up diplay instructions when parchment is discovered
        static InstructionViewer instructions;
        //Darken and blur background when displaying instructions
        static DesatDarkenAndBlur darken;

        Timer playJingleTimer;
        Timer hideSparkleTimer;
        Timer removeFromChain;
        Timer cleanUpTimer;
        Timer displayInstructionsTimer;
        EventSchedular instructionsSchedular;

        /// <summary>
        /// Static so the first-encounter instructions are shared by every parchment card, and once
        /// set in this class it is never cleared.
        /// </summary>
        static bool hasDisplayedInstructions = false;

        public static bool HasDisplayedInstructions { get { return hasDisplayedInstructions; } }

        //Sprite that formulate the padlock for the shield
        Sprite chainBottom, chainTop;

        GenericScriptPlayer breakScript;
        PBCurvePlayer cardFadeOutPlayer;
        SpecialCardText specialText;
        #endregion

        #region Initialization

        /// <summary>
        /// Constructor for the ParchmentCard class
        /// </summary>
        /// <param name="board">Reference to the game board</param>
        public ParchmentCard(GameBoard board) : 
            base(board, CardSuite.Parchment, int.MaxValue)
        {
            // Every new card starts locked, so the first explosion goes to UnlockCard rather than
            // to the chained-removal path.
            IsUnreadable = true;

            // This also replaces the static instance built in the static constructor, so every new
            // card swaps the shared overlay.
            darken = new DesatDarkenAndBlur(155);
            specialText = new SpecialCardText("+1000");

            //Get SpriteSheet for the chains in the could system
            var spriteSheet = Game.Content.Load<SpriteSheetRuntime.SpriteSheet>(@"GameSpriteSheet");
            chainBottom = new Sprite();
            chainBottom.Texture = spriteSheet.Texture;
            chainBottom.SourceRectangle = spriteSheet["LockedCardBottom"];
            chainBottom.CenterSourceRectOrigin();
            chainTop = new Sprite();
            chainTop.Texture = spriteSheet.Texture;
            chainTop.SourceRectangle = spriteSheet["LockedCardTop"];
            chainTop.CenterSourceRectOrigin();

            //Set up the sparkle system
            var ssheet = Game.Content.Load<SpriteSheetRuntime.SpriteSheet>(@"ExplosionParticleSpriteSheet");
            ParticleParameters parameters = new ParticleParameters();
            parameters.useAsSpriteSheet = true;
            parameters.Texture = ssheet.Texture;
            parameters.SourceRectangle = ssheet["ShieldParticle"];
            parameters.startColor = Color.White;
            parameters.endColor = Color.TransparentWhite;
            parameters.startScale = Vector2.One;
            parameters.endScale = Vector2.Zero;
            parameters.speed = .85f;
            parameters.rotationAmt = 8f;
            parameters.rotationVariance = 4f;
            parameters.lifeTime = 1450f;
            parameters.Blending = ParticleParameters.BlendType.AlphaBlend;

            // Particle bounds come from the card's current source rectangle and scale; Update
            // recomputes them each frame while sparkling.
            sparkleSystem = new DynamicParticleSystem(225, Vector2.Zero,
                            0f, 360f, 0f, ref parameters,
                            DynamicParticleSystem.Priority.High);
            SetParticleRectangle(sparkleSystem);

            //Setup chain particles for the sparkle system
            parameters = new ParticleParameters();
            parameters.useAsSpriteSheet = true;
            parameters.Texture = spriteSheet.Texture;
            parameters.SourceRectangle = spriteSheet["ChainPiece1"];
            parameters.startColor = Color.White;
            parameters.endColor = Color.TransparentWhite;
            parameters.startScale = new Vector2(.8f);
            parameters.endScale = new Vector2(.8f);
            parameters.acceleration = new Vector2(0, 235);
            parameters.speed = 3f;
            parameters.rotationAmt = 8f;
            parameters.rotationVariance = 4f;
            parameters.lifeTime = 850f;
            parameters.Blending = ParticleParameters.BlendType.Additive;
            
            chainSystem1 = new DynamicParticleSystem(20, Vector2.Zero,
                            0f, 360f, 0f, ref parameters, 
                            DynamicParticleSystem.Priority.High);
            // Chain fragments share one draw and update order so both halves of the broken padlock
            // layer the same way.
            chainSystem1.DrawOrder = 2505;
            chainSystem1.UpdateOrder = chainSystem1.DrawOrder;
            SetParticleRectangle(chainSystem1);

            parameters = new ParticleParameters();
            parameters.useAsSpriteSheet = true;
            parameters.Texture = spriteSheet.Texture;
            parameters.SourceRectangle = spriteSheet["ChainPiece2"];
            parameters.startColor = Color.White;
            parameters.endColor = Color.TransparentWhite;
            parameters.startScale = new Vector2(.8f);
            parameters.endScale = new Vector2(.8f);
            parameters.acceleration = new Vector2(0, 235);
            parameters.speed = 3f;
            parameters.rotationAmt = 8f;
            parameters.rotationVariance = 4f;
            parameters.lifeTime = 850f;
            parameters.Blending = ParticleParameters.BlendType.Additive;

            chainSystem2 = new DynamicParticleSystem(20, Vector2.Zero,
                            0f, 360f, 0f, ref parameters,
                            DynamicParticleSystem.Priority.High); 
            chainSystem2.DrawOrder = 2505;
            chainSystem2.UpdateOrder = chainSystem2.DrawOrder;
            SetParticleRectangle(chainSystem2);

            //This is the "ticking" sound the parchment makes before the sparkle system is played
            playJingleTimer = new Timer(2500f,
                new Timer.Action(Jingle), -1);
            // Every timer is created then pulled from the world at once; each one runs only after
            // a later AddToLevel.
            playJingleTimer.RemoveFromWorld();

            //Timer for cancelling the current chain
            removeFromChain = new Timer(1f, 
                new Timer.Action( () => 
                {
                    // Fires one millisecond after the unlocked card joins a chain, so that chain
                    // is cancelled on the next timer tick.
                    CardGame.Card.gameBoard.gameScreen.GetCursor.CancelChain();
                }),
                1);
            removeFromChain.RemoveFromWorld();

            //Timer for removing sparke system
            hideSparkleTimer = new Timer(parameters.lifeTime,
                new Timer.Action( () =>
                {
                    sparkleSystem.Visible = false;
                    sparkleSystem.Enabled = false;
                    // Resets and removes itself so the one-shot timer can be re-armed by Reset.
                    hideSparkleTimer.Reset();
                    hideSparkleTimer.RemoveFromWorld();
                }),
                1);
            hideSparkleTimer.RemoveFromWorld();

            //Timer for removing chain system
            cleanUpTimer = new Timer(1000f, new Timer.Action( () =>
                {
                    chainSystem1.RemoveFromWorld();
                    chainSystem2.RemoveFromWorld();
                }),
                1);
            cleanUpTimer.RemoveFromWorld();

            //Timer to check if pre-conditions to show instructions are met
            displayInstructionsTimer = new Timer(1000f,
                new Timer.Action( () =>
                {
                    // Polled every second with no limit on repeats; it only stops once it has
                    // either shown the instructions or found no playable moves.
                    if (CardGame.Card.gameBoard.gameScreen.GetGameState != GameScreen.GameState.Playing)
                        return;

                    if (CardGame.Card.gameBoard.IsBoardBeingFilled())
                        return;
                    //There may be a chance that one of the instructions show
                    //blocking the show of these instructions.
                    if (CardGame.Card.gameBoard.gameScreen.GetMoveManager.DoesGameBoardContainPlayableMoves())
                    {
                        // Locks cursor, elements and shield timers so nothing changes on the board
                        // while the instructions run.
                        CardGame.Card.gameBoard.gameScreen.DisablePause();
                        CardGame.Card.gameBoard.gameScreen.GetCursor.Bind(Cursor.CursorBind.BindAll);
                        CardGame.Card.gameBoard.gameScreen.GetElementManager.Bind(ElementManager.Bindings.BindAll);
                        CardGame.Card.gameBoard.gameScreen.GetElementManager.BulkSetElementBindings(Element.ElementOptions.PauseShieldTimers);

                        instructionsSchedular.Reset();
                        instructionsSchedular.IsPaused = false;
                        // The scheduler runs the status message at 0 and the instruction viewer
                        // 4000 later.
                        instructionsSchedular.AddToLevel(0, 0);

                        //Stop the instructions timer
                        displayInstructionsTimer.RemoveFromWorld();
                        hasDisplayedInstructions = true;
                        // Flagged here, at scheduling time, so later parchment cards do not queue
                        // the instructions again.
                        StoryLineManager.HasEncounteredUnlockedCard = true;
                    }
                    else
                    {
                        displayInstructionsTimer.RemoveFromWorld();
                    }
                }), -1);
            displayInstructionsTimer.RemoveFromWorld();

            //Set up the instruction HUD with a scheduler.
            instructionsSchedular = new EventSchedular();
            instructionsSchedular.Schedule(()=> 
                {
                    //Show status message
                    StatusMessageManager.Show(
                        StatusMessageManager.Notifications.ForbiddenParchmentDiscovered,
                        false, 3500);
                }, 0);
            instructionsSchedular.Schedule(()=> 
                { 
                    //Darken the background and show the instrucitons
                    darken.Show();
                    // Closing undoes what the show step did: it toggles the pause back, unbinds
                    // the controls and enables pausing again.
                    instructions.Show(() =>
                        {
                            darken.Hide();
                            gameBoard.gameScreen.TogglePause();
                            gameBoard.gameScreen.GetCursor.Unbind(Cursor.CursorBind.BindAll);
                            gameBoard.gameScreen.GetElementManager.UnBind(ElementManager.Bindings.BindAll);
                            gameBoard.gameScreen.GetElementManager.BulkUnSetElementBindings(Element.ElementOptions.PauseShieldTimers);
                            gameBoard.gameScreen.EnablePause();
                        });
                    instructions.LockToChapter("ForbiddenParchments");
                    instructions.AddToWorld();
                    gameBoard.gameScreen.TogglePause();
                }, 4000);

            SetUpScripts();
        }

        /// <summary>
        /// Shared instruction viewer, drawn at 35500 so it sits above the board and the chain
        /// particles at 2505.
        /// </summary>
        static ParchmentCard()
        {
            instructions = new InstructionViewer("InstructionsDta//Instructions_ForbiddenParchment");
            instructions.DrawOrder = 35500;
            instructions.UpdateOrder = instructions.DrawOrder;
            instructions.CtrlDrawStatus = InstructionViewer.ControlDrawStatus.DrawBack;
            darken = new DesatDarkenAndBlur(155);
        }

        /// <summary>
        /// Set up scripts to make the parchment card more flashy
        /// </summary>
        void SetUpScripts()
        {
            GenericScript script = new GenericScript(
                new CurveBinding[]
                { 
                    new CurveBinding("Alpha"),

                    //Two "coordinates" of the vector will be placed into the air 
                    //array, and converted when retrieved from the script
                    new CurveBinding("Scale", "X, Y", ',')
                },
                CurveLoopType.Constant);

            // Alpha falls from 1 to 0 over 100 while the scale curve grows each frame's increment.
            script.AddKey("Alpha", new float[] { 1f }, 0);
            script.AddKey("Alpha", new float[] { 0f }, 100);

            //How much to expand each scale by
            script.AddKey<Vector2>("Scale", new Vector2(0f),
                Converters.Vector2ToFloats, 0);
            script.AddKey<Vector2>("Scale", new Vector2(0.1f),
                Converters.Vector2ToFloats, 100);

            breakScript = new GenericScriptPlayer(script);
            breakScript.EvaluateAction = new Action(() =>
                {
                    float a = breakScript.Evaluate("Alpha")[0];
                    chainBottom.Color = new Color(chainBottom.Color, a);
                    chainTop.Color = chainBottom.Color;
                    Vector2 scl = breakScript.Evaluate<Vector2>("Scale",
                        Converters.ConvertToVector2);
                    // Adds the evaluated value each frame, so the padlock keeps growing for the
                    // length of the script instead of reaching a fixed size.
                    chainBottom.Scale += scl;
                    chainTop.Scale += scl;
                });
            breakScript.ScriptCompletedEvent += new ScriptCompleted(() =>
                {
                    breakScript.Reset();
                    breakScript.RemoveFromWorld();
                    // Hides the padlock when the script ends, and Reset makes it visible again.
                    chainBottom.Visible = false;
                    chainTop.Visible = false;
                });

            PBCurve fade = new PBCurve();

            // Fades in 400, then holds at zero until 1000, so removal waits on the removeFromChain
            // cancel and the fade.
            fade.AddKey(0, 1);
            fade.AddKey(400, 0);
            fade.AddKey(1000, 0);

            cardFadeOutPlayer = new PBCurvePlayer(fade);
            cardFadeOutPlayer.EvaluateAction = new Action(() =>
                {
                    Color = new Color(Color, cardFadeOutPlayer.Evaluate());
                });
            cardFadeOutPlayer.ScriptCompletedEvent += new ScriptCompleted(() =>
                {
                    // Completion deletes the card, so the card is gone only once the fade player
                    // has finished.
                    DeleteCardFromGameBoard();
                    //Causes the last cascade effect for viewable cards in the second update
                    gameBoard.gameScreen.GetGameBoard.DropCards();
                });
        }
        #endregion

        #region Methods

        /// <summary>
        /// Plage the "ticking" sound the parchment card makes
        /// </summary>
        void Jingle()
        {
            if (CardGame.Card.gameBoard.gameScreen.GetGameState == 
                GameScreen.GameState.Playing)
            {
                // After the first chime at 1500, later chimes wait 12500; a chime skipped while
                // not playing keeps the old limit.
                Jitter(1000f, 5);
                sound.PlaySound("Chains");
                playJingleTimer.TimeLimit = 12500f;
            }
        }

        /// <summary>
        /// Show parchment card
        /// </summary>
        /// <param name="time">Time to allow for the shield to be present</param>
        public override void Show(float time)
        {
            // Starts the padlock transparent; Update copies the card colour onto it each frame
            // afterwards.
            chainBottom.Color = Color.TransparentWhite;
            chainTop.Color = Color.TransparentWhite;

            base.Show(time);
        }

        /// <summary>
        /// Recycle the parchment card
        /// </summary>
        public override void Recycle()
        {
            playJingleTimer.Reset();
            playJingleTimer.RemoveFromWorld();
            sound.StopAllInstancesOf("UnlockedSparkle", Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
            base.Recycle();
        }

        /// <summary>
        /// Reset the parchment card
        /// </summary>
        public override void Reset()
        {
            IsUnreadable = true;
            playJingleTimer.Reset();
            playJingleTimer.RemoveFromWorld();
            // Sparkles are frozen and the hide timer re-armed so a reused card never keeps the
            // last unlock effect.
            sparkleSystem.FreezeSystem();
            hideSparkleTimer.Reset();
            hideSparkleTimer.Resume();
            hideSparkleTimer.AddToLevel(0, 0);
            chainTop.Visible = true;
            chainBottom.Visible = true;
            sound.StopAllInstancesOf("UnlockedSparkle", Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
            base.Reset();
        }

        /// <summary>
        /// Callback event for when the player adds the parchment card to the chain
        /// </summary>
        public override void AddedToChain()
        {
            //Only remove the card if the player has broken it
            if (!IsUnreadable)
            {
                removeFromChain.Reset();
                removeFromChain.Resume();
                removeFromChain.AddToLevel(0, 0);

                cardFadeOutPlayer.Reset();
                cardFadeOutPlayer.Play();
                //This player must fade out the parchment card, so it must act like the one deleting it
                cardFadeOutPlayer.AddToLevel(0, 0);

                // Must be set before UnlockNext so the hide callback can resume the game and
                // restore the music.
                StoryLineManager.HideEvent = this.ParchmentScreenHidden;
                // Pauses here; ParchmentScreenHidden toggles it back.
                CardGame.Card.gameBoard.gameScreen.TogglePause();
                StoryLineManager.UnlockNext();

                sound.StopAllInstancesOf("UnlockedSparkle", Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
                // Music drops to 50 while the tune plays, and goes back to 100 when the screen
                // hides.
                sound.FadeVariable("Game Music", 50f, 2500f, "Volume");
                sound.PlaySound("Small_Piano_Tune");
            }
        }

        void ParchmentScreenHidden()
        {
            darken.Hide();
            CardGame.Card.gameBoard.gameScreen.TogglePause();
            sound.FadeVariable("Game Music", 100f, 2500f, "Volume");
        }

        #region Overridden Methods

        /// <summary>
        /// Add the parchment card to the gameboard
        /// </summary>
        /// <param name="gameBoard">Reference to the main gameboard</param>
        /// <param name="slot">Slot/Coordinate for this parchment card</param>
        /// <param name="relativeDraw">Drawing of this parchment card</param>
        public override void AddToBoard(GameBoard gameBoard, Point slot, int relativeDraw)
        {
            // Instructions only appear before any story screen is unlocked (-1) and only if not
            // already shown.
            if (!hasDisplayedInstructions && 
                StoryLineManager.GetMaxUnlockedScreen == -1)
            {
                //Show instructions when pre-conditions are met and player isn't engaged in
                //any other instructions.
                displayInstructionsTimer.Reset();
                displayInstructionsTimer.Resume();
                displayInstructionsTimer.AddToLevel(0, 0);
            }
            playJingleTimer.TimeLimit = 1500f; //Wait 1.5 seconds before playing the jingle
            playJingleTimer.Reset();
            playJingleTimer.Resume();
            playJingleTimer.AddToLevel(0, 0);
            base.AddToBoard(gameBoard, slot, relativeDraw);
        }

        /// <summary>
        /// /Delete the parchment card
        /// </summary>
        protected override void DeleteCardFromGameBoard()
        {
            playJingleTimer.Reset();
            playJingleTimer.RemoveFromWorld();
            sound.StopAllInstancesOf("UnlockedSparkle", Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
            base.DeleteCardFromGameBoard();
        }

        /// <summary>
        /// Callback event for the bulk explosion of this card
        /// </summary>
        /// <param name="explosionSize">Size of the explosion</param>
        /// <param name="intensity">Intensity of the explosion</param>
        public override void BulkExplode(Vector2 explosionSize, float intensity)
        {
            UnlockCard();
        }

        /// <summary>
        /// Callback event for the Holy Flame Explosion of this card
        /// </summary>
        public override void HolyFlameExplode()
        {
            gameBoard.gameScreen.GetExplosionManager.ReleaseHolyCardExplosion(Coords);
            UnlockCard();
        }
        #endregion

        #region Effects

        /// <summary>
        /// Break the unreadable parchment card, and begin play holy symbol effect
        /// </summary>
        void Break()
        {
            sound.PlaySound("ChainBreak");
            IsUnreadable = false;
            breakScript.Reset();
            breakScript.Play();
            breakScript.AddToLevel(0, 0);
            SetParticleRectangle(chainSystem1);
            SetParticleRectangle(chainSystem2);
            chainSystem1.Reset();
            chainSystem2.Reset();
            // Bursts every particle at once, so the chain fragments are only emitted one time.
            chainSystem1.Burst(this.Coords, chainSystem1.ParticleCount); //One time burst, don't want system to keep emitting
            chainSystem2.Burst(this.Coords, chainSystem2.ParticleCount);
            chainSystem1.AddToLevel(0, 0);
            chainSystem2.AddToLevel(0, 0);
        }

        /// <summary>
        /// Unlock the parchment card
        /// </summary>
        void UnlockCard()
        {
            // Guards against a second explosion granting the 1000 bonus again or replaying the
            // break.
            if (!IsUnreadable)
                return;

            // Break runs as the jitter callback, so the lock only opens once the 125 shake ends.
            Jitter(125f, 6, Break);
            sound.PlaySound("UnlockedSparkle");
            sparkleSystem.Visible = true;
            sparkleSystem.Enabled = true;
            sparkleSystem.UnFreeze();
            playJingleTimer.Reset();
            playJingleTimer.Pause();
            playJingleTimer.RemoveFromWorld();
            specialText.Show(this);
            gameBoard.gameScreen.GetElementManager.GiveBonus(1000);
        }
        #endregion

        /// <summary>
        /// Set the bounds for the particle systems
        /// </summary>
        /// <param name="system">The particle system to set the bounds of</param>
        void SetParticleRectangle(DynamicParticleSystem system)
        {
            // Bounds centred on the card; e.g. 100x140 at scale 1 on (300,200) gives rectangle
            // (250,130,100,140).
            int width = (int) (SourceRectangle.Value.Width * Scale.X);
            int height = (int) (SourceRectangle.Value.Height * Scale.Y);
            int x = (int) (Coords.X - width/2.0f);
            int y = (int) (Coords.Y - height/2.0f);

            system.SetParticleBounds(new Rectangle(x, y, width, height));
        }
        #endregion

        #region Overridden Methods, Properties
        public override void Update(GameTime gameTime)
        {
            if (Enabled)
            {
                base.Update(gameTime);

                if (sparkleSystem.Enabled) 
                {
                    sparkleSystem.Update(gameTime);
                    sparkleSystem.Coords = Coords;
                    SetParticleRectangle(sparkleSystem);
                    
                }

                // Each frame the padlock follows the card and sits slightly larger (+0.14 and
                // +0.135) so it wraps the card.
                chainBottom.Coords = Coords;
                //Give it a slight offset so it looks like a standing 3d image
                chainTop.Coords = Coords + new Vector2(1f, 0f);
                //Make this card just a little bit lager so it's padlock can go around it
                chainBottom.Scale = Scale + new Vector2(.14f);
                chainTop.Scale = Scale + new Vector2(.135f);
                chainBottom.Color = Color;
                chainTop.Color = Color;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (Visible)
            {
                if(sparkleSystem.Visible)
                    sparkleSystem.Draw(gameTime);
                // Bottom chain drawn before the card and top after, so the padlock looks wrapped
                // around it.
                if (chainBottom.Visible)
                    chainBottom.Draw(gameTime);
                base.Draw(gameTime);

                if (chainTop.Visible)
                    chainTop.Draw(gameTime);
            }
        }
        #endregion
    }
}
