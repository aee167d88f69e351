/*
 * Drives a C1 FlexGrid from a table of column definitions. ColDefDict maps each column ID to its
 * ColInfoData, and ColsOrderList gives the ID shown at each grid column index; Initialize sets up
 * that pairing, and the reorder methods keep it by moving the list entry and the grid column
 * together. Initialize must run first: it builds the header rows and columns, then appends a
 * hidden copy of every column that has reference data, so the grid can hold more columns than
 * ColsOrderList. UpdateDisplay wraps GridItemSource in a grouped ListCollectionView, rebinds it,
 * and refreshes the filter markers and footer. Header clicks raised through
 * GridCellFactory.Headers drive sorting, which records an order in OrderNumDict instead of
 * reordering the items, and a modeless filter dialog whose conditions are kept per column ID in
 * ColFilterList.
 */
using C1.WPF.FlexGrid;
using PAData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Data;
using System.ComponentModel;
using System.Reflection;

namespace PAUIModule.DataGrid
{
    /// <summary>
    /// Shared grid behaviour for the concrete managers: column layout, frozen columns, footer,
    /// sorting and filtering, all keyed by column ID rather than by grid column index.
    /// </summary>
    public abstract class GridManagerBase : ManagerBase
    {
        #region" プロパティ"

        /// <summary>
        /// Returns the same Headers object the cell factory draws with, so the handlers hooked up
        /// through it in the constructor and the filter markers set in UpdateFilterDefine reach the
        /// headers that are actually shown.
        /// </summary>
        public CellFact.ColHeaders CollHeaders
        {
            get
            {
                return GridCellFactory.Headers;
            }
        }
        public int MAX_JUDGE_CODE_VALUE = 255;

        /// <summary>
        /// Rows bound to the grid. Sorting, filtering and the filter dialog cast every item to
        /// IGridData, so an item that does not implement it makes those paths throw
        /// InvalidCastException.
        /// </summary>
        protected List<object> GridItemSource { get; private set; } = new List<object>();

        protected List<DataSelectParameter.Select> SelectParamList { get; set; } = new List<DataSelectParameter.Select>();

        protected object UpdateLockObj { get; } = new object();
        /// <summary>
        /// SortGridItemSource holds this lock while it reads GridItemSource and rebuilds
        /// OrderNumDict.
        /// </summary>
        protected object GridItemSourceLockObj { get; } = new object();
        /// <summary>
        /// Object whose public properties, looked up by each column's BindName, supply the footer
        /// cells; while it is null no footer row is shown.
        /// </summary>
        private object FooterRowsDataItem { get; set; }
        public Action FuncSelectDataNum { get; set; }
        /// <summary>
        /// Grid row index last highlighted by C1Grid_SelectionChanged, or -1 before any selection;
        /// kept so that row's background can be reset when the selection moves.
        /// </summary>
        private int SelectionRow = -1;

        public event EventHandler<CellRangeEventArgs> SelectionChanged;

        public event EventHandler SelectedItemChanged;

        /// <summary>
        /// Maps a 0-based sorted position to the DataNum of the item at that position, and is empty
        /// while not sorting. For example, items with DataNum 7, 3 and 5 whose sort values are 30,
        /// 10 and 20 give {0:3, 1:5, 2:7} when ascending.
        /// </summary>
        protected Dictionary<int, uint> OrderNumDict = new Dictionary<int, uint>();

        protected bool UpdateCancel { get; set; }

        /// <summary>
        /// Filter conditions keyed by column ID, not grid index. An entry is created the first time
        /// a column's filter dialog opens and is kept until UpdateFilterDefine(true) clears them
        /// all.
        /// </summary>
        private Dictionary<int, FilterConditions> ColFilterList = new Dictionary<int, FilterConditions>();
        /// <summary>
        /// DataNum values filled by UpdateFilterHiddenList: an item is added when at least one
        /// column's CheckFilter returns false for its value.
        /// </summary>
        protected HashSet<uint> FilterHiddenList = new HashSet<uint>();

        /// <summary>
        /// True maps to RowRange and false to None, so false turns selection off instead of
        /// selecting single rows. The getter reports any mode other than RowRange as false.
        /// </summary>
        public bool MultiRowSelection

        {
            get
            {
                return c1Grid.SelectionMode == C1.WPF.FlexGrid.SelectionMode.RowRange;
            }
            set
            {
                if (value)
                    c1Grid.SelectionMode = C1.WPF.FlexGrid.SelectionMode.RowRange;
                else
                    c1Grid.SelectionMode = C1.WPF.FlexGrid.SelectionMode.None;
            }
        }
        #endregion

