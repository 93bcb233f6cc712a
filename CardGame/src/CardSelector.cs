/*
 * Wraps one card sprite sheet of 150 × 211 cells and maps suits and card numbers to cell
 * rectangles. The constructor must run before the static methods, since it sets the shared static
 * masterSheet.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using PixelBurst_Core;
using SpriteSheetRuntime;
using Microsoft.Xna.Framework.Graphics;

namespace CardGame
{
    public class CardSelector
    {
        static SpriteSheet masterSheet;

        ContentManager content;

        public CardSelector(Game game)
        {
            content = game.Content;

            masterSheet = new SpriteSheet(game.Content.Load<Texture2D>("Cards/MasterSheet_Small2"), new Vector2(150, 211));
        }


        public static Rectangle GetSourceRect(int suite, int card)
        {
            if (suite > 3)
            {
                card = suite - 4; 
            }
            // Suits above 3 land on cell 52 + (suite - 4): suite 5 gives card 1 and a clamped
            // suite of 4, so index 53, the same cell GetSpecialSourceRect returns for type value
            // 5. Normal suits give suite * 13 + card.
            suite = (int)MathHelper.Clamp((float)suite, 0, 4);

            int realIndex = suite * 13 + card;


            return masterSheet.GetCell(realIndex).cellBounds;
        }

        public static Rectangle GetSpecialSourceRect(Card.CardSuite type)
        {
            int index = 52 + ((int)type - 4);

            return masterSheet.GetCell(index).cellBounds;
        }

        public static Texture2D GetTexture() { return masterSheet.Texture; }
    }
}
