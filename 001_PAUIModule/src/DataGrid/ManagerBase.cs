/*
 * Abstract base for managers that drive a C1FlexGrid hosted in a ControlGrid, selecting cells and
 * rows and reading back the selection. Initialize(ControlGrid) stores the grid, then runs the
 * subclass's Initialize, so every grid helper depends on that call coming first. Columns are
 * addressed by ID, and ColsOrderList maps display column indexes to IDs in both directions. The
 * grouping helpers edit GroupList and can ask the subclass to redraw through UpdateDisplay. Row
 * lookups scan grid rows whose DataItem is an IGridData and match on a predicate or on DataNum.
 */
using C1.WPF.FlexGrid;
using PAData;
using PAUIModule.DataGrid.CellFact;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Contexts;

namespace PAUIModule.DataGrid
{
    public abstract class ManagerBase
    {
        /// ***********************************************
        /// ***********************************************
        /// 
        /// ユーザー管理系 enum
        /// 
        /// ***********************************************
        /// ***********************************************
        public enum UpdateType
        {
            DataChanged,            // データ追加時
            CheckLength,            //有効グラフ数確認
            UpdateDispOnly          // 表示データ更新
        }

        /// ***********************************************
        /// ***********************************************
        /// 
        /// グリッド系 プロパティ
        /// 
        /// ***********************************************
        /// ***********************************************
        protected ControlGrid m_ctrlGrid;

        /// <summary>
        /// Implemented by each subclass; it is not read anywhere in this class.
        /// </summary>
        protected abstract int FixedRowNum { get; }

        // 列ID
        protected List<int> ColIDList { get; set; } = new List<int>();

        // 列グループID
        protected List<int> ColGrpIDList { get; set; } = new List<int>();

        // 列定義:列ID, 列定義データ
        protected Dictionary<int, ColInfoData> ColDefDict { get; private set; } = new Dictionary<int, ColInfoData>();

        // 現在の表示列順。値は列ID。
        protected List<int> ColsOrderList { get; private set; } = new List<int>();

        // 列の表示状態。キーは列ID。
        protected Dictionary<int, bool> ColsVisibleList { get; private set; } = new Dictionary<int, bool>();

        /// <summary>
        /// Column IDs to group by, in the order they were added. SetGroup checks Contains before
        /// adding, so an ID appears at most once.
        /// </summary>
        public List<int> GroupList { get; private set; } = new List<int>();

        protected CellFactDef GridCellFactory = new CellFactDef();
        
       

        /// ***********************************************
        /// ***********************************************
        /// 
        /// グリッド系メソッド
        /// 
        /// ***********************************************
        /// ***********************************************

        /// <summary>
        /// データ取得
        /// </summary>
        protected abstract List<Object> GetGridDataList();

        /// <summary>
        /// 列データ初期化
        /// </summary>
        protected abstract void InitializeColData();

        /// <summary>
        /// 表示データ更新
        /// </summary>
        public abstract bool UpdateData(UpdateType UpType);

        /// <summary>
        /// 表示初期化
        /// </summary>
        protected abstract void UpdateDisplay(bool IsFilterClear);

		/// <summary>
		/// Subclass setup hook. Initialize(ControlGrid) calls it after m_ctrlGrid is assigned, so
		/// overrides can already use c1Grid.
		/// </summary>
		protected abstract void Initialize();

        /// <summary>
        /// Returns null until a ControlGrid has been stored. The selection methods below
        /// dereference it without a null check.
        /// </summary>
        protected C1FlexGrid c1Grid
        {
            get
            {
                return m_ctrlGrid?.c1Grid;
            }
        } 

        /// <summary>
        /// Every manager reads the same static MainData held by ViewModelBase, not data of its own.
        /// </summary>
        public PAData.MainData data
        {
            get
            {
                return PAUIModule.Common.ViewModelBase.MainData;
            }
        }

        //=========================================================
        public void Initialize( ControlGrid grid )
        {
            // The grid is stored before the abstract Initialize runs because that hook may touch
            // c1Grid.
            m_ctrlGrid = grid;
            Initialize();
        }

        //=========================================================
        protected int GetColIDFromColIndex( int index )
        {
            // Maps a display column index to its column ID. An index outside ColsOrderList throws
            // ArgumentOutOfRangeException.
            return ColsOrderList[index];
        }