        #region "メンバー"
        /// <summary>
        /// Column filter whose editor events are handled by GridFilter_EditorOpened and
        /// GridFilter_EditorClosed.
        /// </summary>
        private C1.WPF.FlexGrid.C1FlexGridFilter m_gridFileter;
        /// <summary>
        /// Column ID being sorted; ClickSort has already replaced it with the column's SortParents
        /// ID when one is set.
        /// </summary>
        protected int SortingCol;
        protected ListSortDirection SortAscending;
        protected bool IsSorting;
        /// <summary>
        /// The latest filter dialog. Every header filter click replaces it, and FilterDialog_Closed
        /// reads this field rather than the sender.
        /// </summary>
        private WindowFilterCondition FilterConditionDialog = null;
        /// <summary>
        /// Grid index of the column whose filter editor was redirected to its hidden reference
        /// copy, or -1 when no redirect happened.
        /// </summary>
        private int FilterOrignIndex = -1;
        /// <summary>
        /// Toggled between the editor opened and closed handlers, which lets
        /// GridFilter_EditorClosed tell its two phases apart.
        /// </summary>
        private bool FilterEditorOpened = false;
        #endregion
        public GridManagerBase()
        {
            // Header filter clicks, sort clicks and column info requests all arrive here as grid
            // column indices.
            CollHeaders.ClickFilter += GridCellFactory_ClickFilter;
            CollHeaders.ClickSort += GridCellFactory_ClickSort;
            CollHeaders.RequestColInfoData += CollHeaders_RequestColInfoData;
        }

