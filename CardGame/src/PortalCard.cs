using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    /// <summary>
    /// Represents a PortalCard.
    /// </summary>
    public class PortalCard : SpecialCard
    {
        /// <summary>
        /// The number of portals currently on the game board.
        /// </summary>
        public static int PortalsOnBoard;

        /// <summary>
        /// The color curve player used to lighten the card when it becomes eligible.
        /// </summary>
        private ColorCurvePlayer lightenUp;

        /// <summary>
        /// The color curve player used to darken the card when it is ineligible.
        /// </summary>
        private ColorCurvePlayer darken;

        /// <summary>
        /// The additional portal card on the game board, if one exists.
        /// </summary>
        private PortalCard otherPortal;

        /// <summary>
        /// An accessor for otherPortal.
        /// </summary>
        public PortalCard OtherPortal { get { return otherPortal; } }

        /// <summary>
        /// The color the portal is in its darkest state.
        /// </summary>
        private Color DARKEN_COLOR = new Color(125, 125, 125, 255);

        /// <summary>
        /// Initializes a new instance of the PortalCard class.
        /// </summary>
        /// <param name="_gameBoard">The card's GameBoard.</param>
        public PortalCard(GameBoard _gameBoard)
            : base(_gameBoard, Card.CardSuite.Portal)
        {
            ColorCurve curve;

            // Lighten Up Color Curve.
            curve = new ColorCurve();
            // The curve runs from the dark color at 0 to white at 750, so a full lighten takes 750
            // units of curve time and starts from exactly the darkened look.
            curve.AddColorKey(DARKEN_COLOR, 0);
            curve.AddColorKey(Color.White, 750);
            this.lightenUp = new ColorCurvePlayer(curve);
            // Paused until LightenUp plays it, so building the card never changes its color.
            this.lightenUp.Pause();
            this.lightenUp.EvaluateAction = () => { this.Color = lightenUp.GetColor(); };
            // The player leaves the world once the curve finishes, so it stops evaluating and the
            // card keeps its final white color.
            this.lightenUp.ScriptCompletedEvent += () => { this.lightenUp.RemoveFromWorld(); };

            // Darken Color Curve.
            curve = new ColorCurve();
            // Mirror of the lighten curve, white at 0 to the dark color at 750, so switching
            // between the two never jumps in color.
            curve.AddColorKey(Color.White, 0);
            curve.AddColorKey(DARKEN_COLOR, 750);
            this.darken = new ColorCurvePlayer(curve);
            this.darken.Pause();
            this.darken.EvaluateAction = () => { this.Color = darken.GetColor(); };
            this.darken.ScriptCompletedEvent += () => { this.darken.RemoveFromWorld(); };
        }

        /// <summary>
        /// Returns a string representation of the PortalCard.
        /// </summary>
        public override string ToString()
        {
            return "[" + this.Suite.ToString() + "]";
        }

        /// <summary>
        /// Determines whether the card is selectable or not.
        /// </summary>
        public bool IsSelectable()
        {
            // You can only select a portal when there is a pair of them on the board.
            return PortalCard.PortalsOnBoard == 2;
        }

        /// <summary>
        /// Sets the reference to the other portal.
        /// </summary>
        /// <param name="card">The portal card.</param>
        internal void SetOtherReference(PortalCard card)
        {
            this.otherPortal = card;
        }

        /// <summary>
        /// Finds the other portal card on the board.
        /// </summary>
        public PortalCard FindOther()
        {
            // Scans a fixed 5 by 4 grid of slots and returns the first portal found, so with more
            // than two portals the pairing depends on scan order.
            Point slot = new Point();
            for (int y = 0; y < GameBoard.BOARD_ROWS; y++)
            {
                slot.Y = y;
                for (int x = 0; x < GameBoard.BOARD_COLUMNS; x++)
                {
                    slot.X = x;

                    // Don't check against self.
                    if (!slot.Equals(this.OccupiedSlot))
                    {
                        Card card = Card.gameBoard.GetCard(ref slot);

                        // Found the other portal.
                        if (card != null && card.Suite == Card.CardSuite.Portal)
                        {
                            return (PortalCard)card;
                        }
                    }
                    // else - Skip
                }
            }

            // No other portal is on the board.
            return null;
        }

        /// <summary>
        /// Adds the Portal Card to the specified slot on the board and notifies the board of the card's presence.
        /// </summary>
        /// <param name="gameBoard">The gameboard object in which the slots are to be modified.</param>
        /// <param name="slot">The slot on the board where the card is to be placed.</param>
        /// <param name="relativeDraw">The draw depth of the card in the slot's local space.</param>
        public override void AddToBoard(GameBoard gameBoard, Point slot, int relativeDraw)
        {
            // The count is raised before base.AddToBoard, so FindOther can still see the pair even
            // though this card may not yet occupy its slot.
            PortalCard.PortalsOnBoard++;

            // Only the second portal triggers the lighten; a first or third portal is darkened,
            // and portals already lit stay lit.
            if (PortalCard.PortalsOnBoard == 2)
            {
                // Lighten this one up.
                this.LightenUp();

                // Lighten the other one up.
                PortalCard otherPortal = FindOther();
                if (otherPortal != null)
                {
                    otherPortal.LightenUp();
                    // The references are set on both cards so each can reach its partner through
                    // OtherPortal.
                    this.SetOtherReference(otherPortal);
                    otherPortal.SetOtherReference(this);
                }
                // else - Strangely there is only one portal on the board and it was just added. Possibility of corrupted game state.
            }
            else
            {
                // Darken this one.
                this.Darken();
            }


            base.AddToBoard(gameBoard, slot, relativeDraw);
        }

        /// <summary>
        /// Lighten up the portal's texture to demonstrate that it is active and can be selected.
        /// </summary>
        internal void LightenUp()
        {
            // The darken player is stopped and removed first so it cannot keep writing its color
            // on top of the lighten curve.
            this.darken.Pause();
            this.darken.Reset();
            this.darken.RemoveFromWorld();

            this.lightenUp.Reset();
            this.lightenUp.Play();
            this.lightenUp.AddToLevel(0, 0);
        }

        /// <summary>
        /// Darken the portal card to demonstrate that it is an ineligible selection.
        /// </summary>
        internal void Darken()
        {
            // The lighten player is stopped and removed first so its evaluation cannot override
            // the darken curve.
            this.lightenUp.Pause();
            this.lightenUp.Reset();
            this.lightenUp.RemoveFromWorld();

            this.darken.Reset();
            this.darken.Play();
            this.darken.AddToLevel(0, 0);
        }

        /// <summary>
        /// Places the card on the board and prepares for it to be displayed.
        /// </summary>
        /// <param name="time">The number of milliseconds to move into the board.</param>
        public override void Show(float time)
        {
            // Both players leave the world and rewind so no curve left from an earlier game
            // changes the color while the card is shown.
            this.lightenUp.RemoveFromWorld();
            this.darken.RemoveFromWorld();

            this.lightenUp.Reset();
            this.darken.Reset();

            base.Show(time);
        }

        /// <summary>
        /// Basically destroys this card.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // The shared count is set to zero rather than decremented, so resetting any one portal
            // clears the count for every portal.
            PortalCard.PortalsOnBoard = 0;
            this.otherPortal = null;
        }

        /// <summary>
        /// Creates a particle emitter that resembles an explosion.
        /// </summary>
        /// <param name="explosionSize">The size of the explosion.</param>
        /// <param name="intensity">The intensity of the explosion.</param>
        /// <param name="pitch">The pitch effect on the sound effect.</param>
        public override void Explode(Microsoft.Xna.Framework.Vector2 explosionSize,
            float intensity, float pitch, int explosionLevel)
        {
            base.Explode(explosionSize, intensity, pitch, explosionLevel);
        }

        /// <summary>
        /// Sets the card to unselected while keeping its current color.
        /// </summary>
        public override void SetUnselected()
        {
            // The color is saved around base.SetUnselected so a lit or darkened portal keeps its
            // tint after deselection.
            Color c = this.Color;
            base.SetUnselected();
            this.Color = c;
        }

        /// <summary>
        /// Removes the entity from the game board and removes the entity from world.
        /// </summary>
        protected override void DeleteCardFromGameBoard()
        {
            // Keeps the shared count in step with removals; it is not raised again here, so add
            // and delete calls must pair up.
            PortalCard.PortalsOnBoard--;
            base.DeleteCardFromGameBoard();
        }

        /// <summary>
        /// Updates the object.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public override void Update(GameTime gameTime)
        {
            // Do nothing.
            base.Update(gameTime);
        }

        /// <summary>
        /// Draws the object.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public override void Draw(GameTime gameTime)
        {
            // Do nothing.
            base.Draw(gameTime);
        }
    }
}