        protected int GetColIndexFromColID( int colID )
        {
            // Returns -1 when the ID is not in the current column order.
            return ColsOrderList.IndexOf( colID );
        }

        /// <summary>
        /// 指定した行・表示列位置のセルを選択する(現在の列位置で選択)
        /// </summary>
        /// <param name="row">表示行</param>
        public void SelectCell( int row, bool KeepCellRange )
        {
            // With KeepCellRange set and the row already selected, the method returns and any
            // wider existing range is kept. Otherwise it selects a single cell at the current
            // column: a selection at row 3, column 2 with SelectCell(5, false) becomes cell (5,
            // 2).
            if( KeepCellRange )
            {
                // 選択行が同じだったら実施しない
                if( row == c1Grid.Selection.Row ) { return; }
            }

            // セル選択
            CellRange range = new CellRange( row, c1Grid.Selection.Column );
            SelectCellRange(range);
        }

        /// <summary>
        /// Select is called only when at least one of the four range bounds differs, so asking for
        /// the current range again changes nothing.
        /// </summary>
        public void SelectCellRange(CellRange cellrange)
        {
            // 選択行が同じだったら実施しない
            if ((c1Grid.Selection.Row != cellrange.Row) || (c1Grid.Selection.Row2 != cellrange.Row2) || (c1Grid.Selection.Column != cellrange.Column) || (c1Grid.Selection.Column2 != cellrange.Column2))
            {
                // セル選択
                c1Grid.Select(cellrange, true);
            }

        }

        /// <summary>
        /// 指定した行・表示列IDのセルを選択する
        /// </summary>
        /// <param name="row">表示行</param>
        /// <param name="ColId">列ID</param>
        public void SelectCell(int row, int ColID)
        {
            // An ID missing from ColsOrderList gives index -1, which is passed on as the column.
            int ColIndex = GetColIndexFromColID(ColID);
            
            // セル選択
            CellRange range = new CellRange(row, ColIndex);
            SelectCellRange(range);
        }

        /// <summary>
        /// 指定した条件にあう先頭行のセルを選択する
        /// </summary>
        /// <param name="Select">選択条件</param>
        public bool SelectData(Func<IGridData, bool> Select, bool KeepCellRange)
        {
            // Scans rows from the top and selects the first one whose IGridData satisfies the
            // predicate. Rows without an IGridData item are skipped. If nothing matches, the row
            // selection is set to -1 and the current column is kept.
            for (int i = 0; i < c1Grid.Rows.Count; ++i)
            {
                IGridData gData = c1Grid.Rows[i].DataItem as IGridData;

                if (gData == null) { continue; }

                // 指定データなら
                if (Select.Invoke(gData))
                {
                    // いったんすべて解除して、指定した行を選択する
                    SelectCell(i, KeepCellRange);
                    return true;
                }
            }

            // 見つからなかったら、行選択を解除する
            c1Grid.Select(-1, c1Grid.Selection.Column);

            return false;
        }

        /// <summary>
        /// 指定した取得データNoの先頭行のセルを選択する
        /// </summary>
        /// <param name="DataNum">取得データ番号</param>
        public bool SelectNum(uint DataNum, bool KeepCellRange)
        {
            // Same scan as SelectData, with the predicate fixed to DataNum equality. The first row
            // carrying the number wins.
            for(int i=0; i<c1Grid.Rows.Count ; ++i)
            {
                IGridData gData = c1Grid.Rows[i].DataItem as IGridData;

                if (gData == null) { continue; }

                // 指定データ番号なら
                if (gData.DataNum == DataNum)
                {
                    // いったんすべて解除して、指定した行を選択する
                    SelectCell(i, KeepCellRange);
                    return true;
                }
            }

            // 見つからなかったら、行選択を解除する
            c1Grid.Select(-1, c1Grid.Selection.Column);

            return false;
        }

        /// <summary>
        /// 指定した取得データNo・表示列IDのセルを選択する
        /// </summary>
        /// <param name="DataNum">取得データ番号</param>
        public bool SelectNum(uint DataNum, int ColID)
        {
            for (int i = 0; i < c1Grid.Rows.Count; ++i)
            {
                IGridData gData = c1Grid.Rows[i].DataItem as IGridData;

                if (gData == null) { continue; }

                // 指定データ番号なら
                if (gData.DataNum == DataNum)
                {
                    // いったんすべて解除して、指定した行を選択する
                    SelectCell(i, ColID);
                    return true;
                }
            }

            // Unlike the other SelectNum overload, a miss leaves the current selection as it is.
            return false;
        }