        private void CollHeaders_RequestColInfoData(object sender, GridHeadEventArgs e)
        {
            // e.Col is a display index, so it is mapped through ColsOrderList to a column ID
            // first. Hidden reference copies sit past the end of ColsOrderList, so their indices
            // have no entry there.
            e.ColInfo = ColDefDict[ColsOrderList[e.Col]];
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        protected override void Initialize()
        {
            // Grid event handlers are attached on every call, before the grid and the bookkeeping
            // lists are cleared and rebuilt.
            SetEvent();
            c1Grid.AllowSorting = false;
            c1Grid.CellFactory = GridCellFactory;
            c1Grid.ShowMarquee = false;
            c1Grid.AutoGenerateColumns = false;
            // Header cells with equal adjacent text merge, which is how shared group headers in
            // the first row span several columns.
            c1Grid.AllowMerging = AllowMerging.AllHeaders;
            c1Grid.Columns.Clear();
            c1Grid.Rows.Clear();
            c1Grid.ColumnHeaders.Rows.Clear();
            c1Grid.RowHeaders.Columns.Clear();
            ColsOrderList.Clear();
            ColsVisibleList.Clear();
            ColDefDict.Clear();

            // Writes the current mode back through the setter: RowRange stays, and any other mode
            // becomes None.
            MultiRowSelection = MultiRowSelection;

            // Must define a ColDefDict entry for every ID in ColIDList, otherwise the lookup in
            // the loop below throws KeyNotFoundException.
            InitializeColData();

            foreach (int col in ColIDList)
            {
                ColsOrderList.Add(col);
                ColsVisibleList.Add(col, ColDefDict[col].Visible);
            }

            // One column header row per FixedRowNum; a second header string is written only when
            // there are at least two rows.
            for (int i = 0; i < FixedRowNum; i++)
            {
                c1Grid.ColumnHeaders.Rows.Add(new C1.WPF.FlexGrid.Row());
                c1Grid.ColumnHeaders.Rows[i].AllowMerging = true;
            }

            List<ColInfoData> dataList = new List<ColInfoData>();
            foreach (int col in ColsOrderList)
            {
                ColInfoData colInfo = ColDefDict[col];

                // Columns are added in ColsOrderList order, so grid column i starts out showing
                // ColsOrderList[i], which the rest of the class relies on.
                c1Grid.Columns.Add(colInfo.ColItem);
                int colIndex = c1Grid.Columns.Count - 1;
                c1Grid.ColumnHeaders[0, colIndex] = colInfo.GetHeaderString1();
                if (FixedRowNum > 1)
                {
                    c1Grid.ColumnHeaders[1, colIndex] = colInfo.GetHeaderString2();
                    c1Grid.ColumnHeaders.Columns[colIndex].AllowMerging = true;
                }
                if (!string.IsNullOrEmpty(colInfo.RefDataName))
                {
                    dataList.Add(colInfo);
                }
            }

            // Computed before the reference copies are appended, so the frozen count covers only
            // the ordered columns.
            UpdateFrozenCol();

            //参照列を一番最後に追加する
            foreach (var col in dataList)
            {
                ColInfoData tmpCol = new ColInfoData(col);
                tmpCol.Filter = col.Filter;
                tmpCol.Visible = false;
                c1Grid.Columns.Add(tmpCol.ColItem);
                int tmpColIndex = c1Grid.Columns.Count - 1;
                col.RefDataIndex = tmpColIndex;
            }

            // Runs UpdateData and refreshes the header filter markers, leaving any existing
            // conditions in place.
            UpdateFilterDefine(false);
        }

        private void SetEvent()
        {
            // The key handlers below keep GridCellFactory.KeyDownFlag true only while a key is
            // held.
            c1Grid.SelectionChanged += C1Grid_SelectionChanged;
            c1Grid.SelectedItemChanged += C1Grid_SelectedItemChanged;
            c1Grid.PreviewKeyDown += C1Grid_PreviewKeyDown;
            c1Grid.PreviewKeyUp += C1Grid_PreviewKeyUp;
        }

        /// <summary>
        /// UpdateDisplay 表示更新
        /// </summary>
        /// <param name="IsFilterClear">フィルターをクリアするか</param>
        protected override void UpdateDisplay(bool IsFilterClear)
        {
            //ICollectionViewを使用してグループ化、ソートを行う
            ListCollectionView itemView = new ListCollectionView(GridItemSource);
            // A new view is built on each call. Each column ID in GroupList adds a grouping by its
            // BindName, in list order, and DeferRefresh makes the view regroup once rather than
            // once per description.
            if (GroupList.Count > 0)
            {
                using (itemView.DeferRefresh())
                {
                    itemView.GroupDescriptions.Clear();
                    foreach (var group in GroupList)
                    {
                        itemView.GroupDescriptions.Add(new PropertyGroupDescription(ColDefDict[group].BindName));
                    }
                }
            }
            c1Grid.ItemsSource = itemView;

            // With no rows the filter refresh is skipped, so a request to clear filters has no
            // effect until data exists; the footer is refreshed either way.
            if (itemView.Count > 0)
            {
                UpdateFilterDefine(IsFilterClear);
            }
            UpdateFooter();
        }
        /// <summary>
        /// 列フィルター条件をFlexGridに反映する
        /// </summary>
        public void UpdateFilterDefine(bool ClearFlag = false)
        {
            // Clearing when no filters exist returns at once, without calling UpdateData or
            // touching the header markers.
            if (ClearFlag)
            {
                if (ColFilterList.Count() == 0)
                {
                    return;
                }
                ColFilterList.Clear();
            }

            UpdateData(UpdateType.UpdateDispOnly);

            //フィルター条件のヘッダーに通知
            HashSet<int> ColsHasFilter = new HashSet<int>();
            // Collects display positions, not IDs, of columns with at least one condition. For
            // example, with ColsOrderList [4,1,7] and a single condition on ID 7, the headers
            // receive {2}.
            for (int i = 0; i < ColsOrderList.Count; i++)
            {
                if (ColFilterList.ContainsKey(ColsOrderList[i]))
                {
                    if (ColFilterList[ColsOrderList[i]].FilterList.Count() > 0)
                    {
                        ColsHasFilter.Add(i);
                    }
                }
            }
            GridCellFactory.Headers.ChangeFilterState(ColsHasFilter);
        }

        /// <summary>
        /// (外部から変更するとき使用する)
        /// 並び替え処理 List型
        /// </summary>
        public void SetColsOrder(List<int> ColList)
        {
            // Builds the full order: the given IDs first, in the given order, then every other
            // current ID in its current relative order. From [1,2,3,4] with [3,1] the result is
            // [3,1,2,4]. The given IDs need to be current and distinct; an unknown ID gives
            // oldIndex -1 and is inserted into ColsOrderList.
            List<int> ColSorted = new List<int>();
            foreach (int col in ColList)
            {
                ColSorted.Add(col);
            }
            foreach (int id in ColsOrderList)
            {
                if (!ColSorted.Contains(id))
                {
                    ColSorted.Add(id);
                }
            }
            // Each ID is moved into place in the list and in the grid at the same step, so grid
            // index i keeps showing ColsOrderList[i].
            for (int i = 0; i < ColSorted.Count; i++)
            {
                var id = ColSorted[i];
                int oldIndex = ColsOrderList.IndexOf(id);
                ColsOrderList.Remove(id);
                ColsOrderList.Insert(i, id);
                c1Grid?.Columns.Move(oldIndex, i);
            }

            UpdateFrozenCol();
        }

        /// <summary>
        /// (外部から変更するとき使用する)
        /// 並び替え処理 int型
        /// </summary>
        /// <param name="id">変更するcol</param>
        /// <param name="NewIndex">変更するcolに移動させる</param>
        public bool SetColsOrder(int id, int NewIndex)
        {
            // Rejects an unknown ID or a target at or past the end; a negative NewIndex is not
            // checked here. Unlike the list overload, this does not recompute the frozen column
            // count. Moving ID 3 to 0 in [1,2,3] gives [3,1,2].
            if (!ColsOrderList.Contains(id) || ColsOrderList.Count <= NewIndex)
            {
                return false;
            }
            int oldIndex = ColsOrderList.IndexOf(id);
            ColsOrderList.Remove(id);
            ColsOrderList.Insert(NewIndex, id);
            c1Grid?.Columns.Move(oldIndex, NewIndex);
            return true;
        }

        /// <summary>
        /// 全てのcolumnにAuto Fitをかける
        /// </summary>
        public void AutoSizeColumn()
        {
            c1Grid?.AutoSizeColumns(0, c1Grid.Columns.Count - 1, 1, true, true);
        }

        /// <summary>
        /// 列の表示設定
        /// </summary>
        public void SetColsVisible(int colId, bool visible)
        {
            // Throws KeyNotFoundException for an unknown ID. The frozen count is recomputed
            // because hidden header columns do not count toward it.
            ColDefDict[colId].Visible = visible;
            UpdateFrozenCol();
        }

        /// <summary>
        /// 列の表示設定 (colId, true->表示、falseー＞非表示)
        /// </summary>
        public void SetColsVisible(Dictionary<int, bool> visibleDict)
        {
            foreach (var dict in visibleDict)
            {
                ColDefDict[dict.Key].Visible = dict.Value;
            }
            UpdateFrozenCol();
        }

        /// <summary>
        /// 列の表示をすべて設定
        /// </summary>
        public void SetColsVisibleAll(bool visible)
        {
            foreach (KeyValuePair<int, ColInfoData> dict in ColDefDict)
            {
                dict.Value.Visible = visible;
            }
            UpdateFrozenCol();
        }

        /// <summary>
        /// 際端に固定する列を設定 (colId, IsHeaderCol)
        /// </summary>
        public void SetColsAsHeader(int colId, bool IsHeaderCol)
        {
            // Unknown IDs are skipped here, unlike SetColsVisible.
            if (ColDefDict.ContainsKey(colId))
            {
                ColDefDict[colId].IsHeaderCol = IsHeaderCol;
            }
            UpdateFrozenCol();
        }
        public void SetColsAsHeader(List<int> colIds, bool IsHeaderCol)
        {
            foreach (int colId in colIds)
            {
                if (ColDefDict.ContainsKey(colId))
                {
                    ColDefDict[colId].IsHeaderCol = IsHeaderCol;
                }
            }
            UpdateFrozenCol();
        }

        /// <summary>
        /// 際端に固定する列をすべて設定
        /// </summary>
        public void SetColsAsHeaderAllFalse()
        {
            foreach (KeyValuePair<int, ColInfoData> dict in ColDefDict)
            {
                dict.Value.IsHeaderCol = false;
            }
            UpdateFrozenCol();
        }

        /// <summary>
        /// ヘッダーの表示を更新
        /// </summary>
        public void UpdateColsHeader()
        {
            foreach (KeyValuePair<int, ColInfoData> dict in ColDefDict)
            {
                // ColItem.Index follows the column after any moves, so headers are written where
                // the column currently is. The hidden reference copies are separate ColInfoData
                // objects outside ColDefDict and are not touched.
                int colIndex = dict.Value.ColItem.Index;
                c1Grid.ColumnHeaders[0, colIndex] = dict.Value.GetHeaderString1();
                if (FixedRowNum > 1)
                {
                    c1Grid.ColumnHeaders[1, colIndex] = dict.Value.GetHeaderString2();
                }
            }
        }

        /// <summary>
        /// 際端に固定する列Indexを取得
        /// </summary>
        protected void UpdateFrozenCol()
        {
            // Freezes everything up to and including the last column that is both visible and
            // IsHeaderCol, including any non-header columns before it. With order [5,2,9,4] and
            // visible header flags on 5 and 9, 9 is at position 2, so Frozen becomes 3; with no
            // such column it becomes 0.
            var lastCol = ColsOrderList.Where(e => ColDefDict.ContainsKey(e))
                .Select(e => ColDefDict[e])
                .Select((e, i) => new { Elem = e, Idx = i })
                .Where(e => e.Elem.Visible && e.Elem.IsHeaderCol)
                .LastOrDefault();

            c1Grid.Columns.Frozen = lastCol != null ? lastCol.Idx + 1 : 0;
        }

        /// <summary>
        /// 表示している列のデータ項目名リストを取得
        /// </summary>
        protected HashSet<string> GetVisibledPropName()
        {
            // Union of the BindName and RefDataName of visible columns; empty names are skipped
            // and the set drops duplicates.
            HashSet<string> visibledPropName = new HashSet<string>();
            foreach (KeyValuePair<int, ColInfoData> dict in ColDefDict)
            {
                if (dict.Value.Visible)
                {
                    if (!string.IsNullOrEmpty(dict.Value.BindName))
                    {
                        visibledPropName.Add(dict.Value.BindName);
                    }
                    if (!string.IsNullOrEmpty(dict.Value.RefDataName))
                    {
                        visibledPropName.Add(dict.Value.RefDataName);
                    }
                }
            }
            return visibledPropName;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown ID. Only the definition is changed here;
        /// UpdateColsHeader copies definitions' header strings into the grid.
        /// </summary>
        public void SetHeader(int colId, string header)
        {
            ColInfoData colData = ColDefDict[colId];
            colData.SetHeader(header, true);
        }

        public void SetHeader(int colId, int grpID1, string header1, string header2)
        {
            ColInfoData colData = ColDefDict[colId];
            colData.SetHeader(grpID1, header1, header2);
        }

        /// <summary>
        /// Defines the column ColID bound to BindName, with its header, alignment and filter
        /// window; the caller sets its width.
        /// </summary>
        protected ColInfoData AddColInfo(int ColID, string BindName, string Header, HorizontalAlignment? Align, enFilterWindowType Filter)
        {
            ColInfoData colInfo = new ColInfoData(BindName);
            colInfo.SetHeader(Header);
            colInfo.HorizAlignment = Align;
            colInfo.Filter = Filter;
            // Dictionary.Add throws ArgumentException if ColID is already defined.
            ColDefDict.Add(ColID, colInfo);
            return colInfo;
        }

        /// <summary>
        /// Defines the column ColID as a second showing of the column OrgColID: its binding,
        /// reference data, width, alignment, filter window and, unless another is given, header.
        /// </summary>
        protected ColInfoData AddColInfo(int ColID, int OrgColID, string Header = null)
        {
            // OrgColID must already be defined. RefDataIndex is not copied; Initialize gives the
            // new column its own hidden copy if it is in ColIDList.
            ColInfoData orgInfo = ColDefDict[OrgColID];
            ColInfoData colInfo = AddColInfo(ColID, orgInfo.BindName, Header ?? orgInfo.GetHeaderString1(), orgInfo.HorizAlignment, orgInfo.Filter);
            colInfo.RefDataName = orgInfo.RefDataName;
            colInfo.WidthValue = orgInfo.WidthValue;
            return colInfo;
        }

        private void C1Grid_SelectionChanged(object sender, CellRangeEventArgs e)
        {
            // Resets the background of the previously highlighted row only if that index is still
            // within the current rows, then highlights the new row; a row of -1 is only recorded.
            if ((0 <= SelectionRow) && (SelectionRow < c1Grid.Rows.Count))
            {
                c1Grid.Rows[SelectionRow].Background = null;
            }
            SelectionRow = e.Row;
            if ((0 <= e.Row) && (e.Row < c1Grid.Rows.Count))
            {
                c1Grid.Rows[e.Row].Background = GridDef.BACK_COLOR_SELECT_ROW;
            }
            SelectionChanged?.Invoke(this, e);
        }
        private void C1Grid_SelectedItemChanged(object sender, EventArgs e)
        {
            SelectedItemChanged?.Invoke(this, e);
        }

        private void C1Grid_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            GridCellFactory.KeyDownFlag = false;
            // Once the key is released, the factory builds a cell for the current selection with
            // KeyDownFlag already false.
            GridCellFactory.CreateCell(c1Grid, C1.WPF.FlexGrid.CellType.Cell, c1Grid.Selection);
        }

        private void C1Grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            GridCellFactory.KeyDownFlag = true;
        }

