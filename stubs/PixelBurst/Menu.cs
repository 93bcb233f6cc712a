// Stand-in for the game's engine (PixelBurst_Core), headless: menus of selectable items moved by action names.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace PixelBurst_Core
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }
        void Selected();
        void Deselected();
        void Clicked();
    }

    /// <summary>Rows of items. CurrentSelection.X is the row, CurrentSelection.Y the item within the row.</summary>
    public class MenuList
    {
        internal readonly List<List<ISelectable>> rows = new List<List<ISelectable>>();
        internal bool wrap;

        public Point CurrentSelection { get; private set; }

        internal ISelectable Current
        {
            get
            {
                Point p = CurrentSelection;
                return p.X < rows.Count && p.Y < rows[p.X].Count ? rows[p.X][p.Y] : null;
            }
        }

        public void MoveSelectionUp() { Move(-1, 0); }
        public void MoveSelectionDown() { Move(1, 0); }
        public void MoveSelectionLeft() { Move(0, -1); }
        public void MoveSelectionRight() { Move(0, 1); }

        public void RemoveAll()
        {
            foreach (List<ISelectable> row in rows)
                foreach (ISelectable item in row) Deselect(item);
            rows.Clear();
            CurrentSelection = Point.Zero;
        }

        static int Step(int index, int delta, int count, bool wrap)
        {
            int next = index + delta;
            if (next >= 0 && next < count) return next;
            return wrap ? (next % count + count) % count : index;
        }

        void Move(int dRow, int dItem)
        {
            if (rows.Count == 0) return;
            Point p = CurrentSelection;
            int row = Step(System.Math.Min(p.X, rows.Count - 1), dRow, rows.Count, wrap);
            if (rows[row].Count == 0) return;
            int item = System.Math.Min(p.Y, rows[row].Count - 1);
            item = Step(item, dItem, rows[row].Count, wrap);
            Select(new Point(row, item));
        }

        internal void Select(Point p)
        {
            if (p.X < 0 || p.X >= rows.Count || p.Y < 0 || p.Y >= rows[p.X].Count) return;
            ISelectable target = rows[p.X][p.Y];
            foreach (List<ISelectable> row in rows)
                foreach (ISelectable item in row)
                    if (item != target && item.IsSelected) Deselect(item);
            CurrentSelection = p;
            target.IsSelected = true;
            target.Selected();
        }

        static void Deselect(ISelectable item)
        {
            item.IsSelected = false;
            item.Deselected();
        }
    }

    /// <summary>Moves its selection on the up/down/left/right actions of player One and clicks the selected item on select.</summary>
    public class Menu
    {
        readonly string up, down, left, right, select;

        public MenuList MenuList { get; } = new MenuList();
        public bool IgnoreWhenInactive { get; set; }
        public bool AllowSelectionWrapping { get { return MenuList.wrap; } set { MenuList.wrap = value; } }

        public Menu() : this("Up", "Down", "Left", "Right", "Select") { }

        public Menu(string up, string down, string left, string right, string select)
        {
            this.up = up;
            this.down = down;
            this.left = left;
            this.right = right;
            this.select = select;
        }

        /// <summary>Adds the item as a new row.</summary>
        public void AddItem(ISelectable item)
        {
            MenuList.rows.Add(new List<ISelectable> { item });
        }

        /// <summary>Adds the item at the end of the given row.</summary>
        public void AddItem(ISelectable item, int row)
        {
            while (MenuList.rows.Count <= row) MenuList.rows.Add(new List<ISelectable>());
            MenuList.rows[row].Add(item);
        }

        public void RemoveItem(ISelectable item)
        {
            foreach (List<ISelectable> row in MenuList.rows)
            {
                if (row.Remove(item))
                {
                    if (item.IsSelected)
                    {
                        item.IsSelected = false;
                        item.Deselected();
                    }
                    break;
                }
            }
            MenuList.rows.RemoveAll(r => r.Count == 0);
        }

        public void SelectAt(Point p) { MenuList.Select(p); }

        public void Update(GameTime gameTime)
        {
            if (IgnoreWhenInactive && PBComponent.Game != null && !PBComponent.Game.IsActive)
                return;
            InputManager input = InputManager.GetInputManager();
            if (input.ActionClicked(up, PlayerIndex.One)) MenuList.MoveSelectionUp();
            else if (input.ActionClicked(down, PlayerIndex.One)) MenuList.MoveSelectionDown();
            else if (input.ActionClicked(left, PlayerIndex.One)) MenuList.MoveSelectionLeft();
            else if (input.ActionClicked(right, PlayerIndex.One)) MenuList.MoveSelectionRight();
            else if (input.ActionClicked(select, PlayerIndex.One))
            {
                ISelectable current = MenuList.Current;
                if (current != null) current.Clicked();
            }
        }
    }
}
