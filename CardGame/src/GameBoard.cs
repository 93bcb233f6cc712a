using System;
using System.Collections.Generic;
using System.Linq;
using PixelBurst_Core;
using MelneNor;
using Microsoft.Xna.Framework;
using SpriteSheetRuntime;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
	/// <summary>
	/// The GameBoard class encompasses all of the elemental behaviors for the board.
	/// Cards will call common behaviors for checking for entangled matches.  The board 
	/// is responsible for interfacing with the deck and detecting when a move is possible or  not.
	/// </summary>
	public partial class GameBoard : PBComponent
	{
        /// <summary>
        /// Occurs when the board determines that there are no more moves for the player
        /// to choose.
        /// </summary>
        public delegate void NoMoves();

        /// <summary>
        /// Occurs when the penalties for the cards left on the board have all been released.
        /// </summary>
        public delegate void DeductionCompleted();

        /// <summary>
        /// Occurs when the board determines that there are no more moves for the player
        /// to choose.
        /// </summary>
        public event NoMoves NoMovesEvent;

        /// <summary>
        /// Occurs when the penalties for the cards left on the board have all been released.
        /// </summary>
        public event DeductionCompleted DeductionCompletedEvent;

        /// <summary>
        /// The normal mapped sprites for the top and bottom halves of the game board.
        /// </summary>
        private NorMap2D.NorMapSprite topNor, bottomNor;

        /// <summary>
        /// The sprite representing the top half of the game board.
        /// </summary>
	    private Sprite topBoard;

        /// <summary>
        /// The sprite representing the bottom half of the game board.
        /// </summary>
	    private Sprite bottomBoard;

        /// <summary>
        /// The top sprite board normal map.
        /// </summary>
        private Sprite topBoardNor;

        /// <summary>
        /// The bottom sprite board normal map.
        /// </summary>
        private Sprite bottomBoardNor;
		
        /// <summary>
        /// Spring with weight struggles to remain at desired position; give it some damping.
        /// </summary>
        private Spring spring;
		
        /// <summary>
        /// The position for the top board to lerp towards.
        /// </summary>
	    private Vector2 topBoardDesiredPos, topBoardStartPos, topBoardInPos, topBoardOutPos;

        /// <summary>
        /// The position for the bottom board to lerp towards.
        /// </summary>
        private Vector2 bottomBoardDesiredPos, bottomBoardStartPos, bottomBoardInPos, bottomBoardOutPos;

        /// <summary>
        /// The color curve to fade in the game board.
        /// </summary>
        private ColorCurvePlayer boardFadeInPlayer;

        /// <summary>
        /// The color curve to fade out the game board.
        /// </summary>
        private ColorCurvePlayer boardFadeOutPlayer;

        /// <summary>
        /// The collection of cards on the board.
        /// </summary>
        private Card[][] cards;

        /// <summary>
        /// Visual presentation for the card slots.
        /// </summary>
        private Sprite[][] slots;

        /// <summary>
        /// Determines whether the slots may be drawn.
        /// </summary>
        private bool areSlotsVisible;

        /// <summary>
        /// The slots to display.
        /// </summary>
        private List<Sprite> visibleSlots;

        /// <summary>
        /// The corresponding positions for the slots.
        /// </summary>
        private Vector2[][] slotPositions;
		
        /// <summary>
        /// The total times for the visible slots.
        /// </summary>
        private float[] times;

        /// <summary>
        /// The color curve to fade in and fade out the empty card slots.
        /// </summary>
        private ColorCurve slotCurve, slotFadeInCurve;
		
        /// <summary>
        /// The timer to warn the board when to drop the cards.
        /// </summary>
        private Timer fillBoardTimer, dropCardsTimer, issueFillRequestTimer;

        /// <summary>
        /// Determines if the timer is waiting to notify cards to drop.
        /// </summary>
        private bool isDropTimerWaiting;

        /// <summary>
        /// Total time for the visual slot display.
        /// </summary>
        private float totalTime;

        /// <summary>
        /// Forcesa necessary for manipulating the springs.
        /// </summary>
        private Vector2[] springForces;

        /// <summary>
        /// The timer that dictates to the board when to show the slots.
        /// </summary>
        private Timer showSlotsTimer;

        /// <summary>
        /// Flags indicating that a hold has been issued for a column.
        /// </summary>
        private bool[] columnHolds = new bool[BOARD_COLUMNS];

        /// <summary>
        /// The exiting flag.
        /// </summary>
        private bool isExiting;

        /// <summary>
        /// Determines whether the board should ignore a fill request while a deduction is occurring.
        /// </summary>
	    public bool IgnoreFillRequest;

        /// <summary>
        /// Reference to the game screen.
        /// </summary>
        internal GameScreen gameScreen;

        /// <summary>
        /// The timer to wait before releasing another card penalty.
        /// </summary>
        private Timer penaltyTimer;

        /// <summary>
        /// The timer to wait after all deducations have been made.
        /// </summary>
        private Timer deductionCompletedTimer;

        /// <summary>
        /// Enumerates every slot position on the board.
        /// </summary>
        private IEnumerable<Point> boardEnumerator;

        /// <summary>
        /// Initializes a new instance of the CardGame.GameBoard class.
        /// </summary>
        public GameBoard(GameScreen gameScreen)
        {
            // The board starts hidden and disabled; Show turns both on and Hide eventually turns
            // them off again through HideGameBoard.
            var game = Game;
            Visible = false;
            Enabled = false;

            this.gameScreen = gameScreen;
            
            // Half the desired resolution is the screen centre, where both board halves meet when
            // slid in.
            var screenCenter = World.WorldProperties.DesiredResolution / 2;
            var sheet = game.Content.Load<SpriteSheet>("GameSpriteSheet");
            topBoard = new Sprite();
	        topBoard.LoadTexture("Game//MetalGameBoard");
	        // The top half hangs from its bottom edge, so its Coords mark the seam between the two
	        // halves.
	        topBoard.Origin = new Vector2(topBoard.Texture.Width / 2, topBoard.Texture.Height - 1);
	        topBoard.Coords = new Vector2(screenCenter.X, 0.0f);
            
            //Initialize the top normal mapped sprite.
            topBoardNor = (Sprite)topBoard.Clone();
            topBoardNor.LoadTexture("NorMaps//MetalGameBoard_Nor");
            topNor = new NorMap2D.NorMapSprite(topBoard, topBoardNor); 

            // The bottom half copies the top half's settings, then moves its origin to the top
            // edge so it grows downward from the same seam.
            bottomBoard = (Sprite)topBoard.Clone();
            bottomBoard.Origin = new Vector2(bottomBoard.Origin.X, 1.0f);
            bottomBoard.Coords = new Vector2(bottomBoard.Coords.X, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            bottomBoard.LoadTexture("Game//MetalGameBoard_Bottom");

            //Initialize the bottom normal mapped sprite.
            bottomBoardNor = (Sprite)bottomBoard.Clone();
            bottomBoardNor.LoadTexture("NorMaps//MetalGameBoard_Bottom_Nor");
            bottomNor = new NorMap2D.NorMapSprite(bottomBoard, bottomBoardNor);

            // Both halves rest at the centre when in; out positions are 250 pixels beyond it in
            // opposite directions, and start positions are the top and bottom of the screen.
            topBoardDesiredPos = screenCenter;
	        topBoardInPos = screenCenter;
	        topBoardStartPos = new Vector2(screenCenter.X, 0);
            topBoardOutPos = new Vector2(topBoardInPos.X, topBoardInPos.Y - 250);
            bottomBoardDesiredPos = screenCenter;
	        bottomBoardInPos = screenCenter;
	        bottomBoardStartPos = new Vector2(bottomBoard.Coords.X, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            bottomBoardOutPos = new Vector2(bottomBoardInPos.X, bottomBoardInPos.Y + 250);
	        
            var slotSourceRect = new Rectangle(sheet["Slot"].X, sheet["Slot"].Y, sheet["Slot"].Width, sheet["Slot"].Height);
            // This must run after topBoardInPos, bottomBoardInPos and both origins are set,
            // because slot positions are computed from them.
            InitSlotPositions(new Vector2(sheet["Slot"].Width, sheet["Slot"].Height), Vector2.One);
            // The board is 4 rows by 5 columns, indexed [row][column]; a Point carries the column
            // in X and the row in Y throughout this class.
            slots = new Sprite[BOARD_ROWS][];
            // One fade time per slot; visibleSlots never holds duplicates, so it can hold at most
            // these 20 entries.
            times = new float[20];
            var halfSlotSize = new Vector2(sheet["Slot"].Width / 2, sheet["Slot"].Height / 2);
            visibleSlots = new List<Sprite>(20);
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i] = new Sprite[BOARD_COLUMNS];
                for (int j = 0; j < slots[i].Length; j++)
                {
                    var point = new Point(j, i);
                    slots[i][j] = new Sprite();
                    slots[i][j].Texture = sheet.Texture;
                    slots[i][j].SourceRectangle = slotSourceRect;
                    slots[i][j].Origin = halfSlotSize;
                    slots[i][j].Coords = GetSlotPos(ref point);
                    // Slots start fully transparent and are faded in by UpdateGraphics once
                    // ShowSlots has run.
                    slots[i][j].Color = Color.TransparentWhite;
                    slots[i][j].Scale = new Vector2(0.75f);
                }
            }
            cards = new Card[BOARD_ROWS][];
            for (int i = 0; i < cards.Length; i++)
            {
                cards[i] = new Card[BOARD_COLUMNS];
                for (int j = 0; j < cards[i].Length; j++)
                {
                    // A null entry marks an empty slot; the emptiness checks, the fill search and
                    // the drop logic all rely on this.
                    cards[i][j] = null;
                }
            }
            SetUpColorCurves();
	        // Each tick of this timer deals a single card, so a full board of 20 takes about 2
	        // seconds to deal.
	        fillBoardTimer = new Timer(100.0f, FillBoardRequest);
	        // These three timers are taken out of the world and ticked by hand in Update, so they
	        // only advance while the board is enabled.
	        fillBoardTimer.RemoveFromWorld();
            fillBoardTimer.Pause();
            dropCardsTimer = new Timer(400.0f, NotifyCardsToDrop);
	        dropCardsTimer.RemoveFromWorld();
            dropCardsTimer.Pause();
            issueFillRequestTimer = new Timer(250.0f, IssueFillRequest);
	        issueFillRequestTimer.RemoveFromWorld();
            issueFillRequestTimer.Pause();
            penaltyTimer = new Timer(250.0f, ReleaseNextCardPenalty);
            penaltyTimer.Pause();
            // The trailing 1 is passed only to this timer; the completion event is raised 750 ms
            // after the last penalty is released.
            deductionCompletedTimer = new Timer(750.0f, RunDeduction, 1);
            deductionCompletedTimer.Pause();
            springForces = new Vector2[2]; 	
            spring = new Spring(0.0f, 2.45f);
            // This yields every column 0 to 4 with every row 0 to 3, column by column: (0,0),
            // (0,1) … (4,3), 20 points in all.
            boardEnumerator = Enumerable.Range(0, BOARD_COLUMNS).SelectMany(x => Enumerable.Range(0, BOARD_ROWS), (x, y) => new Point(x, y));
        }

        public IEnumerable<Point> GetBoardEnumerator()
        {
            return boardEnumerator;
        }
        
        /// <summary>
        /// Gets a value indicating that a hold has been issued for the specified card.
        /// </summary>
        /// <param name="point">Position.</param>
        public bool IsHoldIssued(Point point)
        {
            // check the column for any hold request
            if (columnHolds[point.X])
            {
                // A hold on the column covers every card in it, whether or not a card is present
                // at the point.
                return true;
            }
            var card = GetCard(ref point);
            if (card != null)
            {
                // A card in any of these states is still moving or about to move, so it must not
                // be matched or moved yet.
                if (card.IsTransitioning) return true;
                if (card.IsLocked) return true;
                if (card.IsExploding) return true;
                if (card.IsPreparingToFall) return true;
            }
            return false;
        }

        /// <summary>
        /// Determine if the timer is waiting to drop and notify the cards in a corresponding
        /// column to fall vertically and towards a vacant spot.
        /// </summary>
        public bool IsHoldIssued()
        {
            // check to see if the board is waiting to notify its cards to drop towards 
            // an open slot.
            if (isDropTimerWaiting)
            {
                // A pending drop counts as a hold for the whole board, even before any card has
                // been marked.
                return true;
            }
            for (int j = 0; j < BOARD_ROWS; j++)
            {
                for (int i = 0; i < BOARD_COLUMNS; i++)
                {
                    if (IsHoldIssued(new Point(i, j))) 
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the screen position for a slot specified by the point.
        /// </summary>
        public Vector2 GetSlotPos(ref Point point)
        {
            return slotPositions[point.Y][point.X];
        }

	    /// <summary>
	    /// Accessor for the card at a specific slot.
	    /// </summary>
	    public Card GetCard(ref Point point)
	    {
	        return cards[point.Y][point.X];
	    }

        /// <summary>
        /// Determine if the board is empty at the specified slot.
        /// </summary>
        public bool IsSlotNull(ref Point p)
        {
            return cards[p.Y][p.X] == null;
        }
		
        /// <summary>
        /// Clears the board for reusal.
        /// </summary>
        public void ClearBoard()
        {
            var point = new Point();
            for (int y = 0; y < BOARD_ROWS; y++)
            {
                point.Y = y;
                for (int x = 0; x < BOARD_COLUMNS; x++)
                {
                    point.X = x;
                    if (!IsSlotNull(ref point))
                    {
                        cards[y][x].Recycle();
                        cards[y][x] = null;
                    }
                }
            }
            RemoveAllActiveSlots();
        }

        /// <summary>
        /// Determine which cards are directly adjacent to the reference card.  This is an O(n^2) approach.
        /// </summary>
        public void FindAdjacentCards(Card referenceCard, ref List<Card> adjacentCards, int distance)
        {
            adjacentCards.Clear();

            // Get the slot of the dry card being tested.
            var slot = referenceCard.OccupiedSlot;

            // determine the bounding box
            var row0 = slot.Y - distance;
            // The box is square with a half-width of distance; for example, distance 1 at column
            // 0, row 0 clamps to rows 0 to 1 and columns 0 to 1, giving at most 3 neighbours.
            var column0 = slot.X - distance;
            var row1 = slot.Y + distance;
            var column1 = slot.X + distance;

            // Clamping keeps the box inside the 4 by 5 grid, so a distance larger than the board
            // simply covers the whole board.
            row0 = (int)MathHelper.Clamp(row0, 0.0f, 3.0f);
            row1 = (int)MathHelper.Clamp(row1, 0.0f, 3.0f);
            column0 = (int)MathHelper.Clamp(column0, 0.0f, 4.0f);
            column1 = (int)MathHelper.Clamp(column1, 0.0f, 4.0f);

            var point = new Point();
            for (int y = row0; y <= row1; y++)
            {
                point.Y = y;
                for (int x = column0; x <= column1; x++)
                {
                    point.X = x;
                    // The reference card itself is never returned as its own neighbour.
                    if (point.Equals(referenceCard.OccupiedSlot)) continue;
                    var card = gameScreen.GetGameBoard.GetCard(ref point);
                    if (card != null)
                    {
                        adjacentCards.Add(card);
                    }
                }
            }
        }

        /// <summary>
        /// These are reusable scratch lists for FindAdjacentCardsHollow, kept as fields so no list
        /// is allocated on each call.
        /// </summary>
        List<Card> set1 = new List<Card>();
        List<Card> set2 = new List<Card>();

        /// <summary>
        /// Determine which cards are directly adjacent to the reference card: specific for a hollow effect.
        /// </summary>
        public void FindAdjacentCardsHollow(Card referenceCard, 
                       ref List<Card> adjacentCards, int distance)
        {
            // At distance 1 the ring and the filled box are the same set, so no subtraction is
            // needed.
            if (distance == 1)
            {
                FindAdjacentCards(referenceCard, ref adjacentCards, distance);
                return;
            }
            
            // The ring is the box at this distance minus the box one step in; for example,
            // distance 2 gives only the cards exactly two steps away on either axis.
            FindAdjacentCards(referenceCard, ref set1, distance - 1);
            FindAdjacentCards(referenceCard, ref set2, distance);
            SetOperations.SetDifference(set2, set1, ref adjacentCards);
        }
		
        /// <summary>
        /// Inits the slot positions so we have them stored prior to drawing.
        /// </summary>
        private void InitSlotPositions(Vector2 slotSize, Vector2 scale)
        {
            slotPositions = new Vector2[BOARD_ROWS][];
	        // This offset is always 0 here, so the spacing is fixed at 101 pixels between columns
	        // and 143 pixels between rows.
	        float xOffset = 0.0f;

            for (int i = 0; i < 2; i++)
	        {
	            slotPositions[i] = new Vector2[BOARD_COLUMNS];
	            var current = topBoardInPos - topBoard.Origin;
	            // Top rows begin 111 pixels down and 136 pixels across from the top half's corner;
	            // for example, row 1, column 2 sits at (136 + 202, 111 + 143) from that corner.
	            current.Y += 111;
	            current.X += 136;
	            current.Y += (143 + xOffset) * i;
	            for (int j = 0; j < slotPositions[i].Length; j++)
	            {
	                current.X += xOffset;
                    slotPositions[i][j] = current;
	                current.X += 101;
	            }
	        }
	        
            for (int i = 2; i < BOARD_ROWS; i++)
	        {
                slotPositions[i] = new Vector2[BOARD_COLUMNS];
                var current = bottomBoardInPos - bottomBoard.Origin;
                // Bottom rows begin 73 pixels below the bottom half's top edge, using the same
                // column and row spacing as the top rows.
                current.Y += 73;
                current.X += 136;
                current.Y += (143 + xOffset) * (i - 2);
                for (int j = 0; j < slotPositions[i].Length; j++)
                {
                    current.X += xOffset;
                    slotPositions[i][j] = current;
                    current.X += 101;
                }
            } 
        }
		
        /// <summary>
        /// Shows the board and its slots with a specifide delay between.
        /// </summary>
        public void Show()
        {
            // Fill requests are accepted again, undoing any block left from a previous deduction.
            IgnoreFillRequest = false;
            Visible = true;
            Enabled = true;
            isExiting = false;
            boardFadeOutPlayer.Pause();
            boardFadeInPlayer.Reset();
            boardFadeInPlayer.Play();
            boardFadeInPlayer.AddToLevel();

            // The slots appear 450 ms after the board starts fading in, giving the halves time to
            // settle.
            showSlotsTimer = new Timer(450.0f, ShowSlots);
            showSlotsTimer.DieWhenDone = true;
            topBoardDesiredPos = topBoardInPos;
            bottomBoardDesiredPos = bottomBoardInPos;
            
            // The halves start transparent, and the fade-in player sets their colour through
            // OnBoardFadeInColorChanged.
            topBoard.Color = Color.TransparentWhite;
            bottomBoard.Color = topBoard.Color;
            
            // Add normal mapped sprites to the scene.
            var nor = World.PostProcessEffects.GetEffect<NorMap2D>();
            nor.AddSprite(topNor);
            nor.AddSprite(bottomNor);
        }
		
        /// <summary>
        /// Hides the game board.
        /// </summary>
        public void Hide()
        {
            // Setting isExiting first makes RemoveCard ignore removals and stops the fill loop on
            // its next tick.
            isExiting = true;
            boardFadeInPlayer.Pause();
            boardFadeOutPlayer.Reset();
            boardFadeOutPlayer.Play();
            boardFadeOutPlayer.AddToLevel();

            // Remove the normal mapped graphics.
            var nor = World.PostProcessEffects.GetEffect<NorMap2D>();
            nor.RemoveSprite(topNor);
            nor.RemoveSprite(bottomNor);

            topBoardDesiredPos = topBoardOutPos;
            bottomBoardDesiredPos = bottomBoardOutPos;
            // Reset clears every card while isExiting is already true, so no cards are warned to
            // fall during teardown.
            Reset();
        }
		
        /// <summary>
        /// Restore the GameBoard to its default settings.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < columnHolds.Length; i++)
            {
                columnHolds[i] = false;
            }
            ClearBoard();
            fillBoardTimer.Reset();
            fillBoardTimer.Pause();
            issueFillRequestTimer.Reset();
            issueFillRequestTimer.Pause();
            dropCardsTimer.Reset();
            dropCardsTimer.Pause();
            isDropTimerWaiting = false;
        }

        /// <summary>
        /// Stops the fade out and disables the game board.
        /// </summary>
        private void HideGameBoard()
        {
            boardFadeOutPlayer.Reset();
            boardFadeOutPlayer.RemoveFromWorld();
            Visible = false;
            Enabled = false;
        }
		
        /// <summary>
        /// Adds an active slot at the specified index.
        /// </summary>
        public void AddActiveSlot(Point point)
        {
            // The check keeps the list free of duplicates, which keeps its count within the 20
            // entries of times.
            if (!visibleSlots.Contains(slots[point.Y][point.X]))
            {
                visibleSlots.Add(slots[point.Y][point.X]);
            }
        }
        /// <summary>
        /// Removes the active slot at the specified index.
        /// </summary>
        public void RemoveActiveSlot(Point point)
        {
	        visibleSlots.Remove(slots[point.Y][point.X]);
        }
		
        /// <summary>
        /// Removes all active slots.
        /// </summary>
        public void RemoveAllActiveSlots()
        {
        	visibleSlots.Clear();
        }
		
        /// <summary>
        /// Adds a card to the board at the specified index.
        /// </summary>
        public void AddCard(Card card, Point index)
        {
            // Cards sitting on the board are not moved by physics; any fall is started explicitly
            // through FallVertically.
            card.UsePhysics = false;
            card.Velocity = Vector2.Zero;
            card.Acceleration = Vector2.Zero;
            cards[index.Y][index.X] = card;
            // The card records its own slot, which FindAdjacentCards reads as OccupiedSlot.
            cards[index.Y][index.X].OccupiedSlot = index;
        }
		
        /// <summary>
        /// Removes the card at the specified index and warns the cards above it to fall.
        /// </summary>
        public void RemoveCard(Point index)
        {
            // Removals during exit are dropped entirely, so the slot keeps its card until
            // ClearBoard recycles it.
            if (isExiting) return;
            cards[index.Y][index.X] = null;
            WarnOfFall(index);
	    }

        /// <summary>
        /// Request that the specified column keep holding cards until the hold has been removed from it.
        /// </summary>
        public void GenerateHold(Point index)
        {
	        // The hold stays set until CheckForRemoveHold sees that no card in the column is
	        // preparing to fall.
	        columnHolds[index.X] = true;
	    }
		
        /// <summary>
        /// Schedules the cards to drop towards the empty slots.
        /// </summary>
        public void DropCards()
        {
            // The fill timers are stopped so no card is dealt into a slot that a falling card is
            // about to take; filling resumes through issueFillRequestTimer once the drop is timed.
            isDropTimerWaiting = true;
            dropCardsTimer.Reset();
            dropCardsTimer.Resume();
            fillBoardTimer.Reset();
            fillBoardTimer.Pause();
            issueFillRequestTimer.Reset();
            issueFillRequestTimer.Pause();
        }
		
        /// <summary>
        /// Notify the cards in the column specified about the the empty slot.  They must fall from
        /// the top towards the empty spot.
        /// </summary>
        private void WarnOfFall(Point index)
        {
            // Row 0 is the top row, so only the rows with smaller indices lie above the emptied
            // slot.
            for (int y = 0; y < index.Y; y++)
	        {
	            if (cards[y][index.X] != null)
	            {
	                cards[y][index.X].IsPreparingToFall = true;
                }
            }
        }

        private bool IsCardPreparingToRocket()
        {
            var point = new Point();
            for (int y = 0; y < BOARD_ROWS; y++)
            {
                point.Y = y;
                for (int x = 0; x < BOARD_COLUMNS; x++)
                {
                    point.X = x;
                    var card = GetCard(ref point);
                    if (card != null)
                    {
                        if (card.IsPreparingToRocket)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Notify all of the cards to move vertically until they are in range of an adjacent direction.
        /// </summary>
        private void NotifyCardsToDrop()
        {
            // Any outstanding chain, rocket, explosion or rocket preparation postpones the drop;
            // isDropTimerWaiting stays true and the drop timer is left running.
            if (gameScreen.GetChainManager.IsHoldIssued) return;
            if (gameScreen.GetRocketManager.IsHoldIssued()) return;
            if (gameScreen.GetExplosionManager.IsHoldIssued()) return;
            if (IsCardPreparingToRocket()) return;

			dropCardsTimer.Reset();
            dropCardsTimer.Pause();
            isDropTimerWaiting = false;
            
            float maxTime = 0;
            int centricBoost = 0;
            bool isAnyCardFalling = false;
            
            // Each column is scanned bottom up, so every card moves into the lowest empty slot
            // beneath it and the cards keep their order.
            for (int x = 0; x < BOARD_COLUMNS; x++)
            {
                int verticalOffset = 0;
                for (int y = cards.Length - 1; y >= 0; y--)
                {
                    if (cards[y][x] != null)
                    {
                        var result = FindNearestEmptySlot(x);
                        // A column with no empty slot has nothing that can fall.
                        if (result == new Point(-1, -1)) break;
                        
                        {
                            // Only cards above the lowest empty slot fall; a card that is already
                            // below every gap stays where it is.
                            if (y < result.Y)
                            {
                                // The stagger is 65 ms per earlier card in the column plus 55 ms
                                // per earlier column that had a fall; for example, the third card
                                // in the third falling column waits 2 × 65 + 2 × 55 = 240 ms.
                                var delay = (verticalOffset * 65) + (centricBoost * 55);
                                cards[y][x].FallVertically(GetSlotPos(ref result), delay);
                                var g = 18.8f;
                                var x0 = GetSlotPos(ref result).Y - cards[y][x].Coords.Y;
                                var quad1 = 2 * g * x0;
                                // The estimate works out to twice the drop distance plus the
                                // delay; for example, a 143-pixel fall with a 65 ms delay gives
                                // 351.
                                var timeToReachDestination = (quad1 / g) + delay;
                                maxTime = MathHelper.Max(maxTime, timeToReachDestination);
                                // The card is written into its new slot before its old one is
                                // cleared; on the next step FindNearestEmptySlot sees the vacated
                                // slot.
                                AddCard(cards[y][x], result);
                                cards[y][x] = null;
                                verticalOffset++;
                                isAnyCardFalling = true;
                            }
                        }
                    }
                }
                // The boost counts columns with at least one falling card, so later columns start
                // progressively later.
                if (isAnyCardFalling) ++centricBoost;
                isAnyCardFalling = false;
            }
            // The refill waits for the slowest estimated fall plus 100 ms.
            issueFillRequestTimer.TimeLimit = maxTime + 100;
            issueFillRequestTimer.Reset();
            issueFillRequestTimer.Resume();
            // With an empty deck the board cannot be refilled, so the no-moves check is made right
            // away instead of after filling.
            if (gameScreen.GetDeck.IsEmpty() && !gameScreen.GetMoveManager.DoesGameBoardContainPlayableMoves())
            {
                if (NoMovesEvent != null)
                {
                    NoMovesEvent();
                }
            }
        }
		
        /// <summary>
        /// Once the column is done falling, wake up the timer and pump-out some cards.
        /// </summary>
        public void IssueFillRequest()
        {
            issueFillRequestTimer.Reset();
            issueFillRequestTimer.Pause();
            // While a deduction is running the fill timer is left paused, so no cards are dealt.
            if (!IgnoreFillRequest)
                fillBoardTimer.Resume();
        }
		
        /// <summary>
        /// Determine whether the board is being filled.
        /// </summary>
        public bool IsBoardBeingFilled()
        {
            // The fill timer runs only while cards remain to be dealt, so its running state serves
            // as the filling flag.
            return !fillBoardTimer.IsPaused;
        }
		
        /// <summary>
        /// Makes the card slots visible.
        /// </summary>
        private void ShowSlots()
        {
            areSlotsVisible = true;
        }
        
        /// <summary>
        /// Counts the cards left on the board and starts releasing their penalties.
        /// </summary>
        public void CollectOrphans()
        {
            // The first penalty is released one timer period (250 ms) after this call.
            penaltyTimer.Reset();
            penaltyTimer.Resume();
            var count = 0;

            var point = new Point();
            for (int y = 0; y < BOARD_ROWS; y++)
            {
                point.Y = y;
                for (int x = 0; x < BOARD_COLUMNS; x++)
                {
                    point.X = x;
                    if (!IsSlotNull(ref point))
                    {
                        count++;
                    }
                }
            }
            // The count is taken once, at the start, before any penalty is released.
            gameScreen.GetLocalStats.OrphanCount = count;
        }

        /// <summary>
        /// Release one card on the board to give its penalty.
        /// </summary>
        private void ReleaseNextCardPenalty()
        {
            bool hasCardBeenFound = false;
            int ordinal = 0;

            var point = new Point();
            for (int y = 0; y < BOARD_ROWS; y++)
            {
                point.Y = y;
                for (int x = 0; x < BOARD_COLUMNS; x++)
                {
                    point.X = x;
                    if (!IsSlotNull(ref point))
                    {
                        // Only the first occupied slot in row order is handled per tick, one card
                        // every 250 ms; the slot itself is not cleared here.
                        gameScreen.GetExplosionManager.ReleasePlasma(cards[y][x]);
                        cards[y][x].ReleasePenalty();
                        hasCardBeenFound = true;
                        break;
                    }
                    ordinal++;
                }
                if (hasCardBeenFound) break;
            }
            penaltyTimer.Reset();

            // When no card is left, the penalty loop stops and the completion timer starts.
            if (!hasCardBeenFound)
            {
                penaltyTimer.Pause();
                deductionCompletedTimer.Reset();
                deductionCompletedTimer.Resume();
            }
        }
        
        /// <summary>
        /// Run the code handler for describing the event of when the deductions are completed.
        /// </summary>
        private void RunDeduction()
        {
            if (DeductionCompletedEvent != null)
            {
                DeductionCompletedEvent();
            }
        }

        /// <summary>
        /// Compare delegate for sorting.
        /// </summary>
        public int SortFillRequest(Point p1, Point p2)
        {
            // Lower rows (larger Y) sort first, then columns from left to right, which matches the
            // order that FindNearestEmptySlot fills slots.
            if (p1.Y > p2.Y)
            {
                return -1;
            }
            else if (p1.Y == p2.Y)
            {
                if (p1.X < p2.X) return -1;
                else if (p1.X > p2.X) return 1;
                else return 0;
            }
            else
            {
                return 1;
            }
        }
		
        /// <summary>
        /// Fills the board from a filled deck.
        /// </summary>
        public void FillBoard()
        {
            fillBoardTimer.Reset();
            fillBoardTimer.Resume();
        }
		
        /// <summary>
        /// Deals a specified number of cards from a filled deck.
        /// </summary>
        private void FillBoardRequest()
        {
            // A paused game or an active chain skips this tick without changing the timer.
            if (gameScreen.GetGameState == GameScreen.GameState.Paused) return;
            if (gameScreen.GetChainManager.IsHoldIssued) return;
            if (isExiting)
            {
                fillBoardTimer.Reset();
                fillBoardTimer.Pause();
                issueFillRequestTimer.Reset();
                issueFillRequestTimer.Pause();
                return;
            }
            // This finds the bottom-most row with a gap, then the leftmost gap in that row, so the
            // board fills from the bottom up.
            var result = FindNearestEmptySlot();

            if (result.X != -1 && result.Y != -1)
            {
                    // The timer is restarted for each dealt card, which keeps the fill loop going
                    // one card per tick.
                    fillBoardTimer.Reset();
                    fillBoardTimer.Resume();
                    RequestCard(result);
            }
            else
            {
                fillBoardTimer.Reset();
                fillBoardTimer.Pause();
                // The no-moves check only happens once the board is full.
                if (!gameScreen.GetMoveManager.DoesGameBoardContainPlayableMoves())
                {
                    if (NoMovesEvent != null)
                    {
                        NoMovesEvent();
                    }
                }
            }
            // This runs after the deal, so the last card is still placed before filling stops.
            if (gameScreen.GetDeck.IsEmpty())
            {
                fillBoardTimer.Reset();
                fillBoardTimer.Pause();
            }
        }

        /// <summary>
        /// Request that the deck give a card to the board at the first available slot.
        /// </summary>
        private void RequestCard(Point slot)
        {
            // A (-1, -1) point means no empty slot was found, and no card is dealt.
            if (slot.X != -1 && slot.Y != -1)
            {
                gameScreen.GetDeck.Deal(this, slot);
            }
        }

        /// <summary>
        /// Determines wheter the column of the game board specified is falling 
        /// or planning to.
        /// </summary>
        public bool IsColumnFalling(int column)
        {
	        var point = new Point(column, 0);
            for (int y = 0; y < BOARD_ROWS; y++)
	        {
                point.Y = y;
                var card = GetCard(ref point);
	            if (card != null)
	            {
	                if (card.IsPreparingToFall)
	                {
	                    return true;
	                }
	            }
	        }
	        return false;
	    }

        /// <summary>
        /// Determines wheter any column of the game board is falling 
        /// or planning to.
        /// </summary>
        public bool IsAnyColumnFalling()
        {
            for (int x = 0; x < BOARD_COLUMNS; x++)
            {
                if (IsColumnFalling(x))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the x, y coordinate of the nearest non empty slot.
        /// </summary>
        public Point FindNearestOccupiedSlot()
        {
            for (int y = cards.Length - 1; y >= 0; y--)
            {
                for (int x = 0; x < cards[y].Length; x++)
                {
                    if (cards[y][x] != null)
                    {
                        return new Point(x, y);
                    }
                }
            }
            // (-1, -1) means the board is empty.
            return new Point(-1, -1);
        }
		
        /// <summary>
        /// Gets the x, y coordinate of the nearest empty slot.
        /// </summary>
        private Point FindNearestEmptySlot()
        {
	        for (int y = cards.Length - 1; y >= 0; y--)
	        {
	            for (int x = 0; x < cards[y].Length; x++)
	            {
	                if (cards[y][x] == null)
	                {
	                    return new Point(x, y);
	                }
	            }
	        }
	        // (-1, -1) means the board is full; callers test for this value.
	        return new Point(-1, -1);
	    }
		
        /// <summary>
        /// Gets the x, y coordinate of the nearest empty slot at a specifed column.
        /// </summary>
        private Point FindNearestEmptySlot(int column)
        {
	        // The search goes bottom up, so a card always falls into the lowest gap in its column.
	        for (int y = cards.Length - 1; y >= 0; y--)
	        {
	            if (cards[y][column] == null)
	            {
	                return new Point(column, y);
	            }
	        }
	        return new Point(-1, -1);
	    }
		
        /// <summary>
        /// Determines if the board is cleared.
        /// </summary>
        public bool IsBoardCleared()
        {
	        for (int y = 0; y < BOARD_ROWS; y++)
	        {
	            for (int x = 0; x < BOARD_COLUMNS; x++)
	            {
	                if (cards[y][x] != null)
	                {
	                    return false;
	                }
	            }
	        }
	        return true;
	    }
		
        /// <summary>
        /// Indicates that one of the slots of the board is empty.
        /// </summary>
        public bool IsAnySlotNull()
        {
            // The enumerator yields every one of the 20 slots exactly once.
            foreach (var point in boardEnumerator)
            {
                var p = new Point(point.X, point.Y);
                if (IsSlotNull(ref p))
                {
                    return true;
                }
            }
	        return false;
	    }

        /// <summary>
        /// Updates the game board doing fun graphical effects.
        /// </summary>
        private void UpdateGraphics(GameTime gameTime)
        {
            #region Update the boards
            
            spring.CalculateForce(topBoard.Coords, topBoardDesiredPos, ref springForces);
            // The spring force is scaled by the length of the frame before it is added to the
            // position.
            topBoard.Coords += springForces[0] / gameTime.ElapsedGameTime.Milliseconds;

            spring.CalculateForce(bottomBoard.Coords, bottomBoardDesiredPos, ref springForces);
            bottomBoard.Coords += springForces[0] / gameTime.ElapsedGameTime.Milliseconds;

            #endregion
            #region Update the slots

            if (areSlotsVisible)
            {
                totalTime += gameTime.ElapsedGameTime.Milliseconds;
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < slots[i].Length; j++)
                    {
                        // The top slots fade in row by row, left to right, 85 ms apart; for
                        // example, row 1, column 2 is the eighth slot and starts 7 × 85 = 595 ms
                        // late.
                        var time = totalTime - ((j + (i * slots[i].Length))) * 85;
                        slots[i][j].Color = new Color(slots[i][j].Color, slotFadeInCurve.GetAlpha(time));
                    }
                }
                for (int i = 3; i >= 2; i--)
                {
                    for (int j = slots[i].Length - 1; j >= 0; j--)
                    {
                        // The bottom slots fade in from the bottom-right corner backwards; for
                        // example, row 3, column 4 is 85 ms late and row 2, column 0 is (0 − 10) ×
                        // 85 = −850 ms, so it starts 850 ms late.
                        var time = totalTime + ((j + ((i - 4) * slots[i].Length))) * 85;
                        slots[i][j].Color = new Color(slots[i][j].Color, slotFadeInCurve.GetAlpha(time));
                    }
                }
            }

            #endregion
            // Boards must update...
            topBoard.Update(gameTime);
            bottomBoard.Update(gameTime);
        }

        /// <summary>
        /// Update the cards.
        /// </summary>
        private void UpdateCards(GameTime gameTime)
        {
            for (int y = 0; y < cards.Length; y++)
            {
                for (int x = 0; x < cards[y].Length; x++)
                {
                    if (cards[y][x] != null && cards[y][x].ShouldDrawAndUpdate)
                    {
                        cards[y][x].Update(gameTime);
                    }
                }
            }
        }
		
        /// <summary>
        /// Draw the cards.
        /// </summary>
        private void DrawCards(GameTime gameTime)
        {
            // Only the last parchment card and the last help card found are kept; they are drawn
            // after all other cards so they appear on top.
            Card help = null;
            Card parchment = null;
            for (int y = cards.Length - 1; y >= 0; y--)
            {
                for (int x = 0; x < cards[y].Length; x++)
                {
                    var card = cards[y][x];
                    if (card != null)
                    {
                        if (!card.ShouldDrawAndUpdate) continue;
                        if (card is ParchmentCard)
                        {
                            parchment = card;
                            continue;
                        }
                        if (card.State != Card.CardState.Help)
                            card.Draw(gameTime);
                        else
                            help = card;
                    }
                }
            }
            if (parchment != null)
            {
                parchment.Draw(gameTime);
            }
            if (help != null)
            {
                help.Draw(gameTime);
            }
        }
		
        /// <summary>
        /// Draw the card slots.
        /// </summary>
        private void DrawSlots(GameTime gameTime)
        {
            foreach (var slot in visibleSlots)
            {
                slot.Draw(gameTime);
            }
        }
		
        /// <summary>
        /// Draws the board sprites and other embellishments.
        /// </summary>
        private void DrawBoards(GameTime gameTime)
        {
            topBoard.Draw(gameTime);
            bottomBoard.Draw(gameTime);
        }
		
        /// <summary>
        /// Removes any holds on a specific column if the column is no longer falling.
        /// </summary>
        private void CheckForRemoveHold()
        {
            for (int x = 0; x < BOARD_COLUMNS; x++)
            {
                if (columnHolds[x])
                {
                    if (!IsColumnFalling(x))
                    {
                        columnHolds[x] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the card slots.
        /// </summary>
        private void UpdateSlots(GameTime gameTime)
        {
            for (int i = 0; i < visibleSlots.Count; ++i)
            {
                // The times are indexed by position in visibleSlots, so removing a slot shifts
                // which fade time the later slots use.
                times[i] += gameTime.ElapsedGameTime.Milliseconds;
                visibleSlots[i].Color = slotCurve.GetColor(times[i]);
            }
        }

        /// <summary>
        /// Update the normal mapped sprites.
        /// </summary>
        private void UpdateNorSprites()
        {
            topBoardNor.Coords = topBoard.Coords;
            bottomBoardNor.Coords = bottomBoard.Coords;
        }
		
        /// <summary>
        /// Update the component.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
	        if (!Enabled) return;
	        // The timers tick before the cards update, so a drop or fill scheduled on this tick
	        // acts on card states from the previous frame.
	        issueFillRequestTimer.Update(gameTime);
	        dropCardsTimer.Update(gameTime);
	        fillBoardTimer.Update(gameTime);
	        UpdateGraphics(gameTime);
	        UpdateCards(gameTime);
	        UpdateSlots(gameTime);
	        UpdateNorSprites();
	        // Holds are released after the cards update, so a column whose last card landed this
	        // frame is freed on the same tick.
	        CheckForRemoveHold();
	        base.Update(gameTime);
	    }
	
	    /// <summary>
        /// Draw the component.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
	        if (!Visible) return;
	        // The draw order is boards, then slots, then cards, so cards always appear above the
	        // slots, and the slots above the board.
	        DrawBoards(gameTime);
	        DrawSlots(gameTime);
	        DrawCards(gameTime);
	        base.Draw(gameTime);
	    }

        /// <summary>
        /// Applies the fade in color to both halves of the board.
        /// </summary>
        private void OnBoardFadeInColorChanged()
        {
            topBoard.Color = boardFadeInPlayer.GetColor();
            bottomBoard.Color = topBoard.Color;
        }

        /// <summary>
        /// Applies the fade out color to both halves of the board.
        /// </summary>
        private void OnBoardFadeOutColorChanged()
        {
            topBoard.Color = boardFadeOutPlayer.GetColor();
            bottomBoard.Color = topBoard.Color;
        }
	}
}