        /// <summary>
        /// 総合判定など合計値を表示する行に使用するデータリストを保存する
        /// </summary>
        protected void SetFooterRows(object DataItem)
        {
            FooterRowsDataItem = DataItem;
            UpdateFooter();
        }

        /// <summary>
        /// SetFooterRowsで保存したデータをcolumnの順番通りに入れる
        /// </summary>
        protected void UpdateFooter()
        {
            if (c1Grid == null)
            {
                return;
            }
            c1Grid.ColumnFooterRows.Clear();
            if (FooterRowsDataItem == null)
            {
                return;
            }
            if (ColsOrderList.Count != c1Grid.Columns.Count)
            {
                return;
            }
            c1Grid.ColumnFooters.Rows.Add(new Row());
            try
            {
                // Grid index i shows ColsOrderList[i], so footer cell i is read from that column's
                // BindName property by reflection.
                for (int i = 0; i < c1Grid.Columns.Count; i++)
                {
                    int colId = ColsOrderList[i];
                    ColInfoData colData = ColDefDict[colId];
                    PropertyInfo p = FooterRowsDataItem.GetType().GetProperty(colData.BindName);
                    var value = p.GetValue(FooterRowsDataItem);
                    c1Grid.ColumnFooters[0, i] = value;
                }
            }
            catch
            {
                //例外発生した場合フッターをクリアしthrowを投げない
                c1Grid.ColumnFooterRows.Clear();
            }
        }

