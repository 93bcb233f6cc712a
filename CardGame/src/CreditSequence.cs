using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PixelBurst_Core;

namespace CardGame
{
    /// <summary>
    /// Credits roll: the added texts are stacked downward in the order added, centred on the
    /// screen, and scroll up from the bottom edge at ScrollSpeed pixels per second.
    /// CreditCompletedEvent is raised once, when the whole stack has left the top of the screen.
    /// </summary>
    public class CreditSequence
    {
        public delegate void CreditCompleted();
        public event CreditCompleted CreditCompletedEvent;

        private List<Text> credits;
        /// <summary>Each credit's offset from the top of the stack.</summary>
        private List<Vector2> offsets;
        /// <summary>Offset for the next credit; its Y is the height of the whole stack.</summary>
        private Vector2 nextOffset;

        private float scrolled;
        private bool isCompleted;

        /// <summary>
        /// Added after each credit, so it is the gap between one credit and the next.
        /// </summary>
        public Vector2 Padding { get; set; }

        /// <summary>
        /// Pixels per second.
        /// </summary>
        public float ScrollSpeed { get; set; }

        public CreditSequence()
        {
            credits = new List<Text>();
            offsets = new List<Vector2>();
        }

        public void AddCredit(Text credit)
        {
            Vector2 size = credit.Font.MeasureString(credit.TextString);
            // Centred horizontally, top edge on its coordinates.
            credit.Origin = new Vector2(size.X / 2f, 0f);

            credits.Add(credit);
            offsets.Add(nextOffset);
            nextOffset += new Vector2(0f, size.Y * credit.Scale.Y) + Padding;
        }

        public void InsertSpace(Vector2 space)
        {
            nextOffset += space;
        }

        /// <summary>
        /// Puts the stack back below the bottom edge and allows the completed event again.
        /// </summary>
        public void Reset()
        {
            scrolled = 0f;
            isCompleted = false;
            PlaceCredits();
        }

        private void PlaceCredits()
        {
            Vector2 top = new Vector2(World.WorldProperties.DesiredResolution.X / 2f,
                                      World.WorldProperties.DesiredResolution.Y - scrolled);
            for (int i = 0; i < credits.Count; i++)
            {
                credits[i].Coords = top + offsets[i];
            }
        }

        public void Update(GameTime gameTime)
        {
            if (isCompleted)
                return;

            scrolled += ScrollSpeed * (gameTime.ElapsedGameTime.Milliseconds / 1000f);
            PlaceCredits();

            for (int i = 0; i < credits.Count; i++)
            {
                credits[i].Update(gameTime);
            }

            // The bottom of the stack has passed the top edge.
            if (World.WorldProperties.DesiredResolution.Y - scrolled + nextOffset.Y < 0)
            {
                isCompleted = true;
                if (CreditCompletedEvent != null)
                    CreditCompletedEvent();
            }
        }

        public void Draw(GameTime gameTime)
        {
            for (int i = 0; i < credits.Count; i++)
            {
                credits[i].Draw(gameTime);
            }
        }
    }
}
