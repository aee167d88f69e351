/*
 * Shows one row per piece in a FlexGrid and keeps its columns and rows in step with the current
 * data selection. The constructor takes callbacks that supply the current selection and the piece
 * sets for a selection, and each row is a PieceGridData built from one PieceDataSet. Column IDs
 * begin with the fixed eColID values, followed by generated count and ratio columns for each code
 * of the piece judgment and of the output judgment. InitializeColIDList numbers these columns and
 * InitializeColData defines them. UpdateData either rebuilds all rows or updates the existing rows
 * in place on a background task, and UpdateDynamicColsVisible shows only the judgment columns that
 * fit the loaded data and configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using C1.WPF.FlexGrid;
using PAData;
using PAUIModule.DataGrid;
using static PAUIModule.DataGrid.GridDef;

namespace PAUIModule.DataBrowser.GridBrowserItem
{
    public class PieceGridManager : GridManagerBase
    {
        /// <summary>
        /// Column group IDs. InitializeColIDList numbers one more group for each judge type and
        /// code after these, starting at the count of this enum.
        /// </summary>
        public enum eColGrID
        {
            PASS,
            FAIL,
        }

        /// <summary>
        /// Fixed column IDs. The number of members is where the dynamic column IDs begin, so adding
        /// a member here shifts every dynamic ID.
        /// </summary>
        public enum eColID
        {
            PieceNum_Abs,

            PieceNum_Rel,

            AssignedBlockNum,

            Judgement,
            OJudgment,

            ResultID,
            ResultNum,

            SheetSetID,

            MachineID,

            AssignedPieceClassNum,

            CustomDataCount,
            UnitNum,
            PieceName,
            PieceType,
        }

        /// <summary>
        /// The column IDs as the piece result and statistics lists name them; each is the eColID
        /// of its column.
        /// </summary>
        public enum eColID_Cla
        {
            PieceNum_Abs = (int)eColID.PieceNum_Abs,
            PieceNum_Rel = (int)eColID.PieceNum_Rel,
            PieceClassNum = (int)eColID.AssignedPieceClassNum,
            BlockNum = (int)eColID.AssignedBlockNum,
            StatRangeIDNum = (int)eColID.SheetSetID,
            CustomDataCount = (int)eColID.CustomDataCount,
            UnitNum = (int)eColID.UnitNum,
            PieceName = (int)eColID.PieceName,
            PieceType = (int)eColID.PieceType,
        }

        /// <summary>
        /// The two judgment kinds that get a generated column pair for each code: the piece
        /// judgment, shown by eJudge name, and the output judgment, shown by code number or
        /// configured name.
        /// </summary>
        public enum eColID_DyJudge
        {
            PieceJudge,
            PieceOJudge,
        }

        /// <summary>
        /// Num must stay before Ratio. InitializeColIDList gives each Ratio column the ID after its
        /// Num column, and InitializeColData makes the Ratio column sort by ID i - 1.
        /// </summary>
        public enum eColID_DyDisp
        {
            Num,
            Ratio,
        }



        /// <summary>
        /// Describes one generated column: the judgment and code it counts, whether it shows the
        /// count or the ratio, its grid parameter and its column ID.
        /// </summary>
        private class JudgeGrpSet
        {
            public eColID_DyJudge JudgeType;
            public int JudgeCode;
            public eColID_DyDisp DispType;
            public GridJudgeCountColParam JudgeCountColParam;
            public int ColID;
        }



        /// <summary>
        /// Passed to every PieceGridData that is built or updated here.
        /// </summary>
        private enOrderType m_OrderType;

        /// <summary>
        /// Switches for whole groups of generated columns. UpdateDynamicColsVisible reads them, so
        /// a change takes effect at its next run.
        /// </summary>
        public bool PieceJudgeCountDisp { get; set; } = true;
        public bool PieceOJudgeCountDisp { get; set; } = true;





        /// <summary>
        /// Returns the pieces for a selection. It is called again on every update, up to twice per
        /// UpdateData call: once for the length check and once for the rebuild or background pass.
        /// </summary>
        public Func<DataSelectParameter.Select, IEnumerable<PieceDataSet>> FuncSetPieceDataSet { get; set; }
        /// <summary>
        /// Returns the current selection. A null result makes GetGridDataList return no rows and
        /// UpdateData return false.
        /// </summary>
        public Func<NowSelectedData> FuncSetNowSelectData { get; set; }

        /// <summary>
        /// Read through the shared view model on each access, so it reflects whatever data is
        /// loaded at that moment.
        /// </summary>
        public PAData.MainData MainData { get { return Common.ViewModelBase.MainData; } }

        /// <summary>
        /// Maps each generated column ID to its description. Fixed IDs are absent, which is how
        /// GetJudgeCountColParam tells the two kinds apart.
        /// </summary>
        private Dictionary<int, JudgeGrpSet> m_DynamicColIDDict = new Dictionary<int, JudgeGrpSet>();



        /// <summary>
        /// funcSetPieceDataSet must be non-null, or the constructor throws ArgumentException.
        /// GetGridDataList and UpdateData call funcSetNowSelectData without a null check, so it
        /// must be set as well. funcSelectDataNum may be null, since it is only called through
        /// ?.Invoke after a background update.
        /// </summary>
        public PieceGridManager(enOrderType OrderType, Func<DataSelectParameter.Select, IEnumerable<PieceDataSet>> funcSetPieceDataSet, Func<NowSelectedData> funcSetNowSelectData, Action funcSelectDataNum)
        {
            InitializeColIDList();

            if (funcSetPieceDataSet == null)
            {
                throw new ArgumentException();
            }

            FuncSetPieceDataSet = funcSetPieceDataSet;
            FuncSetNowSelectData = funcSetNowSelectData;

            FuncSelectDataNum = funcSelectDataNum;

            m_OrderType = OrderType;
        }


        /// <summary>
        /// This builds the column ID space: first the fixed eColID values, then dynamic columns
        /// numbered on from there. There is one dynamic column for each judge type, each code from
        /// 0 to MAX_JUDGE_CODE_VALUE, and each display type. With 14 fixed IDs and codes 0..3,
        /// PieceJudge code 0 gets Num 14 and Ratio 15, and code 1 gets 16 and 17.
        /// </summary>
        private void InitializeColIDList()
        {
            foreach (var e in Enum.GetValues(typeof(eColID)))
            {
                eColID ColID = (eColID)e;
                ColIDList.Add((int)ColID);
            }
            foreach (var e in Enum.GetValues(typeof(eColGrID)))
            {
                eColGrID ColGrID = (eColGrID)e;
                ColGrpIDList.Add((int)ColGrID);
            }

            // Dynamic IDs and groups continue from the current list sizes, so they never collide
            // with the fixed values.
            int CurColID = ColIDList.Count();
            int CurGrpID = ColGrpIDList.Count();

            // The loops nest judge type, then code, then display type, so the Num and Ratio
            // columns of one code always get adjacent IDs.
            foreach (var Judge in Enum.GetValues(typeof(eColID_DyJudge)))
            {
                // The upper bound is inclusive, so each judge type gets MAX_JUDGE_CODE_VALUE + 1
                // codes.
                for (int i = 0; i <= MAX_JUDGE_CODE_VALUE; i++)
                {
                    foreach (var DisType in Enum.GetValues(typeof(eColID_DyDisp)))
                    {
                        ColIDList.Add(CurColID);
                        JudgeGrpSet NewSet = new JudgeGrpSet();
                        NewSet.JudgeType = (eColID_DyJudge)Judge;
                        NewSet.JudgeCode = i;
                        NewSet.DispType = (eColID_DyDisp)DisType;
                        NewSet.ColID = CurColID;

                        GridJudgeCountColParam.enGridColType SetGridColType;
                        switch (NewSet.JudgeType)
                        {
                            case eColID_DyJudge.PieceJudge:
                                SetGridColType = NewSet.DispType == eColID_DyDisp.Num ?
                                               GridJudgeCountColParam.enGridColType.Piece_Judge_Count :
                                               GridJudgeCountColParam.enGridColType.Piece_Judge_Ratio;
                                break;
                            case eColID_DyJudge.PieceOJudge:
                                SetGridColType = NewSet.DispType == eColID_DyDisp.Num ?
                                                 GridJudgeCountColParam.enGridColType.Piece_OJudge_Count :
                                                 GridJudgeCountColParam.enGridColType.Piece_OJudge_Ratio;
                                break;
                            // Unreachable while eColID_DyJudge has only these two members.
                            default:
                                throw new ArgumentException();
                        }

                        NewSet.JudgeCountColParam = new GridJudgeCountColParam();
                        // The code is cast to byte, and the conversion is unchecked, so a code
                        // above 255 would wrap around.
                        NewSet.JudgeCountColParam.RegJudgeCountColParam(SetGridColType, (byte)NewSet.JudgeCode);

                        m_DynamicColIDDict.Add(CurColID, NewSet);

                        CurColID++;
                    }

                    // One group for each judge type and code, holding that code's Num and Ratio
                    // columns.
                    ColGrpIDList.Add(CurGrpID);
                    CurGrpID++;
                }
            }
        }


        protected override int FixedRowNum { get { return 2; } }

        /// <summary>
        /// Builds the initial row list. With no current selection it returns an empty list and does
        /// not call the piece callback.
        /// </summary>
        protected override List<object> GetGridDataList()
        {
            NowSelectedData Selected = FuncSetNowSelectData();
            if (Selected == null)
            {
                return new List<object>();
            }
            return FuncSetPieceDataSet(Selected.NowSelected).Select((e) => { return new PieceGridData(m_OrderType, e, MainData); }).ToList<object>();
        }

        /// <summary>
        /// Returns false only when there is no selection. CheckLength is true when the rows must be
        /// rebuilt: always for DataChanged and unknown types, never for UpdateDispOnly, and for
        /// CheckLength only when the row count differs from the piece count. The rows are rebuilt
        /// at once when CheckLength is true or the grid has no rows yet. Otherwise they are updated
        /// in place on a background task, and true returns before that task finishes.
        /// </summary>
        public override bool UpdateData(ManagerBase.UpdateType UpType)
        {
            NowSelectedData Selected = FuncSetNowSelectData();
            if (Selected == null)
            {
                return false;
            }
            bool CheckLength = true;
            bool DataChange = false;
            switch (UpType)
            {
                case ManagerBase.UpdateType.CheckLength:
                    // Example: 120 rows shown but 118 pieces now selected gives true, so the sort
                    // is reset and the rows are rebuilt below. Equal counts keep the in-place
                    // path.
                    CheckLength = GridItemSource.Count() != FuncSetPieceDataSet(Selected.NowSelected).Count();
                    if (CheckLength)
                    {
                        ResetSort(false);
                    }
                    break;
                case ManagerBase.UpdateType.UpdateDispOnly:
                    CheckLength = false;
                    break;
                // default is grouped with DataChanged, so any other update type is handled as a
                // full data change.
                default:
                case ManagerBase.UpdateType.DataChanged:
                    CheckLength = true;
                    DataChange = true;
                    ResetSort(false);
                    break;
            }

            // FilterHiddenList is refreshed before either path, since the background pass below
            // reads it to hide rows.
            UpdateFilterHiddenList();
            if (GridItemSource != null && GridItemSource.Any() && !CheckLength)
            {
                // Column visibility is settled first, so GetVisibledPropName returns the
                // properties of the columns that will show.
                UpdateDynamicColsVisible();
                HashSet<string> PropName = GetVisibledPropName();
                // Every call queues its selection. The background task takes only the last entry
                // and clears the queue, so a burst of calls applies the newest selection once, and
                // the other tasks find the queue empty and return.
                lock (SelectParamList)
                {
                    SelectParamList.Add(Selected.NowSelected);
                }
                Task.Run(() =>
                {
                    // When a selection is pending, setting the flag tells a run that is already
                    // inside the loops below to stop. It is cleared again only after this run holds
                    // UpdateLockObj, so the run waiting for the lock is the one that goes on.
                    lock (SelectParamList)
                    {
                        if (SelectParamList.Count == 0)
                        {
                            return;
                        }
                        UpdateCancel = true;
                    }
                    DataSelectParameter.Select UpdateData;
                    lock (UpdateLockObj)
                    {
                        lock (SelectParamList)
                        {
                            if (SelectParamList.Count == 0)
                            {
                                return;
                            }
                            UpdateData = SelectParamList.Last();
                            SelectParamList.Clear();
                        }
                        UpdateCancel = false;
                        HashSet<int> HiddenRows = new HashSet<int>();
                        // Keys each piece by the DataNum its grid row would have. DataNum must be
                        // unique within the set, because ToDictionary throws on a repeated key.
                        Dictionary<uint, PieceDataSet> PieceDataSetDict = FuncSetPieceDataSet(UpdateData).Select((e) => { return new { DataNum = new PieceGridData(m_OrderType, e, MainData).DataNum, DataSet = e }; }).ToDictionary((e) => { return e.DataNum; }, (e) => { return e.DataSet; });
                        lock (GridItemSourceLockObj)
                        {
                            // OrderNumDict is copied while the row lock is held, so the map is
                            // read as one state. It gives each row index the DataNum shown in that
                            // row.
                            Dictionary<int, uint> GridIdx2DataNum = new Dictionary<int, uint>(OrderNumDict);
                            // With no order map, row i takes the i-th key of PieceDataSetDict, in
                            // the order the dictionary enumerates them.
                            if (!GridIdx2DataNum.Any())
                            {
                                GridIdx2DataNum = PieceDataSetDict.Keys.Select((e, i) => { return new { Idx = i, Elem = e }; }).ToDictionary((e) => { return e.Idx; }, (e) => { return e.Elem; });
                            }
                            // The row index i serves both GridItemSource and the grid rows below,
                            // so HiddenRows holds grid row indices. A row whose DataNum is not in
                            // the new set keeps its old values.
                            for (int i = 0; i < GridItemSource.Count; i++)
                            {
                                if (UpdateCancel)
                                {
                                    return;
                                }
                                PieceGridData CurData = GridItemSource[i] as PieceGridData;
                                uint CurDataNum = GridIdx2DataNum[i];
                                if (FilterHiddenList.Contains(CurDataNum))
                                {
                                    HiddenRows.Add(i);
                                }
                                if (PieceDataSetDict.ContainsKey(CurDataNum))
                                {
                                    CurData.Update(m_OrderType, PieceDataSetDict[CurDataNum], MainData);
                                }
                            }
                        }
                        // Invoke runs this on the UI thread and blocks the task until it is done.
                        // UpdateLockObj therefore stays held for the whole UI pass, and no second
                        // pass can overlap it.
                        c1Grid.Dispatcher.Invoke(() =>
                        {
                            // DeferNotifications batches the row changes. Leaving the block
                            // through the cancel return below still ends the deferral, because of
                            // the using.
                            using (c1Grid.Rows.DeferNotifications())
                            {
                                for (int i = 0; i < c1Grid.Rows.Count(); i++)
                                {
                                    bool NewVisKeyValue = !HiddenRows.Contains(i);
                                    // Visible is written only when it changes, so unchanged rows
                                    // raise no change.
                                    if (c1Grid.Rows[i].Visible != NewVisKeyValue)
                                    {
                                        c1Grid.Rows[i].Visible = NewVisKeyValue;
                                    }
                                }
                                // Only the properties bound to visible columns are refreshed on
                                // each row.
                                foreach (var e in GridItemSource)
                                {
                                    if (UpdateCancel)
                                    {
                                        return;
                                    }
                                    (e as PieceGridData).Refresh(PropName);
                                }
                                c1Grid.Invalidate(false);
                                // Runs after the refresh, so the callback sees the updated rows.
                                FuncSelectDataNum?.Invoke();
                            }
                        });
                    }
                });
                return true;
            }
            else 
            {
                // Stops any background pass that is still running before the rows are replaced.
                UpdateCancel = true;
                lock (GridItemSourceLockObj)
                {
                    GridItemSource.Clear();
                    // Every row is replaced by a new PieceGridData for the current selection.
                    GridItemSource.AddRange(FuncSetPieceDataSet(Selected.NowSelected).Select((e) => { return new PieceGridData(m_OrderType, e, MainData); }).ToList());
                }
                UpdateDynamicColsVisible();
                // DataChange is true only for DataChanged or an unrecognised update type, not when
                // a length mismatch forced the rebuild.
                UpdateDisplay(DataChange);
            }
            return true;
        }


        /// <summary>
        /// Must run after InitializeColIDList, since it walks ColIDList and m_DynamicColIDDict.
        /// Each generated column also registers its own property on PieceGridData here.
        /// </summary>
        protected override void InitializeColData()
        {
            ColDefDict.Clear();
            eColID ColID;
            ColInfoData Define;
            ColID = eColID.PieceNum_Abs;
            // Each fixed column follows the same steps: bound property name, width, header text,
            // alignment and filter kind, then it is added under its eColID.
            Define = new ColInfoData("PieceNum_Abs");
            Define.SetWidth_Num(7);
            Define.SetHeader(PAUIModule.Properties.Resources.StepDataGrid_Header_PieceNo);
            Define.HorizAlignment = HorizontalAlignment.Right;
            Define.Filter = enFilterWindowType.ValuesAndConditionNum;
            ColDefDict.Add((int)ColID, Define);

            ColID = eColID.PieceNum_Rel;
            Define = new ColInfoData("PieceNum_Rel");
            Define.SetWidth_Num(7);
            Define.SetHeader(PAUIModule.Properties.Resources.StepDataGrid_Header_PieceNo_Rel);
            Define.HorizAlignment = HorizontalAlignment.Right;
            Define.Filter = enFilterWindowType.ValuesAndConditionNum;
            ColDefDict.Add((int)ColID, Define);

            ColID = eColID.AssignedPieceClassNum;
            // The AssignedPieceClassNum column binds to the PieceClassNum property, as
            // eColID_Cla.PieceClassNum does.
            Define = new ColInfoData("PieceClassNum");
            Define.SetWidth_Num(7);
            Define.SetHeader(PAUIModule.Properties.Resources.StepDataGrid_Header_PieceNo_PcRel);
            Define.HorizAlignment = HorizontalAlignment.Right;
            Define.Filter = enFilterWindowType.ValuesAndConditionNum;
            ColDefDict.Add((int)ColID, Define);

            ColID = eColID.AssignedBlockNum;
            Define = new ColInfoData("AssignedBlockNum");
            Define.SetWidth_Num(7);
            Define.SetHeader(PAUIModule.Properties.Resources.StepDataGrid_Header_BlockNo);
            Define.HorizAlignment = HorizontalAlignment.Right;
            Define.Filter = enFilterWindowType.ValuesAndConditionNum;
            ColDefDict.Add((int)ColID, Define);

            ColID = eColID.Judgement;
            Define = new ColInfoData(nameof(PieceGridData.JudgementStr));
            Define.SetWidth_Judge();
            Define.SetHeader(PAUIModule.Properties.Resources.PieceDataGrid_Header_Judgement);
            Define.HorizAlignment = HorizontalAlignment.Center;
            Define.Filter = enFilterWindowType.Values;
            ColDefDict.Add((int)ColID, Define);

            ColID = eColID.OJudgment;
            Define = new ColInfoData(nameof(PieceGridData.OJudgmentStr));
            Define.SetWidth_Judge();
            Define.SetHeader(PAUIModule.Properties.Resources.StepDataGrid_Header_OJudgment);
            Define.HorizAlignment = HorizontalAlignment.Center;
            Define.Filter = enFilterWindowType.Values;
            ColDefDict.Add((int)ColID, Define);

            ColID = eColID.ResultID;
            Define = new ColInfoData("ResultID");
            Define.SetWidth_Num(10);
            Define.SetHeader(PAUIModule.Properties.Resources.PieceDataGrid_Header_ResultID);
            Define.HorizAlignment = HorizontalAlignment.Right;
            Define.Filter = enFilterWindowType.ValuesAndConditionNum;
            ColDefDict.Add((int)ColID, Define);

            ColID = eColID.ResultNum;
            Define = new ColInfoData("ResultNum");
            Define.SetWidth_Num(10);
            Define.SetHeader(PAUIModule.Properties.Resources.PieceDataGrid_Header_ResultNum);
            Define.HorizAlignment = HorizontalAlignment.Right;
            Define.Filter = enFilterWindowType.ValuesAndConditionNum;
            ColDefDict.Add((int)ColID, Define);

            ColID = eColID.SheetSetID;
            Define = new ColInfoData(nameof(PieceGridData.SheetSetID));
            Define.SetWidth_SheetSetID();
            Define.SetHeader(PAUIModule.Properties.Resources.StepDataGrid_Header_ResultGroup);
            Define.HorizAlignment = HorizontalAlignment.Left;
            Define.Filter = enFilterWindowType.Values;
            ColDefDict.Add((int)ColID, Define);


            ColID = eColID.MachineID;
            Define = new ColInfoData(nameof(PieceGridData.MachineID));
            Define.SetWidh_HalfAlphameric(8);
            Define.Filter = enFilterWindowType.Values;
            Define.SetHeader(PAUIModule.Properties.Resources.StepDataGrid_Header_MachineID);
            Define.HorizAlignment = HorizontalAlignment.Left;
            Define.Filter = enFilterWindowType.Values;
            ColDefDict.Add((int)ColID, Define);

            // The running row number of the list.
            AddColInfo((int)eColID.CustomDataCount, nameof(PieceGridData.DataNum), "No.", HorizontalAlignment.Right, enFilterWindowType.ValuesAndConditionNum).SetWidth_Num(6);

            // The piece inside its block: the unit that block statistics are pooled by.
            AddColInfo((int)eColID.UnitNum, (int)eColID.PieceNum_Rel, "Unit");

            AddColInfo((int)eColID.PieceName, nameof(PieceGridData.PieceName), "Name", HorizontalAlignment.Left, enFilterWindowType.Values).SetWidh_HalfAlphameric(6);

            // The piece class is the type (model) of the piece.
            AddColInfo((int)eColID.PieceType, (int)eColID.AssignedPieceClassNum, "Type");

            // Walks ColIDList rather than the dictionary, so the generated columns are defined in
            // ID order. Fixed IDs are skipped here.
            foreach (int i in ColIDList)
            {
                if (m_DynamicColIDDict.ContainsKey(i))
                {
                    string PropName;
                    GridJudgeCountColParam Param = m_DynamicColIDDict[i].JudgeCountColParam;
                    // Registers a property on PieceGridData for this parameter and returns the
                    // name the column binds to.
                    PieceGridData.RegDynamicProp(Param, out PropName);

                    Define = new ColInfoData(PropName);
                    // Every generated column is placed under the PASS header group.
                    eColGrID ColGrID = eColGrID.PASS;
                    string CommonHeader = "";
                    string SpecificHeader = "";
                    switch (Param.GridColType)
                    {
                        case GridJudgeCountColParam.enGridColType.Piece_Judge_Count:
                            ColGrID = eColGrID.PASS;
                            Define.SetWidth_Num(10);
                            CommonHeader = PAUIModule.Properties.Resources.DataDefine_Piece_Judg;
                            if (Param.CodeDefined)
                            {
                                // Piece judgment codes are shown by their eJudge name.
                                SpecificHeader = DataDefine.GetStringFromJudg((eJudge)Param.Code);
                            }
                            break;
                        case GridJudgeCountColParam.enGridColType.Piece_Judge_Ratio:
                            string RefBind;
                            // A ratio column also gets a reference property name, stored as
                            // RefDataName.
                            PieceGridData.RegDynamicPropRefBind(Param, out RefBind);
                            Define.RefDataName = RefBind;
                            ColGrID = eColGrID.PASS;
                            Define.SetWidth_Num(7);
                            // i - 1 is the Num column of the same judgment and code, because
                            // InitializeColIDList adds Num just before Ratio. For example, Ratio
                            // 15 sorts by Count 14.
                            Define.SortParents = i - 1;
                            CommonHeader = PAUIModule.Properties.Resources.DataDefine_Piece_Judg;
                            if (Param.CodeDefined)
                            {
                                SpecificHeader = DataDefine.GetStringFromJudg((eJudge)Param.Code);
                            }
                            break;
                        case GridJudgeCountColParam.enGridColType.Piece_OJudge_Count:
                            ColGrID = eColGrID.PASS;
                            Define.SetWidth_Num(10);
                            CommonHeader = PAUIModule.Properties.Resources.DataDefine_Piece_OJudg;
                            if (Param.CodeDefined)
                            {
                                // Output judgment codes start with the code number as their
                                // header. UpdateDynamicColsVisible later sets the configured name
                                // for known codes.
                                SpecificHeader = Param.Code.ToString();
                            }
                            break;
                        case GridJudgeCountColParam.enGridColType.Piece_OJudge_Ratio:
                            PieceGridData.RegDynamicPropRefBind(Param, out RefBind);
                            Define.RefDataName = RefBind;
                            ColGrID = eColGrID.PASS;
                            Define.SetWidth_Num(7);
                            Define.SortParents = i - 1;
                            CommonHeader = PAUIModule.Properties.Resources.DataDefine_Piece_OJudg;
                            if (Param.CodeDefined)
                            {
                                SpecificHeader = Param.Code.ToString();
                            }
                            break;
                        // A column type outside these four gets no definition.
                        default:
                            continue;
                    }
                    // Columns for undefined codes start hidden. UpdateDynamicColsVisible decides
                    // their visibility later.
                    Define.Visible = Param.CodeDefined;
                    Define.SetHeader((int)ColGrID, CommonHeader, SpecificHeader);
                    Define.HorizAlignment = HorizontalAlignment.Right;
                    // Generated columns have no filter window.
                    Define.Filter = enFilterWindowType.None;
                    ColDefDict.Add(i, Define);
                }
            }
        }



        /// <summary>
        /// Returns null for fixed column IDs, and callers use that to skip them.
        /// </summary>
        private GridJudgeCountColParam GetJudgeCountColParam(int colID)
        {
            GridJudgeCountColParam Param = null;

            if (m_DynamicColIDDict.ContainsKey(colID))
            {
                Param = m_DynamicColIDDict[colID].JudgeCountColParam;
            }

            return Param;
        }


        /// <summary>
        /// Places every generated column of DyCol right after InsertCol. If InsertCol is not in
        /// ColsOrderList, IndexOf gives -1 and the place becomes 0, the front. The IDs are reversed
        /// and each is put at the same place. If SetColsOrder inserts there and shifts later
        /// columns right, the last one placed comes first, so they end in the dictionary's order.
        /// </summary>
        public void ChangeDynamicColsOrder(eColID InsertCol, eColID_DyJudge DyCol)
        {
            int ChangePlace = ColsOrderList.IndexOf((int)InsertCol) + 1;
            var Targets = m_DynamicColIDDict.Values.Where((e) => { return e.JudgeType == DyCol; }).Select((e) => { return e.ColID; }).Reverse();

            foreach (int colID in Targets)
            {
                SetColsOrder(colID, ChangePlace);
            }
        }

        /// <summary>
        /// Moves every generated column of DyCol to the last index in turn. If SetColsOrder places
        /// a column at that index, each move pushes the previous one left, so they end in the
        /// dictionary's order without the reverse that ChangeDynamicColsOrder needs.
        /// </summary>
        public void ChangeDynamicColsOrder_Last(eColID_DyJudge DyCol)
        {
            int ChangePlace = ColsOrderList.Count() - 1;
            var Targets = m_DynamicColIDDict.Values.Where((e) => { return e.JudgeType == DyCol; }).Select((e) => { return e.ColID; });

            foreach (int colID in Targets)
            {
                SetColsOrder(colID, ChangePlace);
            }
        }

        /// <summary>
        /// A generated column shows only when its code is defined and its group switch is on. Piece
        /// judgment columns show for OK and NG, and for any judgment present in the front or back
        /// data set. Output judgment columns show only for codes configured in
        /// PieceOutputJudgmentID, and they take the configured name as their header.
        /// </summary>
        public void UpdateDynamicColsVisible()
        {
            bool ColInfoChanged = false;
            // The configured output judgment indices, collected once before the loop.
            HashSet<int> KnownCodeIndex = new HashSet<int>(MainData.DataConfig.OJudgementID.PieceOutputJudgmentID.GetAllIndex());
            foreach (int colID in ColIDList)
            {
                GridJudgeCountColParam Param = GetJudgeCountColParam(colID);
                if (Param != null)
                {
                    // Starts hidden, so a column whose switch is off or whose code is undefined
                    // ends up hidden.
                    bool NewVisibleStatus = false;
                    if (Param.CodeDefined)
                    {
                        switch (Param.GridColType)
                        {
                            case GridJudgeCountColParam.enGridColType.Piece_Judge_Count:
                            case GridJudgeCountColParam.enGridColType.Piece_Judge_Ratio:
                                if (PieceJudgeCountDisp)
                                {
                                    eJudge CheckJudge = (eJudge)Param.Code;
                                    NewVisibleStatus |= CheckJudge == eJudge.OK;
                                    NewVisibleStatus |= CheckJudge == eJudge.NG;
                                    NewVisibleStatus |= MainData.DataSet_Front.ExistJudgments.PieceJudgment.Contains(CheckJudge);
                                    NewVisibleStatus |= MainData.DataSet_Back.ExistJudgments.PieceJudgment.Contains(CheckJudge);
                                }
                                break;
                            case GridJudgeCountColParam.enGridColType.Piece_OJudge_Count:
                            case GridJudgeCountColParam.enGridColType.Piece_OJudge_Ratio:
                                if (PieceOJudgeCountDisp)
                                {
                                    if (KnownCodeIndex.Contains(Param.Code))
                                    {
                                        NewVisibleStatus = true;
                                        // Looks up the configured element for the code, with an
                                        // empty default, and turns it into the header name.
                                        string Name = DataDefine.GetStringFromJudg(MainData.DataConfig.OJudgementID.PieceOutputJudgmentID.GetElement((int)Param.Code, ""));
                                        ColDefDict[colID].SetHeader2(Name);
                                        // Set for every visible output judgment column, whether or
                                        // not its name changed.
                                        ColInfoChanged = true;
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    ColDefDict[colID].Visible = NewVisibleStatus;
                }
            }

            // The header refresh runs once after the loop, not once per column.
            if (ColInfoChanged)
            {
                UpdateColsHeader();
            }
        }
    }
}