        /// <summary>
        /// データソート解除
        /// </summary>
        /// <param name="IsUpdate">表示をアップデートするか</param>
        public void ResetSort(bool IsUpdate = true)
        {
            // With IsSorting false, SortGridItemSource only empties OrderNumDict. Passing false
            // lets a caller reset the sort and refresh once later.
            CollHeaders.CancelSortState();
            IsSorting = false;
            SortGridItemSource();
            if (IsUpdate)
            {
                UpdateData(UpdateType.UpdateDispOnly);
            }
        }

        /// <summary>
        /// 列見出しソートクリック
        /// </summary>
        private void GridCellFactory_ClickSort(object sender, GridHeadEventArgs e)
        {
            if (c1Grid == null)
            {
                return;
            }

            // A column with a SortParents ID above zero sorts by that other column, so ID 0 cannot
            // act as a sort parent.
            int ColId = GetColIDFromColIndex(e.Col);
            if (ColDefDict[ColId].SortParents > 0)
            {
                ColId = ColDefDict[ColId].SortParents;
            }
            SortAscending = e.SortDir;
            SortingCol = ColId;
            IsSorting = true;
            SortGridItemSource();

            UpdateData(UpdateType.UpdateDispOnly);
        }

        /// <summary>
        /// SortingColとSortAscendingに従ってリストを並び替える
        /// </summary>
        protected void SortGridItemSource()
        {
            lock (GridItemSourceLockObj)
            {
                OrderNumDict.Clear();
                if (IsSorting)
                {
                    // Sorts by the reference data property when one is set, otherwise by the bound
                    // property.
                    var columnName = string.IsNullOrEmpty(ColDefDict[SortingCol].RefDataName) ? ColDefDict[SortingCol].BindName : ColDefDict[SortingCol].RefDataName;
                    IEnumerable<object> dictDataGrp;
                    // OrderBy is stable, so equal values keep their GridItemSource order. Values
                    // are compared as objects, so a column must yield mutually comparable values.
                    if (SortAscending == ListSortDirection.Ascending)
                        dictDataGrp = GridItemSource.OrderBy(e => ((IGridData)e).GetValue(columnName));
                    else
                        dictDataGrp = GridItemSource.OrderByDescending(e => ((IGridData)e).GetValue(columnName));

                    var OrderNum = 0;
                    // The deferred sort runs here, still inside the lock; positions are numbered
                    // from 0 in sorted order.
                    foreach (var data in dictDataGrp)
                    {
                        OrderNumDict.Add(OrderNum, ((IGridData)data).DataNum);
                        OrderNum++;
                    }
                }
            }
        }

