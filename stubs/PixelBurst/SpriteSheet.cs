// Stand-in for the game's engine (SpriteSheetRuntime), headless: sprite sheets of named and gridded cells. A sheet loaded without a file is a blank placeholder.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using PixelBurst_Core;

namespace PixelBurst_Core
{
    public class Cell
    {
        public Rectangle cellBounds;

        public Cell(Rectangle bounds) { cellBounds = bounds; }
    }
}

namespace SpriteSheetRuntime
{
    /// <summary>
    /// Cells are read row by row from a grid of CellSize. A texture smaller than one cell (a placeholder)
    /// is laid out as an 8 by 8 grid. Named cells not yet known take the next grid cell.
    /// </summary>
    public class SpriteSheet
    {
        public enum OutOfBoundsBehaviour { Hide, Loop }

        const int PlaceholderGrid = 8;
        readonly Dictionary<string, Rectangle> named = new Dictionary<string, Rectangle>();
        readonly int columns;

        public Texture2D Texture { get; private set; }
        public Vector2 CellSize { get; private set; }
        public Cell[] Cells { get; private set; }

        public SpriteSheet(Texture2D texture, Vector2 cellSize)
        {
            Texture = texture;
            CellSize = cellSize;
            int cw = (int)cellSize.X, ch = (int)cellSize.Y;
            int rows;
            if (texture.Width < cw || texture.Height < ch)
                columns = rows = PlaceholderGrid;
            else
            {
                columns = texture.Width / cw;
                rows = texture.Height / ch;
            }
            Cells = new Cell[columns * rows];
            for (int i = 0; i < Cells.Length; i++) Cells[i] = GetCell(i);
        }

        internal static void RegisterPlaceholder()
        {
            ContentManager.RegisterPlaceholder(typeof(SpriteSheet), () => new SpriteSheet(new Texture2D(null, 512, 512), new Vector2(64, 64)));
        }

        public Cell GetCell(int index)
        {
            int cw = (int)CellSize.X, ch = (int)CellSize.Y;
            return new Cell(new Rectangle(index % columns * cw, index / columns * ch, cw, ch));
        }

        public Rectangle SourceRectangle(string name)
        {
            lock (named)
            {
                Rectangle r;
                if (!named.TryGetValue(name, out r)) named[name] = r = GetCell(named.Count).cellBounds;
                return r;
            }
        }

        public Rectangle this[string name] { get { return SourceRectangle(name); } }

        public Vector2 GetSize(string name)
        {
            Rectangle r = SourceRectangle(name);
            return new Vector2(r.Width, r.Height);
        }
    }
}