        /// <summary>
        /// 選択しているデータを取得する
        /// </summary>
        public Object GetSelectedData()
        {
            return c1Grid.SelectedItem;
        }
		
		/// <summary>
		/// 選択しているデータ番号を取得する
		/// </summary>
		public bool GetSelectedNum( ref uint DataNum )
		{
			// DataNum is set to 0 when nothing is selected or the selected item is not an
			// IGridData, and false is returned.
			IGridData gData = c1Grid.SelectedItem as IGridData;
			
			if( gData == null )
			{
				DataNum = 0;
				return false;
			}
			
			DataNum = gData.DataNum;
			return true;
		}
        /// <summary>
        /// 選択しているデータ番号のリストを取得する
        /// </summary>
        /// <returns></returns>
        public bool GetSelectedNum(ref List<uint> DataNumList)
        {
            // The caller's list is cleared first, so it only ever holds this call's results. An
            // empty selection gives an empty list and true. At the first selected row without an
            // IGridData item, the method returns false and the list keeps the numbers collected
            // before that row.
            DataNumList.Clear();
            var selectedList = c1Grid.Rows.Selected;
            foreach (var gData in selectedList)
            {
                IGridData data = gData.DataItem as IGridData;
                if (data == null)
                { return false; }

                DataNumList.Add(data.DataNum);
            }

            return true;
        }

        /// <summary>
        /// 選択している列IDを取得する
        /// </summary>
        /// <returns></returns>
        public bool GetSelectedColID(ref int colId)
        {
            int colIndex = c1Grid.Selection.Column;
            // colId is left untouched when the selected column index is negative or past the known
            // columns.
            if (colIndex < 0 || colIndex >= ColsOrderList.Count)
            { return false; }

            colId = ColsOrderList[c1Grid.Selection.Column];

            return true;
        }


        /// <summary>
        /// グループ解除
        /// </summary>
        /// <param name="UpdateFlag">表示更新フラグ</param>
        public void ClearGroup(bool UpdateFlag = false)
        {
            GroupList.Clear();

            if (UpdateFlag == true)
            {
                // A redraw passes true as IsFilterClear.
                UpdateDisplay(true);
            }
        }

        /// <summary>
        /// グループ化
        /// </summary>
        /// <param name="colID">列ID</param>
        /// <param name="AddFlag">追加フラグ</param>
        /// <param name="UpdateFlag">表示更新フラグ</param>
        public void SetGroup(int colID, bool AddFlag = false, bool UpdateFlag = false)
        {
            // Without AddFlag the group list is replaced, otherwise extended. From [4],
            // SetGroup(7, true) gives [4, 7], while SetGroup(7) gives [7].
            if (AddFlag == false)
            {
                GroupList.Clear();
            }

            if (GroupList.Contains(colID) == false)
            {
                GroupList.Add(colID);
            }

            if (UpdateFlag == true)
            {
                UpdateDisplay(true);
            }
        }

        /// <summary>
        /// グループ化
        /// </summary>
        /// <param name="colIDList">列IDリスト</param>
        /// <param name="AddFlag">追加フラグ</param>
        /// <param name="UpdateFlag">表示更新フラグ</param>
        public void SetGroup(List<int> colIDList, bool AddFlag = false, bool UpdateFlag = false)
        {
            if (AddFlag == false)
            {
                GroupList.Clear();
            }

            // Each ID goes through the single overload with AddFlag true and UpdateFlag false.
            // Duplicates are therefore dropped, and the display is redrawn at most once, after the
            // loop.
            foreach (int colID in colIDList)
            {
                SetGroup(colID, true, false);
            }

            if (UpdateFlag == true)
            {
                UpdateDisplay(true);
            }
        }
        
        public static UpdateType GetUpdateTypeFromUpdateParam(PAUpdateParam param)
        {
            // CheckLength is returned only when none of the four update flags is set. Any one of
            // them being set yields DataChanged.
            if (!param.IsAppConfigUpdated &&
                !param.IsTestDataUpdated &&
                !param.IsOJudgementIDUpdated &&
                !param.IsLicenseUpdated)
            {
                return UpdateType.CheckLength;
            }

            return UpdateType.DataChanged;
        }
    }
}