        /// <summary>
        /// WindowFilterConditionを表示する
        /// </summary>
        private void GridCellFactory_ClickFilter(object sender, GridHeadEventArgs e)
        {
            int ColId = GetColIDFromColIndex(e.Col);
            // The same property choice as sorting: reference data when present, otherwise the
            // bound property.
            var propertyName = string.IsNullOrEmpty(ColDefDict[ColId].RefDataName) ? ColDefDict[ColId].BindName : ColDefDict[ColId].RefDataName;

            // The conditions object is created once per column and reused, so a reopened dialog
            // starts from the conditions set earlier.
            if (!ColFilterList.ContainsKey(ColId))
            {
                ColFilterList.Add(ColId, new FilterConditions());
            }

            Type type;
            // A column with a hidden reference copy reports the copy's data type to the dialog.
            if (ColDefDict[ColId].RefDataIndex > 0)
            {
                type = c1Grid.Columns[ColDefDict[ColId].RefDataIndex].DataType;
            }
            else
            {
                type = c1Grid.Columns[e.Col].DataType;
            }
            // Candidate values keyed by DataNum. Items whose type lacks the property are skipped,
            // and only the first value for a repeated DataNum is kept.
            Dictionary<uint, string> FilterValList = new Dictionary<uint, string>();

            foreach (var data in GridItemSource)
            {
                IGridData tmpGridData = (IGridData)data;
                if (tmpGridData.DataType.GetProperty(propertyName) != null)
                {
                    var tmpProp = tmpGridData.GetValue(propertyName);
                    if (!FilterValList.ContainsKey(tmpGridData.DataNum))
                    {
                        // A null property value is listed as an empty string.
                        FilterValList.Add(tmpGridData.DataNum, tmpProp?.ToString() ?? string.Empty);
                    }
                }
            }

            FilterConditionDialog = new WindowFilterCondition(ColFilterList[ColId],
                                            ColDefDict[ColId].Filter, type);
            FilterConditionDialog.AddValues(FilterValList);
            FilterConditionDialog.WindowStartupLocation = WindowStartupLocation.Manual;

            bool isCurHeader = ColDefDict[ColsOrderList[e.Col]].IsHeaderCol;
            if (!isCurHeader)
            {
                for (int i = e.Col; i < ColsOrderList.Count; i++)
                {
                    if (ColDefDict.ContainsKey(i))
                    {
                        if (ColDefDict[ColsOrderList[i]].Visible == true &&
                            ColDefDict[ColsOrderList[i]].IsHeaderCol == true)
                        {
                            //表示されていて、固定列（右のほう）がある
                            isCurHeader = true;
                            break;
                        }
                    }
                }
            }

            // No horizontal scroll offset is added for a column treated as a header column;
            // otherwise ScrollPosition.X is added to the column's Left.
            double OfSetX = isCurHeader ? 0 : c1Grid.ScrollPosition.X;
            //スクロールされている分を加算
            Point Pos = this.c1Grid.PointToScreen(new Point(c1Grid.Columns[e.Col].Left + OfSetX,
                                                            c1Grid.ColumnHeaders.Rows[c1Grid.ColumnHeaders.Rows.Count() - 1].Bottom));

            // Keeps the dialog inside the main window. For example, with the window's Left 100 and
            // Width 800 and a dialog 300 wide, an X of 750 would overrun 900 and becomes 600, but
            // never less than 100. Y is handled the same way.
            if (Pos.X + FilterConditionDialog.Width > Application.Current.MainWindow.Left + Application.Current.MainWindow.Width)
            {
                Pos.X = Application.Current.MainWindow.Left + Application.Current.MainWindow.Width - FilterConditionDialog.Width;
                if (Pos.X < Application.Current.MainWindow.Left)
                {
                    Pos.X = Application.Current.MainWindow.Left;
                }
            }
            if (Pos.Y + FilterConditionDialog.Height > Application.Current.MainWindow.Top + Application.Current.MainWindow.Height)
            {
                Pos.Y = Application.Current.MainWindow.Top + Application.Current.MainWindow.Height - FilterConditionDialog.Height;
                if (Pos.Y < Application.Current.MainWindow.Top)
                {
                    Pos.Y = Application.Current.MainWindow.Top;
                }
            }

            FilterConditionDialog.Left = Pos.X;
            FilterConditionDialog.Top = Pos.Y;
            FilterConditionDialog.Closed += FilterDialog_Closed;
            // Shown modeless, so the grid stays usable. Each click adds a Closed handler to the
            // new dialog.
            FilterConditionDialog.Show();
        }
        private void FilterDialog_Closed(object sender, EventArgs e)
        {
            // Only a confirmed dialog reapplies the filters, and existing conditions are kept
            // because ClearFlag is false.
            if (FilterConditionDialog.Result)
            {
                UpdateFilterDefine(false);
            }
        }

