// Stand-in for ComponentOne's WPF FlexGrid (row and column collections), written from this code's calls; not the maker's code.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace C1.WPF.FlexGrid
{
    /// <summary>
    /// What the row and column collections share: each item knows the collection it is in, and every change asks
    /// the grid to redraw.
    /// </summary>
    public abstract class RowColCollection<T> : Collection<T>, IRowColOwner where T : RowCol
    {
        internal RowColCollection(C1FlexGrid grid)
        {
            Grid = grid;
        }

        internal C1FlexGrid Grid { get; }

        C1FlexGrid IRowColOwner.Grid => Grid;

        int IRowColOwner.IndexOf(RowCol item) => IndexOf(item as T);

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.Owner = this;
            Grid.Invalidate(false);
        }

        protected override void SetItem(int index, T item)
        {
            this[index].Owner = null;
            base.SetItem(index, item);
            item.Owner = this;
            Grid.Invalidate(false);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Owner = null;
            base.RemoveItem(index);
            Grid.Invalidate(false);
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
            {
                item.Owner = null;
            }
            base.ClearItems();
            Grid.Invalidate(false);
        }
    }

    public class RowCollection : RowColCollection<Row>
    {
        internal RowCollection(C1FlexGrid grid)
            : base(grid)
        {
        }

        /// <summary>The rows inside the grid's selection.</summary>
        public IEnumerable<Row> Selected
        {
            get
            {
                if (Grid.Selection.Row < 0)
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
            return Grid.Defer();
        }
    }

    public class ColumnCollection : RowColCollection<Column>
    {
        private int _frozen;

        internal ColumnCollection(C1FlexGrid grid)
            : base(grid)
        {
        }

        /// <summary>Number of leading columns that stay in place when the grid scrolls sideways.</summary>
        public int Frozen
        {
            get => _frozen;
            set { _frozen = Math.Max(0, value); Grid.Invalidate(false); }
        }

        public void Move(int oldIndex, int newIndex)
        {
            Column col = this[oldIndex];
            base.RemoveItem(oldIndex);
            base.InsertItem(newIndex, col);
            Grid.Invalidate(false);
        }
    }
}
