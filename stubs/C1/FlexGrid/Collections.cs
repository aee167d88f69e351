// Stand-in for ComponentOne's WPF FlexGrid (row and column collections), written from this code's calls; not the maker's code.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using C1.WPF.FlexGrid.Util.Collections;

namespace C1.WPF.FlexGrid
{
    public class RowCollection : Collection<Row>, IRowColOwner
    {
        internal RowCollection(C1FlexGrid grid)
        {
            Grid = grid;
        }

        internal C1FlexGrid Grid { get; }

        C1FlexGrid IRowColOwner.Grid => Grid;

        /// <summary>The rows inside the grid's selection.</summary>
        public IEnumerable<Row> Selected
        {
            get
            {
                if (Grid == null || this != Grid.Rows || Grid.Selection.Row < 0)
                {
                    yield break;
                }
                CellRange sel = Grid.Selection;
                for (int i = Math.Max(0, sel.TopRow); i <= sel.BottomRow && i < Count; i++)
                {
                    yield return this[i];
                }
            }
        }

        /// <summary>Holds back redrawing until the returned object is disposed, then redraws once.</summary>
        public IDisposable DeferNotifications()
        {
            return Grid == null ? new DeferToken(null) : Grid.Defer();
        }

        int IRowColOwner.IndexOf(RowCol item) => IndexOf(item as Row);

        protected override void InsertItem(int index, Row item)
        {
            base.InsertItem(index, item);
            item.Owner = this;
            Grid?.Invalidate(false);
        }

        protected override void SetItem(int index, Row item)
        {
            this[index].Owner = null;
            base.SetItem(index, item);
            item.Owner = this;
            Grid?.Invalidate(false);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Owner = null;
            base.RemoveItem(index);
            Grid?.Invalidate(false);
        }

        protected override void ClearItems()
        {
            foreach (Row row in this)
            {
                row.Owner = null;
            }
            base.ClearItems();
            Grid?.Invalidate(false);
        }
    }

    public class ColumnCollection : Collection<Column>, IRowColOwner
    {
        private int _frozen;

        internal ColumnCollection(C1FlexGrid grid)
        {
            Grid = grid;
        }

        internal C1FlexGrid Grid { get; }

        C1FlexGrid IRowColOwner.Grid => Grid;

        /// <summary>Number of leading columns that stay in place when the grid scrolls sideways.</summary>
        public int Frozen
        {
            get => _frozen;
            set { _frozen = Math.Max(0, value); Grid?.Invalidate(false); }
        }

        public void Move(int oldIndex, int newIndex)
        {
            Column col = this[oldIndex];
            base.RemoveItem(oldIndex);
            base.InsertItem(newIndex, col);
            Grid?.Invalidate(false);
        }

        int IRowColOwner.IndexOf(RowCol item) => IndexOf(item as Column);

        protected override void InsertItem(int index, Column item)
        {
            base.InsertItem(index, item);
            item.Owner = this;
            Grid?.Invalidate(false);
        }

        protected override void SetItem(int index, Column item)
        {
            this[index].Owner = null;
            base.SetItem(index, item);
            item.Owner = this;
            Grid?.Invalidate(false);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Owner = null;
            base.RemoveItem(index);
            Grid?.Invalidate(false);
        }

        protected override void ClearItems()
        {
            foreach (Column col in this)
            {
                col.Owner = null;
            }
            base.ClearItems();
            Grid?.Invalidate(false);
        }
    }
}