        /// <summary>
        /// (AND・OR条件下の)フィルターで非表示になる要素を保持する
        /// </summary>
        protected void UpdateFilterHiddenList()
        {
            FilterHiddenList.Clear();
            bool isFilterUsed = false;
            foreach (var filter in ColFilterList)
            {
                // If no column has an AndOr mode other than None, the set stays empty. Once one
                // does, every entry in ColFilterList is tested, including those set to None.
                if (filter.Value.AndOr != enAndOr.None)
                {
                    isFilterUsed = true;
                    break;
                }
            }

            if (!isFilterUsed)
            {
                return;
            }
            List<object> gridDataList = GetGridDataList();
            foreach (var data in gridDataList)
            {
                bool isHidden = true;
                foreach (var filter in ColFilterList)
                {
                    var propertyName = string.IsNullOrEmpty(ColDefDict[filter.Key].RefDataName) ? ColDefDict[filter.Key].BindName : ColDefDict[filter.Key].RefDataName;
                    // A null value is tested as an empty string, matching how the dialog lists
                    // null values.
                    var val = ((IGridData)data).GetValue(propertyName) ?? string.Empty;
                    // The first column whose check fails adds the item. For example, an item
                    // passing column A's filter but failing column B's is added.
                    if (!filter.Value.CheckFilter(val))
                    {
                        isHidden = false;
                        break;
                    }
                }
                if (!isHidden)
                {
                    FilterHiddenList.Add(((IGridData)data).DataNum);
                }
            }
        }

