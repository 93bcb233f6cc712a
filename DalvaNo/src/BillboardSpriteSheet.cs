/*
 * Bundles a sprite-sheet texture and its normal map with per-cell bounds and one shared cell size.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DalvaNo
{
    public struct BillboardSpriteSheet
    {
        public Texture2D texture;
        public Texture2D normalMap;
        public Vector4[] cellBounds;
        public Vector2 cellSize;
    }
}
