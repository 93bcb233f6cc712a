/*
 * Fades a brightening overlay sprite in over a card and back out again, using two colour-curve
 * players. The fade-in goes from transparent to white over 2000, and the fade-out goes from white
 * to transparent over 750. Show snaps the sprite to transparent, places it at the card's
 * coordinates and starts the fade-in. Hide stops and removes the fade-in and starts the fade-out.
 * Each player writes the sprite colour from its curve on every evaluation and removes itself from
 * the world when its curve completes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace CardGame
{
    /// <summary>
    /// Creates the brightening effect in battle
    /// </summary>
    public class FullCardBrighten : Sprite
    {
        #region Fields

        /// <summary>
        /// Only read in Show to copy the card's coordinates; later moves of the card are not
        /// followed.
        /// </summary>
        private Card parent;

        #endregion

        #region Script Fields

        private ColorCurvePlayer colorScript;
        private ColorCurvePlayer hideScript;

        #endregion

        public FullCardBrighten()
        {
            LoadTexture("Game/FullBrighten");
            CenterOrigin();
            Scale = new Vector2(0.75f);

            ColorCurve curve = new ColorCurve();
            curve.AddColorKey(Color.TransparentWhite, 0);
            curve.AddColorKey(Color.White, 2000);
            colorScript = new ColorCurvePlayer(curve);
            colorScript.Pause();

            colorScript.EvaluateAction = delegate()
            {
                this.Color = colorScript.GetColor();
            };
            colorScript.ScriptCompletedEvent += delegate()
            {
                colorScript.RemoveFromWorld();
            };

            curve = new ColorCurve();
            curve.AddColorKey(Color.White, 0);
            curve.AddColorKey(Color.TransparentWhite, 750);
            hideScript = new ColorCurvePlayer(curve);
            hideScript.Pause();

            hideScript.EvaluateAction = delegate()
            {
                this.color = hideScript.GetColor();
            };
            hideScript.ScriptCompletedEvent += delegate()
            {
                hideScript.RemoveFromWorld();
            };
        }

        public void Show(Card card)
        {
            // Starting from transparent keeps the sprite from flashing at its previous colour
            // before the first curve evaluation.
            this.color = Color.TransparentWhite;
            parent = card;
            Coords = parent.Coords;

            colorScript.Reset();
            colorScript.Play();
            colorScript.AddToLevel();
        }

        public void Hide()
        {
            // The fade-in is reset, paused and removed before the fade-out starts, so the two
            // players never write the colour in the same frames.
            colorScript.Reset();
            colorScript.Pause();
            colorScript.RemoveFromWorld();

            // The fade-out always starts from full white, whatever point the fade-in had reached.
            hideScript.Reset();
            hideScript.Play();
            hideScript.AddToLevel();
        }
    }
}