        private void GridFilter_EditorOpened(object sender, EventArgs e)
        {
            FilterEditorOpened = true;
            // An index at or past the end of ColsOrderList belongs to a hidden reference copy,
            // which has no column ID here.
            if (ColsOrderList.Count() <= m_gridFileter.Editor.Filter.Column.Index)
            {
                return;
            }
            FilterOrignIndex = -1;
            var columnId = GetColIDFromColIndex(m_gridFileter.Editor.Filter.Column.Index);
            if (ColDefDict[columnId].RefDataIndex > 0)
            {
                FilterOrignIndex = m_gridFileter.Editor.Filter.Column.Index;
                var colSourceIdx = m_gridFileter.Editor.Filter.Column.Index + 1;
                var colRefdataIdx = c1Grid.Columns[ColDefDict[columnId].RefDataIndex].Index;

                // Temporarily moves the reference copy right after its source column, opens the
                // editor on it, then moves it back. With the source at 2 and the copy at 7, the
                // copy goes to 3, the editor opens on 3, and the copy returns to 7.
                c1Grid.Columns.Move(colRefdataIdx, colSourceIdx);
                m_gridFileter.ShowFilterEditor(c1Grid.Columns[colSourceIdx]);
                c1Grid.Columns.Move(colSourceIdx, colRefdataIdx);
            }
        }
        private void GridFilter_EditorClosed(object sender, EventArgs e)
        {
            // First phase, when no open was recorded: pins the grid left, sizes it to its columns
            // and reopens the editor for the same column.
            if (!FilterEditorOpened)
            {
                c1Grid.HorizontalAlignment = HorizontalAlignment.Left;
                c1Grid.Width = c1Grid.Columns.LastOrDefault().Right - 1;
                m_gridFileter.ShowFilterEditor(m_gridFileter.Editor.Filter.Column);
                FilterEditorOpened = true;
            }
            else
            {
                // Second phase: restores the stretched layout and automatic width.
                if (c1Grid.HorizontalAlignment != HorizontalAlignment.Stretch)
                {
                    c1Grid.HorizontalAlignment = HorizontalAlignment.Stretch;
                    c1Grid.Width = double.NaN;
                }
                FilterEditorOpened = false;
                if (FilterOrignIndex >= 0)
                {
                    var columnId = GetColIDFromColIndex(FilterOrignIndex);
                    var refDataIdx = ColDefDict[columnId].RefDataIndex;
                    if (refDataIdx > 0)
                    {
                        // An active filter on the reference copy is mirrored onto the source
                        // column as a fixed Contains condition; otherwise the source column's
                        // condition filter is cleared.
                        if (m_gridFileter.GetColumnFilter(c1Grid.Columns[refDataIdx]).IsActive)
                        {
                            m_gridFileter.GetColumnFilter(c1Grid.Columns[FilterOrignIndex]).ConditionFilter.Condition1.Operator = ConditionOperator.Contains;
                            m_gridFileter.GetColumnFilter(c1Grid.Columns[FilterOrignIndex]).ConditionFilter.Condition1.Parameter = "?*@+>?";
                            m_gridFileter.GetColumnFilter(c1Grid.Columns[FilterOrignIndex]).ConditionFilter.Condition1.Apply(true);
                        }
                        else
                        {
                            m_gridFileter.GetColumnFilter(c1Grid.Columns[FilterOrignIndex]).ConditionFilter.Clear();
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Pairs a length with the current selection parameter.
    /// </summary>
    public class NowSelectedData
    {
        public int DataLength { get; set; }
        public DataSelectParameter.Select NowSelected { get; set; }
    }
    /// <summary>
    /// Groups the data, result and statistics objects for one step with its surface, stat range,
    /// machine ID and test start.
    /// </summary>
    public class StepDataSet
    {
        public eSurface Surface { get; set; }
        public eStatRange StatRange { get; set; }
        public uint StatRangeIDNum { get; set; }
        public string StatRangeOutLine { get; set; }
        public StepData StepData { get; set; }
        public StepResult StepResult { get; set; }
        public StepStat StepStat { get; set; }
        public StepMeasStat StepMeasStat { get; set; }
        public StepResultIDStat StepResultIDStat { get; set; }
        public string MachineID { get; set; }
        public DateTime TestStart { get; set; }
        public uint CustomDataNum { get; set; }
    }
    /// <summary>
    /// Groups the data, result and statistics objects for one piece with its stat range and machine
    /// ID.
    /// </summary>
    public class PieceDataSet
    {
        public eStatRange StatRange { get; set; }
        public uint StatRangeIDNum { get; set; }
        public string StatRangeOutLine { get; set; }
        public PieceData PieceData { get; set; }
        public PieceResult PieceResult { get; set; }
        public PieceStat PieceStat { get; set; }
        public string MachineID { get; set; }
        public uint CustomDataNum { get; set; }
    }
    /// <summary>
    /// Groups the data, result and statistics objects for one sheet with its piece results, stat
    /// range and machine ID.
    /// </summary>
    public class SheetDataSet
    {
        public eSurface Surface { get; set; }
        public eStatRange StatRange { get; set; }
        public uint StatRangeIDNum { get; set; }
        public string StatRangeOutLine { get; set; }
        public ResultDetail ResultDetail { get; set; }
        public SheetData SheetData { get; set; }
        public SheetResult SheetResult { get; set; }
        public SheetStat SheetStat { get; set; }
        public IEnumerable<PieceResult> PieceResults { get; set; }
        public string MachineID { get; set; }
    }
}
