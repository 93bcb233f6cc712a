/*
 * A board cursor that player one steers with the left thumbstick or D-pad over 5 columns (0–4) and
 * 4 rows (0–3). It builds, bursts and cancels card chains through the GameScreen's managers. In
 * NonSelecting state it roams freely. Pressing A on a card allowed to start a chain switches to
 * Selecting. Moves are then limited to the eight slots around selectionBase, the last accepted
 * card, and each step replaces the chain's tentative last card. A on selectionBase arms a burst
 * and a second A explodes the chain; B and X back out, and Y asks for help. The sprite springs
 * toward desiredLocation, fades and scales in on Show and out on Hide, and on a portal warp is
 * drawn twice.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpriteSheetRuntime;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using PixelBurst_Core;

namespace CardGame
{
    public class Cursor : PBComponent
    {
        [Flags]
        public enum CursorBind
        {
            BindNone = 0,
            BindMovement = 1 << 0,

            BindSelection = 1 << 1,
            BindCancelAll = 1 << 2,

            BindCancelLast = 1 << 3,
            BindHelp = 1 << 4,
            
            BindAll = 0x1F,
        }

        private static Random random = new Random();
        
        public enum CursorState
        {
            NonSelecting,
            Selecting,
        }

        public enum CursorStatusState
        {
            None,
            CantSelect,
            Locked,
            Burst
        }


        /// <summary>
        /// Spring state: the sprite position is pulled toward desiredLocation, the pixel position
        /// of currentSlot. CalculateForce fills springForces, and only its first entry is used.
        /// </summary>
        private InputManager input;

        private Spring spring;
        private Vector2[] springForces;
        private Vector2 desiredLocation;

        /// <summary>
        /// Slot under the cursor, with X as the column and Y as the row.
        /// </summary>
        private Point currentSlot;
        private Point START_INDEX = new Point(0, 0);
        private Sprite cursor;

        private GameScreen gameScreen;

        private SoundManager sound;

        private ColorCurvePlayer cursorFadeIn;
        private ColorCurvePlayer cursorFadeOut;
        private ColorCurvePlayer outlineUndulate;
        private PBCurvePlayer cursorScaleIn;
        private PBCurvePlayer cursorScaleOut;

        private PBCurvePlayer warpIn;
        private PBCurvePlayer warpOut;
        private ColorCurvePlayer warpInFade;
        private ColorCurvePlayer warpOutFade;

        /// <summary>
        /// A 3×3 window around selectionBase. It may extend to -1 or one past the board edge;
        /// HandleMovement and BrightenSurrounding cope with that.
        /// </summary>
        private Point minSelectionBounds;
        private Point maxSelectionBounds;

        /// <summary>
        /// brightenSurroundingTimer calls BrightenSurrounding when it rings. That call does work
        /// only when isBrightenEnabledTimer (1500 ms) is ringing too.
        /// </summary>
        private Timer brightenSurroundingTimer;
        private Timer isBrightenEnabledTimer;

        /// <summary>
        /// Reset to 0 on every playable move and incremented on every illegal one.
        /// </summary>
        private int consecutiveIllegalMoves;

        private CursorState state;
        private CursorStatusState cursorStatusState;
        private CursorBind bindFlags;

        /// <summary>
        /// True when the previous Selecting move landed on a card that could not join. No tentative
        /// card was added then, so the next move must not remove one.
        /// </summary>
        private bool wasLastSlotUnselectable;
        private bool isWarping;
        /// <summary>
        /// Milliseconds a direction must be held before movement auto-repeats.
        /// </summary>
        private float slideTime = 450;
        /// <summary>
        /// Screen position the cursor left when it last warped, so the old image can be drawn
        /// fading out there.
        /// </summary>
        private Vector2 oldWarpSlotCoords;

        public CursorState State
        {
            get
            {
                return state;
            }
        }

        public Point Slot
        {
            get 
            {
                return currentSlot;
            }
        }

        public CursorStatusState GetCursorStatusState
        {
            get
            {
                return cursorStatusState;
            }
        }

        public Vector2 Coords
        {
            get
            {
                return cursor.Coords;
            }
        }

        /// <summary>
        /// Auto-repeat interval in milliseconds once a direction has been held past slideTime.
        /// </summary>
        private Timer moveTimer;

        /// <summary>
        /// Slot of the last accepted chain card, and the centre of the movement window. It is (-1,
        /// -1) while no chain exists, so it never equals a real slot.
        /// </summary>
        private Point selectionBase;

        public Cursor(GameScreen gameScreen)
        {
            Game game = Game;

            // The cursor stays hidden and inert until Show is called.
            Visible = false;
            Enabled = false;
            input = InputManager.GetInputManager();

            this.gameScreen = gameScreen;

            state = CursorState.NonSelecting;

            sound = SoundManager.GetSoundManager();

            SpriteSheet sheet = game.Content.Load<SpriteSheet>("GameSpriteSheet");
            cursor = new Sprite();
            cursor.Texture = sheet.Texture;
            cursor.SourceRectangle = sheet["CardSelector4"];
            cursor.Origin = new Vector2(cursor.SourceRectangle.Value.Width / 2, cursor.SourceRectangle.Value.Height / 2);

            desiredLocation = gameScreen.GetGameBoard.GetSlotPos(ref START_INDEX);
            cursor.Coords = desiredLocation;

            // Fully transparent until the fade-in curve brings the colour up.
            cursor.Color = Color.TransparentWhite;

            springForces = new Vector2[2];
            spring = new Spring(0.0f, 3.65f);

            moveTimer = new Timer(85);

            // These status objects are not stored here. PadLockStatus's base constructor adds
            // itself to the level and follows this cursor's coordinates.
            new NoSelectStatus(this);
            new PadLockStatus(this);
            new BurstStatus(this);

            selectionBase = new Point();
            selectionBase.X = -1;
            selectionBase.Y = -1;

            SetUpCurves();

            // Both timers are removed from the world and advanced explicitly in Update. The
            // brighten timer also starts paused with a limit of 0 and waits for Show or a chain
            // start.
            brightenSurroundingTimer = new Timer(0, BrightenSurrounding);
            brightenSurroundingTimer.Pause();
            brightenSurroundingTimer.RemoveFromWorld();
            isBrightenEnabledTimer = new Timer(1500);
            isBrightenEnabledTimer.RemoveFromWorld();

            DrawOrder = 500;
        }

        private void SetUpCurves()
        {
            ColorCurve cursorFadeInCurve = new ColorCurve();
            cursorFadeInCurve.AddColorKey(Color.TransparentWhite, 0);
            cursorFadeInCurve.AddColorKey(Color.White, 350);
            cursorFadeIn = new ColorCurvePlayer(cursorFadeInCurve);
            cursorFadeIn.Pause();
            // Every player starts paused until Show, Hide or WarpTo plays it. The fade-in ends by
            // pinning the colour to full white.
            cursorFadeIn.ScriptCompletedEvent += new ScriptCompleted(delegate() { cursor.Color = Color.White; });

            ColorCurve cursorFadeOutCurve = new ColorCurve();
            cursorFadeOutCurve.AddColorKey(Color.White, 0);
            cursorFadeOutCurve.AddColorKey(Color.TransparentWhite, 350);
            cursorFadeOut = new ColorCurvePlayer(cursorFadeOutCurve);
            cursorFadeOut.Pause();
            // The fade-out also resets the colour to white when it finishes. The sprite is hidden
            // through the scale-out's completion, and both curves last 350 ms.
            cursorFadeOut.ScriptCompletedEvent += new ScriptCompleted(delegate() { cursor.Color = Color.White; });

            ColorCurve warpOutFadeCurve = new ColorCurve();
            // warpOutFade goes from transparent to white and warpInFade does the reverse.
            // DrawCursor pairs warpIn with warpInFade at the old position, and warpOut with
            // warpOutFade at the new one.
            warpOutFadeCurve.AddColorKey(Color.TransparentWhite, 0);
            warpOutFadeCurve.AddColorKey(Color.White, 200);
            warpOutFade = new ColorCurvePlayer(warpOutFadeCurve);
            warpOutFade.Pause();

            ColorCurve warpInFadeCurve = new ColorCurve();
            warpInFadeCurve.AddColorKey(Color.White, 0);
            warpInFadeCurve.AddColorKey(Color.TransparentWhite, 200);
            warpInFade = new ColorCurvePlayer(warpInFadeCurve);
            warpInFade.Pause();

            ColorCurve outlineUndulateCurve = new ColorCurve();
            outlineUndulateCurve.AddColorKey(Color.TransparentWhite, 0);
            outlineUndulateCurve.AddColorKey(Color.White, 2500);
            outlineUndulateCurve.AddColorKey(Color.TransparentWhite, 5000);
            outlineUndulate = new ColorCurvePlayer(outlineUndulateCurve);
            outlineUndulate.PlayCount = -1;
            outlineUndulate.EvaluateAction = delegate() 
            {
            };
            outlineUndulate.Pause();

            PBCurve cursorScaleInCurve = new PBCurve();
            cursorScaleInCurve.AddKey(new CurveKey(0, 1.15f));
            cursorScaleInCurve.AddKey(new CurveKey(350, 1));
            cursorScaleIn = new PBCurvePlayer(cursorScaleInCurve);
            cursorScaleIn.Pause();

            PBCurve cursorScaleOutCurve = new PBCurve();
            cursorScaleOutCurve.AddKey(new CurveKey(0, 1f));
            // The scale-out grows the sprite from 1 to 1.15 over 350 ms, and its completion runs
            // HideCursor, which does the real hiding.
            cursorScaleOutCurve.AddKey(new CurveKey(350, 1.15f));
            cursorScaleOut = new PBCurvePlayer(cursorScaleOutCurve);
            cursorScaleOut.Pause();
            cursorScaleOut.ScriptCompletedEvent += new ScriptCompleted(HideCursor);

            PBCurve warpInCurve = new PBCurve();
            warpInCurve.AddKey(new CurveKey(0, 1f));
            warpInCurve.AddKey(new CurveKey(200, .85f));
            warpIn = new PBCurvePlayer(warpInCurve);
            warpIn.Pause();

            PBCurve warpOutCurve = new PBCurve();
            warpOutCurve.AddKey(new CurveKey(0, .85f));
            warpOutCurve.AddKey(new CurveKey(200, 1f));
            warpOut = new PBCurvePlayer(warpOutCurve);
            warpOut.Pause();
            warpOut.ScriptCompletedEvent += new ScriptCompleted(delegate()
                {
                    // Ends the double draw and restores normal scale once the cursor has fully
                    // grown in at the new slot.
                    isWarping = false;
                    cursor.Scale = Vector2.One;
                });
        }

        public void Bind(CursorBind bindFlags)
        {
            // Replaces every flag at once. Unbind clears only the given bits.
            this.bindFlags = bindFlags;
        }

        public void Unbind(CursorBind unbindFlags)
        {
            bindFlags &= ~unbindFlags;
        }

        public bool IsBound(CursorBind flag)
        {
            // True only when all bits of flag are set, so IsBound(BindNone) is always true.
            return (bindFlags & flag) == flag;
        }

        /// <summary>
        /// Shows the Cursor in it's default position. (0,0)
        /// </summary>
        public void Show()
        {
            Show(START_INDEX);
        }

        /// <summary>
        /// Shows the Cursor at the selected slot.
        /// </summary>
        /// <param name="slot">The slot the cursor will be shown at.</param>
        public void Show(Point slot)
        {
            // Pausing the scale-out stops a Hide in progress before its completion can run
            // HideCursor and cancel the new session.
            Visible = true;
            Enabled = true;

            cursorScaleOut.Pause();
            cursorScaleIn.Reset();
            cursorScaleIn.Play();

            cursorFadeOut.Pause();
            cursorFadeIn.Reset();
            cursorFadeIn.Play();

            outlineUndulate.Reset();
            outlineUndulate.Play();
            outlineUndulate.AddToLevel(0, 0);

            // The cursor snaps straight to the slot instead of sliding, and any previous chain
            // base is forgotten.
            currentSlot = slot;
            state = CursorState.NonSelecting;
            cursor.Color = Color.TransparentWhite;

            desiredLocation = gameScreen.GetGameBoard.GetSlotPos(ref slot);
            cursor.Coords = desiredLocation;


            selectionBase.X = -1;
            selectionBase.Y = -1;


            gameScreen.GetChainManager.DisplayCard(currentSlot);
            
            // Both brighten timers restart from zero, so neighbour brightening waits at least 1500
            // ms after showing.
            isBrightenEnabledTimer.Reset();
            isBrightenEnabledTimer.Resume();
            brightenSurroundingTimer.Reset();
            brightenSurroundingTimer.Resume();
        }

        /// <summary>
        /// Hides the cursor.
        /// </summary>
        public void Hide()
        {
            // Visible and Enabled stay true during the 350 ms animations, so Update keeps running
            // until HideCursor fires.
            state = CursorState.NonSelecting;
            cursorStatusState = CursorStatusState.None;

            cursorFadeIn.Pause();
            cursorFadeOut.Reset();
            cursorFadeOut.Play();

            cursorScaleIn.Pause();
            cursorScaleOut.Reset();
            cursorScaleOut.Play();

            isBrightenEnabledTimer.Reset();
            isBrightenEnabledTimer.Pause();
            brightenSurroundingTimer.Reset();
            brightenSurroundingTimer.Pause();

            ErrorCardHelp.HideAll();
        }

        private void HideCursor()
        {
            // The cursor turns off only when the scale-out completes. At that point the chain and
            // the hand are cancelled and the component is removed from the world.
            Visible = false;
            Enabled = false;

            gameScreen.GetChainManager.CancelChain();
            gameScreen.GetHandManager.CancelHand();
            RemoveFromWorld();
        }

        private void CheckForLockedState()
        {
            Card lastCard = gameScreen.GetChainManager.RetrieveLastCardInChain();

            // The cursor locks only when the last chain card is a Jester sitting on selectionBase,
            // which means it was just accepted. Locking also stops neighbour brightening.
            if (lastCard.Suite == Card.CardSuite.Jester)
            {
                if (lastCard.OccupiedSlot.Equals(selectionBase))
                {
                    sound.PlaySound("Lock");
                    cursorStatusState = CursorStatusState.Locked;
                    PauseBrightenSurrounding();
                }
            }
        }

        private void SetGeneralSelectionStatus(Point desiredSlot)
        {
            // This runs only while Selecting. Outside a chain the status is always cleared.
            if (state != CursorState.Selecting)
            {
                cursorStatusState = CursorStatusState.None;
                return;
            }

            Card desiredCard = gameScreen.GetGameBoard.GetCard(ref desiredSlot);
            // For a non-Twin card: stepping back onto the base card is allowed, but any other card
            // already in the chain is marked CantSelect. A Twin is refused once the chain already
            // holds two twins. GetCard is not null-checked because HandleMovement returns earlier
            // for empty slots while Selecting.
            if (desiredCard.Suite != Card.CardSuite.Twin)
            {
                if (gameScreen.GetChainManager.IsCardInChain(desiredCard) && 
                    !selectionBase.Equals(desiredSlot))
                {
                    cursorStatusState = CursorStatusState.CantSelect;
                    return;
                }
            }
            else
            {
                if (gameScreen.GetChainManager.GetTwinCount() >= 2)
                {
                    cursorStatusState = CursorStatusState.CantSelect;
                    return;
                }
            }

            cursorStatusState = CursorStatusState.None;
        }

        private void BrightenSurrounding()
        {
            // This acts only once the enable timer has also rung. It releases burst status on
            // every card in the 3×3 window except the base. Example: base (0,2) gives columns
            // -1..1 and rows 1..3; column -1 is skipped, leaving 5 cards.
            if (isBrightenEnabledTimer.IsRinging)
            {
                Point indexCheck = new Point(0, 0);
                for (int i = minSelectionBounds.X; i <= maxSelectionBounds.X; i++)
                {
                    if (i == -1 || i > 4)
                    {
                        continue;
                    }

                    indexCheck.X = i;
                    for (int j = minSelectionBounds.Y; j <= maxSelectionBounds.Y; j++)
                    {
                        if (j == -1 || j > 3)
                        {
                            continue;
                        }

                        indexCheck.Y = j;

                        if (indexCheck != selectionBase)
                        {
                            Card temp = gameScreen.GetGameBoard.GetCard(ref indexCheck);
                            if (temp != null)
                            {
                                temp.ReleaseBurstStatus();
                            }
                        }
                    }
                }

                // After the first run the interval becomes 3500 ms, and the enable timer restarts
                // its 1500 ms gate.
                brightenSurroundingTimer.TimeLimit = 3500;
                brightenSurroundingTimer.Reset();
                isBrightenEnabledTimer.Reset();
            }
        }

        public void PauseBrightenSurrounding()
        {
            // Sets the limit back to 0, its value from the constructor, and holds the timer still
            // until it is resumed.
            brightenSurroundingTimer.TimeLimit = 0;
            brightenSurroundingTimer.Reset();
            brightenSurroundingTimer.Pause();
        }

        public void UnpauseBrightenSurrounding()
        {
            brightenSurroundingTimer.Resume();
        }


        private void HandleMovement(Point desiredSlot)
        {
            // Locked and Burst freeze the cursor in place. The player must unlock or disarm first.
            if (cursorStatusState == CursorStatusState.Locked)
            {
                return;
            }
            if (cursorStatusState == CursorStatusState.Burst)
            {
                return;
            }
            if (StatusMessageManager.ActiveScreen == StatusMessageManager.Notifications.InvalidMove)
            {
                StatusMessageManager.ForceHide();
            }

            // While Selecting, an empty slot is refused. While roaming, the cursor slides along
            // the row and then the column to an occupied slot, or stays where it is if none fits.
            if (gameScreen.GetGameBoard.IsSlotNull(ref desiredSlot))
            {
                if (state == CursorState.Selecting)
                {
                    return;
                }

                if (desiredSlot.X != currentSlot.X)
                {
                    desiredSlot = FindNearestRowNonNullSlot(desiredSlot, desiredSlot.Y);
                }

                if (desiredSlot.Y != currentSlot.Y)
                {
                    desiredSlot = FindNearestColumnNonNullSlot(desiredSlot, desiredSlot.X);
                }
            }

            if (state == CursorState.Selecting)
            {
                // A Selecting move is refused onto a slot on hold or outside the 3×3 window around
                // selectionBase.
                if (gameScreen.GetGameBoard.IsHoldIssued(desiredSlot))
                {
                    return;
                }

                if (desiredSlot.X < minSelectionBounds.X || desiredSlot.X > maxSelectionBounds.X ||
                    desiredSlot.Y < minSelectionBounds.Y || desiredSlot.Y > maxSelectionBounds.Y)
                {
                    return;
                }
            }

            SetGeneralSelectionStatus(desiredSlot);

            switch (state)
            {
                case CursorState.Selecting:
                    {
                        Card desiredCard = gameScreen.GetGameBoard.GetCard(ref desiredSlot);
                        Card currentCard = gameScreen.GetGameBoard.GetCard(ref currentSlot);


                        bool isUnselectable;
                        if (desiredCard.Suite == Card.CardSuite.Twin)
                        {
                            if (selectionBase != desiredCard.OccupiedSlot)
                            {
                                isUnselectable = (gameScreen.GetChainManager.GetTwinCount() >= 2);
                            }
                            else
                            {
                                isUnselectable = true;
                            }
                        }
                        else
                        {
                            isUnselectable = gameScreen.GetChainManager.IsCardInChain(desiredCard);
                        }

                        // A selectable target replaces the tentative last card. Nothing is removed
                        // when the cursor is leaving the base, or when the last move added
                        // nothing. Example: chain [A at base (1,1)]: moving to B at (2,1) gives
                        // [A,B], moving to C at (2,2) gives [A,C], and moving back to (1,1)
                        // removes C, giving [A].
                        if (!isUnselectable)
                        {
                            if (!currentSlot.Equals(selectionBase) && !wasLastSlotUnselectable)
                            {
                                gameScreen.GetChainManager.RemoveFromChain();
                            }

                            gameScreen.GetChainManager.AddToChain(desiredSlot);
                            wasLastSlotUnselectable = false;
                        }
                        else
                        {
                            Card lastCard = gameScreen.GetChainManager.RetrieveLastCardInChain();

                            // On an unselectable target the tentative card is dropped unless the
                            // last card is the base itself, which must stay in the chain.
                            if (!lastCard.OccupiedSlot.Equals(selectionBase))
                            {
                                gameScreen.GetChainManager.RemoveFromChain();
                            }

                            wasLastSlotUnselectable = true;
                        }
                        break;
                    }
            }

            // The slide sound plays only when the slot actually changes, not when a refused move
            // leaves it the same.
            if (currentSlot != desiredSlot)
            {
                sound.PlaySound("CursorSlide");
            }

            currentSlot = desiredSlot;
            // Only the target changes here; UpdateSpring moves the sprite toward it over the next
            // frames.
            desiredLocation = gameScreen.GetGameBoard.GetSlotPos(ref currentSlot);
        }



        private void PushRight()
        {
            Point next = currentSlot;
            // Each Push checks the board edge (columns 0–4, rows 0–3) before HandleMovement sees
            // the slot.
            ++next.X;
            if (next.X > 4)
            {
                return;
            }
            HandleMovement(next);
        }

        private void PushLeft()
        {
            Point next = currentSlot;
            --next.X;
            if (next.X < 0)
            {
                return;
            }
            HandleMovement(next);
        }

        private void PushUp()
        {
            Point next = currentSlot;
            --next.Y;
            if (next.Y < 0)
            {
                return;
            }
            HandleMovement(next);
        }

        private void PushDown()
        {
            Point next = currentSlot;
            ++next.Y;
            if (next.Y > 3)
            {
                return;
            }
            HandleMovement(next);

        }

        private void WarpTo(Point slot)
        {
            sound.PlaySound("CursorWarp");
            isWarping = true;
            // The old position is kept for the fading image. The sprite and its target both snap
            // to the new slot, so the spring does not slide the cursor across the board.
            oldWarpSlotCoords = cursor.Coords;

            warpOut.Reset();
            warpIn.Reset();
            warpOutFade.Reset();
            warpInFade.Reset();
            warpOut.Play();
            warpIn.Play();
            warpOutFade.Play();
            warpInFade.Play();

            Vector2 slotPos = gameScreen.GetGameBoard.GetSlotPos(ref slot);
            cursor.Coords = slotPos;
            desiredLocation = slotPos;

        }

        private void UpdateMovement(GameTime gameTime)
        {
            // A first press moves once. After slideTime (450 ms) of holding, a step comes each
            // time moveTimer rings (85 ms) and the timer is reset after each step. Each direction
            // is checked on its own, so a right step and a down step can both happen in one frame.
            if ((bindFlags & CursorBind.BindMovement) != CursorBind.BindMovement)
            {
                if (input.ButtonClicked(Buttons.LeftThumbstickRight, PlayerIndex.One) || 
                    (input.ButtonHeldDuration(Buttons.LeftThumbstickRight, PlayerIndex.One) > slideTime && moveTimer.IsRinging) || 
                    input.ButtonClicked(Buttons.DPadRight, PlayerIndex.One) || 
                    (input.ButtonHeldDuration(Buttons.DPadRight, PlayerIndex.One) > slideTime && moveTimer.IsRinging))
                {
                    moveTimer.Reset();
                    PushRight();
                }

                if (input.ButtonClicked(Buttons.LeftThumbstickDown, PlayerIndex.One) ||
                    (input.ButtonHeldDuration(Buttons.LeftThumbstickDown, PlayerIndex.One) > slideTime && moveTimer.IsRinging) ||
                    input.ButtonClicked(Buttons.DPadDown, PlayerIndex.One) ||
                    (input.ButtonHeldDuration(Buttons.DPadDown, PlayerIndex.One) > slideTime && moveTimer.IsRinging))
                {
                    moveTimer.Reset();
                    PushDown();
                }

                if (input.ButtonClicked(Buttons.LeftThumbstickLeft, PlayerIndex.One) ||
                    (input.ButtonHeldDuration(Buttons.LeftThumbstickLeft, PlayerIndex.One) > slideTime && moveTimer.IsRinging) ||
                    input.ButtonClicked(Buttons.DPadLeft, PlayerIndex.One) ||
                    (input.ButtonHeldDuration(Buttons.DPadLeft, PlayerIndex.One) > slideTime && moveTimer.IsRinging))
                {
                    moveTimer.Reset();
                    PushLeft();
                }

                if (input.ButtonClicked(Buttons.LeftThumbstickUp, PlayerIndex.One) ||
                    (input.ButtonHeldDuration(Buttons.LeftThumbstickUp, PlayerIndex.One) > slideTime && moveTimer.IsRinging) ||
                    input.ButtonClicked(Buttons.DPadUp, PlayerIndex.One) ||
                    (input.ButtonHeldDuration(Buttons.DPadUp, PlayerIndex.One) > slideTime && moveTimer.IsRinging))
                {
                    moveTimer.Reset();
                    PushUp();
                }
            }
        }

        private void UpdateInput(GameTime gameTime)
        {
            // Movement runs before the A, B, X and Y handlers, so they act on this frame's slot.
            // DisplayCard comes last, so the card it shows matches where the cursor ended up.
            UpdateMovement(gameTime);

            HandleCardManipulation();
            RemoveEntireChain();
            RemoveLastCard();
            RequestHelp();
            WarpCursor();            
            
            gameScreen.GetChainManager.DisplayCard(currentSlot);
        }

        private void HandleCardManipulation()
        {

            if ((bindFlags & CursorBind.BindSelection) != CursorBind.BindSelection)
            {
                if (input.ButtonClicked(Buttons.A, PlayerIndex.One))
                {
                    // A does nothing while the cursor is on a CantSelect card, an empty slot, or
                    // while the chain, the slot or the rocket manager has a hold issued.
                    if (cursorStatusState != CursorStatusState.CantSelect)
                    {
                        if (!gameScreen.GetGameBoard.IsSlotNull(ref currentSlot) &&
                            !gameScreen.GetChainManager.IsHoldIssued &&
                            !gameScreen.GetGameBoard.IsHoldIssued(currentSlot) &&
                            !gameScreen.GetRocketManager.IsHoldIssued())
                        {
                            // A on selectionBase tries to burst. Anywhere else it starts a chain
                            // if none exists, or tries to extend the current one.
                            if (!currentSlot.Equals(selectionBase))
                            {

                                if (gameScreen.GetChainManager.GetChainLength == 0)
                                {

                                    Card currentCard = gameScreen.GetGameBoard.GetCard(ref currentSlot);

                                    // The move manager decides whether this card may begin a
                                    // chain. If it refuses, the player gets the illegal-move sound
                                    // and the arrows wiggle.
                                    if (gameScreen.GetMoveManager.CanCardBeFirst(currentCard))
                                    {
                                        StartChain(currentCard);
                                    }
                                    else
                                    {
                                        sound.PlaySound("IllegalMove");
                                        gameScreen.GetArrowManager.SetWiggleState();
                                    }
                                }
                                else
                                {
                                    ApplyCardToChain();

                                }
                            }
                            else
                            {
                                BurstChain();
                            }
                        }
                    }
                }
            }
        }

        private void BurstChain()
        {
            if (gameScreen.GetChainManager.GetChainLength > 0)
            {
                Card last = gameScreen.GetChainManager.RetrieveLastCardInChain();
                // A burst needs at least two cards, and the last card may not be a Bridge, Portal,
                // Guardian or Twin. The first A arms it, which freezes movement and stops
                // brightening; the second A explodes the chain and ends selection.
                if (gameScreen.GetChainManager.GetChainLength > 1 &&
                    last.Suite != Card.CardSuite.Bridge &&
                    last.Suite != Card.CardSuite.Portal &&
                    last.Suite != Card.CardSuite.Guardian &&
                    last.Suite != Card.CardSuite.Twin)
                {
                    if (cursorStatusState == CursorStatusState.Burst)
                    {
                        gameScreen.GetChainManager.ExplodeChain();
                        gameScreen.GetExplosionManager.SpeedUpStatBurstGlows(2.0f);
                        EndChain();
                    }
                    else
                    {
                        cursorStatusState = CursorStatusState.Burst;
                        gameScreen.GetChainManager.ReleaseBurstStatus();
                        gameScreen.GetArrowManager.SetBurstState();
                        PauseBrightenSurrounding();
                    }
                }
            }
        }

        private void StartChain(Card currentCard)
        {
            state = CursorState.Selecting;

            sound.PlaySound("BeginChain");

            gameScreen.GetChainManager.AddToChain(currentSlot);
            currentCard.AddedToChain();

            brightenSurroundingTimer.Reset();
            brightenSurroundingTimer.Resume();
            // selectionBase must be set before CheckForLockedState, which compares the last card's
            // slot against it. A Jester as the first card therefore locks at once.
            selectionBase = currentSlot;
            RecalculateMovementBounds();
            CheckForLockedState();

            gameScreen.GetHelpManager.KillSelection();
        }

        private void ApplyCardToChain()
        {
            Card baseCard = gameScreen.GetGameBoard.GetCard(ref selectionBase);
            Card currentCard = gameScreen.GetGameBoard.GetCard(ref currentSlot);

            // The card under the cursor was already added as the tentative end by HandleMovement.
            // The chain manager judges that chain, and a playable move makes the card the new
            // base.
            if (gameScreen.GetChainManager.IsMovePlayable())
            {
                selectionBase = currentSlot;

                sound.PlaySound("BeginChain");

                RecalculateMovementBounds();
                CheckForLockedState();
                gameScreen.GetArrowManager.SetPressState();
                consecutiveIllegalMoves = 0;

                currentCard.AddedToChain();




                // Entering a portal moves the base to its partner's slot and warps the sprite
                // there. It then adds the partner to the chain, so a pair of portals sits at the
                // end.
                if (currentCard is PortalCard)
                {
                    PortalCard castedPortal = (PortalCard)currentCard;
                    currentSlot = castedPortal.OtherPortal.OccupiedSlot;

                    selectionBase = currentSlot;
                    RecalculateMovementBounds();
                    WarpTo(currentSlot);

                    gameScreen.GetChainManager.AddToChain(
                        castedPortal.OtherPortal.OccupiedSlot);
                }
            }
            else
            {
                sound.PlaySound("IllegalMove");
                gameScreen.GetArrowManager.SetWiggleState();

                // Builds error help from the base card and the refused card.
                if (consecutiveIllegalMoves >= 0)
                {
                    ErrorStatusMoveManager.ErrorStatusState errorState =
                        ErrorStatusMoveManager.GetErrorStatusState(baseCard, currentCard);
                    ErrorCardHelp.DisplayErrorHelp(errorState);
                }

                ++consecutiveIllegalMoves;
            }
        }

        private void RemoveEntireChain()
        {
            if ((bindFlags & CursorBind.BindCancelAll) != CursorBind.BindCancelAll)
            {
                if (input.ButtonClicked(Buttons.B, PlayerIndex.One))
                {
                    // B in burst state only disarms the burst. Otherwise it cancels the chain.
                    if (cursorStatusState == CursorStatusState.Burst)
                    {
                        UnsetBurst();
                    }
                    else
                    {
                        CancelChain();
                    }
                }
            }         
        }

        private void RemoveLastCard()
        {
            if ((bindFlags & CursorBind.BindCancelLast) != CursorBind.BindCancelLast)
            {
                // X is also ignored while the chain manager has a hold issued. In burst state it
                // disarms instead of removing a card.
                if (input.ButtonClicked(Buttons.X, PlayerIndex.One) &&
                    !gameScreen.GetChainManager.IsHoldIssued)
                {
                    if (cursorStatusState == CursorStatusState.Burst)
                    {
                        UnsetBurst();
                    }
                    else
                    {
                        DeselectPreviousCard();
                    }
                }
            }
        }

        private void WarpCursor()
        {
            // This jumps only when the deck is empty, the board is not cleared, and the current
            // slot and every slot above it in its column are empty. The jump goes through
            // HandleMovement, so the usual chain rules apply.
            if (gameScreen.GetDeck.IsEmpty() &&
                !gameScreen.GetGameBoard.IsBoardCleared() &&
                IsColumnEmptyAbovePoint(currentSlot) &&
                gameScreen.GetGameBoard.IsSlotNull(ref currentSlot))
            {
                HandleMovement(FindNearestNonNullSlot());
            }            
        }

        private void RequestHelp()
        {
            if ((bindFlags & CursorBind.BindHelp) != CursorBind.BindHelp)
            {
                if (input.ButtonClicked(Buttons.Y, PlayerIndex.One))
                {
                    // Help is available only while no chain is being built.
                    if (state == CursorState.NonSelecting)
                    {
                        gameScreen.GetHelpManager.AskForHelp(currentSlot);
                    }
                }
            }
        }

        private void UnsetBurst()
        {
            brightenSurroundingTimer.Reset();
            brightenSurroundingTimer.Resume();
            cursorStatusState = CursorStatusState.None;
            gameScreen.GetArrowManager.UnsetBurstState();
            // Rechecks the lock, so disarming a burst with a Jester on the base returns the cursor
            // to Locked.
            CheckForLockedState();
        }

        public void CancelChain()
        {
            // Does nothing while a hold is issued or the chain is empty.
            if (gameScreen.GetChainManager.IsHoldIssued)
                return;

            if (gameScreen.GetChainManager.GetChainLength == 0)
                return;

            Card last = gameScreen.GetChainManager.RetrieveLastCardInChain();
            // A locked Jester is not cancelled outright. The first cancel only unlocks it through
            // DeselectJoker, and a later cancel clears the whole chain.
            if (last.Suite != Card.CardSuite.Jester ||
                cursorStatusState != CursorStatusState.Locked)
            {
                sound.PlaySound("CancelChainCursor");
                sound.PlaySound("Deselect");
                gameScreen.GetChainManager.CancelChain();
                gameScreen.GetArrowManager.UnsetBurstState();
                PauseBrightenSurrounding();
                EndChain();
            }
            else
            {
                DeselectJoker();
                brightenSurroundingTimer.Reset();
                brightenSurroundingTimer.Resume();
            }
        }

        private void DeselectPreviousCard()
        {

            // With one card or fewer there is nothing to step back to, so the whole chain is
            // cancelled.
            if (gameScreen.GetChainManager.GetChainLength > 1)
            {
                Card last, previousCard;
                bool deselectingCantSelect = false;
                
                last = gameScreen.GetChainManager.RetrieveLastCardInChain();

                // On a CantSelect card no tentative card was added, so only a Twin at the end is
                // removed. Otherwise the cursor just returns to the last chain card.
                if (cursorStatusState != CursorStatusState.CantSelect)
                {
                    gameScreen.GetChainManager.RemoveFromChain();
                }
                else
                {
                    deselectingCantSelect = true;
                    if (last.Suite == Card.CardSuite.Twin)
                    {
                        gameScreen.GetChainManager.RemoveFromChain();
                    }
                }

                previousCard = gameScreen.GetChainManager.RetrieveLastCardInChain();


                if (previousCard != null)
                {
                    cursorStatusState = CursorStatusState.None;
                    if (last.Suite != Card.CardSuite.Portal ||
                        previousCard.Suite != Card.CardSuite.Portal ||
                        deselectingCantSelect)
                    {
                        // The last remaining card becomes the base. The cursor is placed on it,
                        // and HandleMovement brings the target, status and sound in line.
                        selectionBase = previousCard.OccupiedSlot;
                        currentSlot = selectionBase;
                        RecalculateMovementBounds();

                        HandleMovement(previousCard.OccupiedSlot);

                        sound.PlaySound("XDeselect");
                    }
                    else
                    {
                        // When a portal pair ends the chain, the cursor warps back to the entry
                        // portal and the end is removed with RemoveFromChain(true). The base then
                        // moves to the new last card. Finally the cursor moves to the base and on
                        // to the portal slot through HandleMovement, so the usual chain-end rules
                        // apply.
                        PortalCard portal = (PortalCard)last;
                        WarpTo(portal.OtherPortal.OccupiedSlot);
                        Point previousSlot = portal.OtherPortal.OccupiedSlot;

                        gameScreen.GetChainManager.RemoveFromChain(true);
                        previousCard = gameScreen.GetChainManager.RetrieveLastCardInChain();

                        selectionBase = previousCard.OccupiedSlot;
                        currentSlot = previousCard.OccupiedSlot;
                        RecalculateMovementBounds();

                        HandleMovement(previousCard.OccupiedSlot);

                        HandleMovement(previousSlot);
                    }
                }
            }
            else
            {
                CancelChain();
            }
        }

        private void DeselectJoker()
        {
            sound.PlaySound("UnlockJester");
            Card jester = gameScreen.GetChainManager.RetrieveLastCardInChain();
            Point jesterSlot = jester.OccupiedSlot;

            // The Jester is removed only long enough to read the card before it, then added back.
            // The chain keeps the Jester, but the base and window move to the previous card.
            gameScreen.GetChainManager.RemoveFromChain();

            Card prevCard = gameScreen.GetChainManager.RetrieveLastCardInChain();
            gameScreen.GetChainManager.AddToChain(jesterSlot);


            if (prevCard != null)
            {
                cursorStatusState = CursorStatusState.None;
                selectionBase = prevCard.OccupiedSlot;
                currentSlot = prevCard.OccupiedSlot;
                RecalculateMovementBounds();
                // currentSlot points at the previous card just while the window is recalculated,
                // then returns to the Jester so the cursor stays where it was.
                currentSlot = jesterSlot;
            }
        }

        private void EndChain()
        {
            // Clears all chain-selection state; the sentinel (-1, -1) means there is no base.
            cursor.Color = Color.White;
            state = CursorState.NonSelecting;
            selectionBase.X = -1;
            selectionBase.Y = -1;
            cursorStatusState = CursorStatusState.None;
        }

        private void RecalculateMovementBounds()
        {
            // The window is built from currentSlot, so callers set currentSlot to the base first.
            // Example: (4,3) gives columns 3..5 and rows 2..4; slots past the board are stopped by
            // the Push methods.
            minSelectionBounds.X = currentSlot.X - 1;
            minSelectionBounds.Y = currentSlot.Y - 1;
            maxSelectionBounds.X = currentSlot.X + 1;
            maxSelectionBounds.Y = currentSlot.Y + 1;
        }

        private bool IsColumnEmptyAbovePoint(Point point)
        {
            Point index = point;

            // Checks only the rows above the point, so a point in row 0 always counts as empty
            // above.
            for (int i = point.Y - 1; i >= 0; --i)
            {
                index.Y = i;
                if (!gameScreen.GetGameBoard.IsSlotNull(ref index))
                {
                    return false;
                }
            }

            return true;
        }

        private Point FindNearestNonNullSlot()
        {
            float smallestDistance = Single.MaxValue;
            Point slot = new Point();
            Point returnSlot = new Point();

            // Compares pixel distances from the current slot's position to each occupied slot and
            // keeps the closest. If no slot is occupied, it returns (0,0).
            Vector2 currentSlotPos = gameScreen.GetGameBoard.GetSlotPos(ref currentSlot);

            for (int i = 0; i < GameBoard.BOARD_ROWS; ++i)
            {
                for (int j = 0; j < GameBoard.BOARD_COLUMNS; ++j)
                {
                    if (i != desiredLocation.Y || j != desiredLocation.X)
                    {
                        slot.X = j;
                        slot.Y = i;
                        if (!gameScreen.GetGameBoard.IsSlotNull(ref slot))
                        {
                            Vector2 slotPos = gameScreen.GetGameBoard.GetSlotPos(ref slot);
                            float distance = Vector2.Distance(currentSlotPos, slotPos);
                            if (distance < smallestDistance)
                            {
                                smallestDistance = distance;
                                returnSlot = slot;
                            }
                        }
                    }
                }
            }

            return returnSlot;
        }

        private Point FindNearestRowNonNullSlot(Point targetSlot, int row)
        {
            Point slot = currentSlot;

            // Moving right scans from the target column rightward, and moving left scans from the
            // target column leftward; the first occupied slot in that row wins. Example: current
            // (1,2), target (2,2) empty, (3,2) occupied gives (3,2). If none is found, the cursor
            // stays.
            if (currentSlot.X < targetSlot.X)
            {
                for (int j = 0; j < GameBoard.BOARD_COLUMNS; ++j)
                {
                    slot.X = j;
                    slot.Y = row;
                    if (j >= targetSlot.X && !gameScreen.GetGameBoard.IsSlotNull(ref slot))
                    {
                        return slot;
                    }
                }
            }
            else
            {
                for (int j = 4; j >= 0; --j)
                {
                    slot.X = j;
                    slot.Y = row;
                    if (j <= targetSlot.X && !gameScreen.GetGameBoard.IsSlotNull(ref slot))
                    {
                        return slot;
                    }
                }
            }

            return currentSlot;
        }

        private Point FindNearestColumnNonNullSlot(Point targetSlot, int col)
        {
            Point slot = new Point();
            slot.X = col;

            int current = currentSlot.Y;
            int desiredSlot = targetSlot.Y;

            // Moving up onto an empty slot leaves the cursor where it is. Moving down takes the
            // first occupied slot in the column, starting at the target row.
            if (desiredSlot < current)
            {
                return currentSlot;
            }

            // If no occupied slot lies at or below the target row, the cursor stays where it is.
            for (int i = desiredSlot; i < GameBoard.BOARD_ROWS; ++i)
            {
                slot.Y = i;
                if (!gameScreen.GetGameBoard.IsSlotNull(ref slot))
                {
                    return slot;
                }
            }

            return currentSlot;
        }

        private void UpdateSpring(GameTime gameTime)
        {
            spring.CalculateForce(cursor.Coords, desiredLocation, ref springForces);
            // The force is divided by the frame's elapsed milliseconds before being added. Each
            // frame moves the sprite only part of the way, which gives the cursor its easing.
            cursor.Coords += springForces[0] / (float)(gameTime.ElapsedGameTime.Milliseconds);
        }

        private void UpdateCurves(GameTime gameTime)
        {
            // All four players advance every frame, but only unpaused ones write. Show and Hide
            // pause the opposite pair, and where both run the fade-out and scale-out are applied
            // last.
            cursorFadeIn.Update(gameTime);
            cursorScaleIn.Update(gameTime);
            cursorFadeOut.Update(gameTime);
            cursorScaleOut.Update(gameTime);

            if (!cursorFadeIn.IsPaused)
            {
                cursor.Color = cursorFadeIn.GetColor();
            }
            if (!cursorFadeOut.IsPaused)
            {
                cursor.Color = cursorFadeOut.GetColor();
            }
            if (!cursorScaleIn.IsPaused)
            {
                cursor.Scale = new Vector2(cursorScaleIn.Evaluate());
            }
            if (!cursorScaleOut.IsPaused)
            {
                cursor.Scale = new Vector2(cursorScaleOut.Evaluate());
            }

        }

        public override void Update(GameTime gameTime)
        {
            if (!Enabled)
                return;

            // The brighten countdown advances only while Selecting, so it pauses between chains.
            // The enable gate keeps running.
            if (state == CursorState.Selecting)
            {
                brightenSurroundingTimer.Update(gameTime);
            }

            isBrightenEnabledTimer.Update(gameTime);

            // Input sets the target first, then the spring moves toward it, then the curves set
            // colour and scale for this frame.
            UpdateInput(gameTime);
            UpdateSpring(gameTime);
            UpdateCurves(gameTime);

            cursor.Update(gameTime);
            base.Update(gameTime);
        }

        private void DrawCursor(GameTime gameTime)
        {
            if (!isWarping)
            {

                cursor.Draw(gameTime);
            }
            else
            {
                // During a warp the sprite is drawn twice: shrinking and fading at the old
                // position, then growing and appearing at the new one. The warp players advance
                // here in Draw rather than in Update.
                Vector2 slotHolder = cursor.Coords;
                warpInFade.Update(gameTime);
                warpIn.Update(gameTime);

                cursor.Coords = oldWarpSlotCoords;
                cursor.Scale = new Vector2(warpIn.Evaluate());
                cursor.Color = warpInFade.GetColor();
                cursor.Draw(gameTime);

                warpOutFade.Update(gameTime);
                warpOut.Update(gameTime);

                // The new coordinates are restored last, so the spring keeps working from the new
                // slot.
                cursor.Coords = slotHolder;
                cursor.Scale = new Vector2(warpOut.Evaluate());
                cursor.Color = warpOutFade.GetColor();
                cursor.Draw(gameTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
                return;

            DrawCursor(gameTime);
            base.Draw(gameTime);
        }
    }
}
