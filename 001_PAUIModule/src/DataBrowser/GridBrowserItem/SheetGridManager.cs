#region using

using C1.WPF.FlexGrid;
using C1.WPF.FlexGridFilter;
using PAData;
using PAUIModule.Common;
using PAUIModule.DataBrowser.GridBrowserItem;
using PAUIModule.DataGrid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;

#endregion using

namespace PAUIModule.DataBrowser.GridBrowserItem
{
    public class SheetGridManager : GridManagerBase
    {
        #region コンストラクタ

        public SheetGridManager(GridDef.enOrderType OrderType,
                                                                                Func<DataSelectParameter.Select, IEnumerable<SheetDataSet>> funcSetSheetDataSet,
                                                                                Func<NowSelectedData> funcSetNowSelectData,
                                                                                Action funcSelectDataNum)
            : base()
        {
            //ColID列初期化
            InitializeColIDList();

            //メンバー変数の代入
            if (funcSetSheetDataSet == null) throw new ArgumentException();
            FuncSetSheetDataSet = funcSetSheetDataSet;
            FuncSetNowSelectData = funcSetNowSelectData;
            FuncSelectDataNum = funcSelectDataNum;
            m_OrderType = OrderType;
        }

        //ColIDリスト初期化
        private void InitializeColIDList()
        {
            //固定列
            foreach (eColID _FixedColID in Enum.GetValues(typeof(eColID)))
            {
                ColIDList.Add((int)_FixedColID);
            }
            foreach (eColGrID _FixedColGrID in Enum.GetValues(typeof(eColGrID)))
            {
                ColGrpIDList.Add((int)_FixedColGrID);
            }

            //動的列の開始番号
            int _NextColID = ColIDList.Count();
            int _NextGrpID = ColGrpIDList.Count();

            //動的列 判定タイプ×判定コード×表示タイプ
            foreach (eColID_DyJudge _JudgeType in Enum.GetValues(typeof(eColID_DyJudge)))
            {
                for (int _Code = 0; _Code <= MAX_JUDGE_CODE_VALUE; _Code++)
                {
                    foreach (eColID_DyDisp _DispType in Enum.GetValues(typeof(eColID_DyDisp)))
                    {
                        ColIDList.Add(_NextColID);

                        JudgeGrpSet _JudgeGrpSet = new JudgeGrpSet();
                        _JudgeGrpSet.JudgeType = _JudgeType;
                        _JudgeGrpSet.JudgeCode = _Code;
                        _JudgeGrpSet.DispType = _DispType;
                        _JudgeGrpSet.ColID = _NextColID;

                        //列タイプ決定
                        GridJudgeCountColParam.enGridColType _ColType;
                        switch (_JudgeGrpSet.JudgeType)
                        {
                            case eColID_DyJudge.PieceJudge:
                                _ColType = _JudgeGrpSet.DispType == eColID_DyDisp.Num
                                    ? GridJudgeCountColParam.enGridColType.Piece_Judge_Count
                                    : GridJudgeCountColParam.enGridColType.Piece_Judge_Ratio;
                                break;
                            case eColID_DyJudge.PieceOJudge:
                                _ColType = _JudgeGrpSet.DispType == eColID_DyDisp.Num
                                    ? GridJudgeCountColParam.enGridColType.Piece_OJudge_Count
                                    : GridJudgeCountColParam.enGridColType.Piece_OJudge_Ratio;
                                break;
                            case eColID_DyJudge.SheetJudge:
                                _ColType = _JudgeGrpSet.DispType == eColID_DyDisp.Num
                                    ? GridJudgeCountColParam.enGridColType.Sheet_Judge_Count
                                    : GridJudgeCountColParam.enGridColType.Sheet_Judge_Ratio;
                                break;
                            case eColID_DyJudge.SheetOJudge:
                                _ColType = _JudgeGrpSet.DispType == eColID_DyDisp.Num
                                    ? GridJudgeCountColParam.enGridColType.Sheet_OJudge_Count
                                    : GridJudgeCountColParam.enGridColType.Sheet_OJudge_Ratio;
                                break;
                            default:
                                throw new ArgumentException();
                        }
                        _JudgeGrpSet.JudgeCountColParam = new GridJudgeCountColParam();
                        _JudgeGrpSet.JudgeCountColParam.RegJudgeCountColParam(_ColType, (byte)_JudgeGrpSet.JudgeCode);

                        m_DynamicColIDDict.Add(_NextColID, _JudgeGrpSet);
                        _NextColID++;
                    }
                    ColGrpIDList.Add(_NextGrpID);
                    _NextGrpID++;
                }
            }
        }


        #endregion

        #region DynamicCol関連

        //判定に紐づくグループ定義
        private class JudgeGrpSet
        {
            public eColID_DyJudge JudgeType;            //判定タイプ
            public int JudgeCode;                       //判定コード
            public eColID_DyDisp DispType;              //表示タイプ
            public GridJudgeCountColParam JudgeCountColParam;   //列パラメータ
            public int ColID;                           //ColID
        }

        //ColIDマッピングリスト 格納用
        private Dictionary<int, JudgeGrpSet> m_DynamicColIDDict = new Dictionary<int, JudgeGrpSet>();

        public bool PieceJudgeCountDisp { set; get; } = true;
        public bool PieceOJudgeCountDisp { set; get; } = true;
        public bool SheetJudgeCountDisp { set; get; } = true;
        public bool SheetOJudgeCountDisp { set; get; } = true;

        #endregion DynamicCol関連

        #region props

        private GridDef.enOrderType m_OrderType;

        public Func<DataSelectParameter.Select, IEnumerable<SheetDataSet>> FuncSetSheetDataSet { get; set; }

        public Func<NowSelectedData> FuncSetNowSelectData { get; set; }

        public MainData MainData { get { return ViewModelBase.MainData; } }

        #endregion props

        #region Colid

        protected override int FixedRowNum { get { return 2; } }


        public enum eColGrID
        {
            DateTime
        }



        public enum eColID
        {
            ResultID,
            ResultNum,
            StatRangeID,
            Judgement,
            OJudegment,
            TestStart,
            TestEnd,
            MachineID,
            TotalCount,
            Stage,
            Shot,
            ElapsedTime,
            UseDevice,
            Layer
        }



        #endregion Colid

        #region override

        protected override List<object> GetGridDataList()
        {
            NowSelectedData _NowSelectedData = FuncSetNowSelectData();
            if (_NowSelectedData == null) return new List<object>();
            var _List = FuncSetSheetDataSet(_NowSelectedData.NowSelected);

            return _List.Select(e => new SheetGridData(m_OrderType, e, this.MainData)).ToList<object>();
        }

        public override bool UpdateData(UpdateType UpType)
        {
            //現在の表示データを取得
            NowSelectedData _NowSelectedData = FuncSetNowSelectData();
            if(_NowSelectedData == null) return false;

            bool DataChanged = true;
            bool ResetFocus = false;
            switch (UpType)
            {
                case UpdateType.CheckLength:
                    DataChanged = !(this.GridItemSource.Count().Equals(FuncSetSheetDataSet(_NowSelectedData.NowSelected).Count()));
                    if (DataChanged)
                    {
                        ResetSort(false);
                    }
                    break;
                case UpdateType.UpdateDispOnly:
                    DataChanged = false;
                    break;
                case UpdateType.DataChanged:
                default:
                    DataChanged = true;
                    ResetFocus = true;
                    ResetSort(false);
                    break;
            }
            //フィルタ処理
            UpdateFilterHiddenList();

            //更新状態に応じたデータ取得、表示更新処理
            if (GridItemSource != null 
                && GridItemSource.Count() > 0
                && (DataChanged == false))
            {
                //列の表示/非表示を制御
                UpdateDynamicColsVisible();

                //列ごとの更新プロパティ名取得
                HashSet<string> PropName = GetVisibledPropName();

                //選択データパラメータ登録
                lock (SelectParamList) { SelectParamList.Add(_NowSelectedData.NowSelected); }

                //データ取得、表示更新処理
                Task.Run(() =>
                {
                    //選択データパラメータが残っている場合のみ、データの更新中止指示フラグを成立させる
                    lock (SelectParamList)
                    {
                        if (SelectParamList.Count == 0) return;
                        UpdateCancel = true;
                    }

                    //トークンロック
                    DataSelectParameter.Select _SelectParam;
                    lock (UpdateLockObj)
                    {
                        //データ更新に使用するデータパラメータ取得
                        lock (SelectParamList)
                        {
                            if (SelectParamList.Count == 0) return;
                            _SelectParam = SelectParamList.Last();
                            SelectParamList.Clear();
                        }

                        //データの更新中止指示フラグを解除
                        UpdateCancel = false;

                        //フィルタ対象行番号取得用
                        HashSet<int> HiddenRows = new HashSet<int>();

                        //データ列挙
                        var _SheetSetList = FuncSetSheetDataSet(_SelectParam).Select(e => new { DataNum = new SheetGridData(m_OrderType, e, this.MainData).DataNum, DataSet = e }).ToDictionary(e => e.DataNum, e => e.DataSet);
                        lock (GridItemSourceLockObj)
                        {
                            //生産ID毎の行順序格納ID配列
                            var NumList = new Dictionary<int, uint>(OrderNumDict);

                            //NumListがnullの場合は表示並び順序通りに作成
                            if (!NumList.Any()) NumList = _SheetSetList.Keys.Select((e, i) => new { Elem = e, Idx = i }).ToDictionary(e => e.Idx, e => e.Elem);

                            //GridDataのDataNumをiディクショナリ_SheetSetListのキーDataNumから探しUpdate 存在しない場合はフィルタ非表示行とする
                            for (int i = 0; i < GridItemSource.Count; i++)
                            {
                                //中止指示通知
                                if (UpdateCancel) return;

                                //シートデータ取得
                                SheetGridData _GridData = GridItemSource[i] as SheetGridData;

                                //自背番号取得
                                uint _DataNum = NumList[i];

                                //フィルタの判定結果を適用
                                if (FilterHiddenList.Contains(_DataNum)) HiddenRows.Add(i);

                                //画面データの格納
                                if (_SheetSetList.ContainsKey(_DataNum))
                                {
                                    _GridData.Update(m_OrderType, _SheetSetList[_DataNum], this.MainData);
                                }
                            }
                        }

                        //表示更新
                        c1Grid.Dispatcher.Invoke(() =>
                        {
#if DEBUG
                            try
                            {
#endif
                            //表示更新タイミング制御
                            using (this.c1Grid.Rows.DeferNotifications())
                            {
                                //フィルタ表示/非表示行処理
                                for (int i = 0; i < this.c1Grid.Rows.Count(); i++)
                                {
                                    bool IsVisible = !HiddenRows.Contains(i);
                                    if (this.c1Grid.Rows[i].Visible != IsVisible) this.c1Grid.Rows[i].Visible = IsVisible;
                                }

                                //行ごとの表示プロパティ更新処理
                                foreach (SheetGridData i in GridItemSource)
                                {
                                    //中止指示通知
                                    if (UpdateCancel) return;

                                    //該当プロパティの更新
                                    i.Refresh(PropName);
                                }

                                //フィルタ帯の表示が前の行が複数行ある場合に表示しない不具合を解消
                                this.c1Grid.Invalidate(false);

                                //行数表示更新
                                FuncSelectDataNum?.Invoke();
                            }
#if DEBUG
                            }catch(Exception e)
                            {
                                System.Diagnostics.Debug.WriteLine(e.Message);
                            }
#endif
                        });
                    }
                });
                return true;
            }

            //データ更新処理
            UpdateCancel = true;
            //データとして格納する定義
            lock (GridItemSourceLockObj)
            {
                GridItemSource.Clear();
                GridItemSource.AddRange(FuncSetSheetDataSet(_NowSelectedData.NowSelected).Select(e => new SheetGridData(m_OrderType, e, this.MainData)).ToList());
            }

            UpdateDynamicColsVisible();
            //表示更新
            UpdateDisplay(ResetFocus);
            return true;
        }


        protected override void InitializeColData()
        {
            //クリア
            ColDefDict.Clear();

            //ヘッダー列順不同　追加時はColsOrderList初期化に変更の検討必要
            eColID _ColID = eColID.ResultID;
            ColInfoData _ColInfo = new ColInfoData(nameof(SheetGridData.ResultID));
            _ColInfo.SetWidth_Num(10);
            _ColInfo.SetHeader(Properties.Resources.PieceDataGrid_Header_ResultID);
            _ColInfo.HorizAlignment = HorizontalAlignment.Right;
            _ColInfo.Filter = enFilterWindowType.ValuesAndConditionNum;
            ColDefDict.Add((int)_ColID, _ColInfo);

            _ColID = eColID.ResultNum;
            _ColInfo = new ColInfoData(nameof(SheetGridData.ResultNum));
            _ColInfo.SetWidth_Num(10);
            _ColInfo.SetHeader(Properties.Resources.PieceDataGrid_Header_ResultNum);
            _ColInfo.HorizAlignment = HorizontalAlignment.Right;
            _ColInfo.Filter = enFilterWindowType.ValuesAndConditionNum;
            ColDefDict.Add((int)_ColID, _ColInfo);

            _ColID = eColID.StatRangeID;
            _ColInfo = new ColInfoData(nameof(SheetGridData.StatRangeID));
            _ColInfo.SetWidth_SheetSetID();
            _ColInfo.SetHeader(Properties.Resources.StepDataGrid_Header_ResultGroup);
            _ColInfo.HorizAlignment = HorizontalAlignment.Left;
            _ColInfo.Filter = enFilterWindowType.Values;
            ColDefDict.Add((int)_ColID, _ColInfo);

            _ColID = eColID.Judgement;
            _ColInfo = new ColInfoData(nameof(SheetGridData.JudgmentStr));
            _ColInfo.SetWidth_Judge();
            _ColInfo.SetHeader(Properties.Resources.PieceDataGrid_Header_Judgement);
            _ColInfo.HorizAlignment = HorizontalAlignment.Center;
            _ColInfo.Filter = enFilterWindowType.Values;
            ColDefDict.Add((int)_ColID, _ColInfo);

            _ColID = eColID.OJudegment;
            _ColInfo = new ColInfoData(nameof(SheetGridData.OJudgmentStr));
            _ColInfo.SetWidth_Judge();
            _ColInfo.SetHeader(Properties.Resources.StepDataGrid_Header_OJudgment);
            _ColInfo.HorizAlignment = HorizontalAlignment.Center;
            _ColInfo.Filter = enFilterWindowType.Values;
            ColDefDict.Add((int)_ColID, _ColInfo);

            _ColID = eColID.TestStart;
            _ColInfo = new ColInfoData(nameof(SheetGridData.TestStartStr));
            _ColInfo.SetWidth_DateTime();
            _ColInfo.SetHeader((int)eColGrID.DateTime, Properties.Resources.SheetDataGrid_Header_DateTime, Properties.Resources.SheetDataGrid_Header_Start);
            _ColInfo.HorizAlignment = HorizontalAlignment.Right;
            _ColInfo.RefDataName = nameof(SheetGridData.TestStart);
            _ColInfo.Filter = enFilterWindowType.Values;
            ColDefDict.Add((int)_ColID, _ColInfo);

            _ColID = eColID.TestEnd;
            _ColInfo = new ColInfoData(nameof(SheetGridData.TestEndStr));
            _ColInfo.SetWidth_DateTime();
            _ColInfo.SetHeader((int)eColGrID.DateTime, Properties.Resources.SheetDataGrid_Header_DateTime, Properties.Resources.SheetDataGrid_Header_End);
            _ColInfo.HorizAlignment = HorizontalAlignment.Right;
            _ColInfo.RefDataName = nameof(SheetGridData.TestEnd);
            _ColInfo.Filter = enFilterWindowType.Values;
            ColDefDict.Add((int)_ColID, _ColInfo);

            _ColID = eColID.MachineID;
            _ColInfo = new ColInfoData(nameof(SheetGridData.MachineID));
            _ColInfo.SetWidh_HalfAlphameric(8);
            _ColInfo.SetHeader(Properties.Resources.StepDataGrid_Header_MachineID);
            _ColInfo.HorizAlignment = HorizontalAlignment.Left;
            _ColInfo.Filter = enFilterWindowType.Values;
            ColDefDict.Add((int)_ColID, _ColInfo);

            _ColID = eColID.TotalCount;
            _ColInfo = new ColInfoData(nameof(SheetGridData.TotalCount));
            _ColInfo.SetWidth_Num(10);
            _ColInfo.SetHeader(Properties.Resources.SheetDataGrid_Header_TotalCount);
            _ColInfo.HorizAlignment = HorizontalAlignment.Right;
            _ColInfo.Filter = enFilterWindowType.Condition_Num;
            ColDefDict.Add((int)_ColID, _ColInfo);

            //試験した面
            AddColInfo((int)eColID.Stage, nameof(SheetGridData.SurfaceStr), "Stage", HorizontalAlignment.Center, enFilterWindowType.Values).SetWidh_HalfAlphameric(5);

            //パネル内のシート位置
            AddColInfo((int)eColID.Shot, nameof(SheetGridData.SheetLocationID), "Shot", HorizontalAlignment.Right, enFilterWindowType.ValuesAndConditionNum).SetWidth_Num(5);

            //試験時間（終了－開始）
            _ColInfo = AddColInfo((int)eColID.ElapsedTime, nameof(SheetGridData.ElapsedTimeStr), "Elapsed Time", HorizontalAlignment.Right, enFilterWindowType.Values);
            _ColInfo.SetWidth_Num(8);
            _ColInfo.RefDataName = nameof(SheetGridData.ElapsedTime);

            //使用装置
            AddColInfo((int)eColID.UseDevice, (int)eColID.MachineID);

            //統計の面
            AddColInfo((int)eColID.Layer, (int)eColID.Stage, "Layer");

            //動的列数取得
            int _GrpColCount = Enum.GetNames(typeof(eColGrID)).Length;

            //ColIDリスト生成
            foreach (int i in ColIDList)
            {
                //動的列ならヘッダー設定
                if (!m_DynamicColIDDict.ContainsKey(i)) continue;
                GridJudgeCountColParam _GridJudgeCountColParam = m_DynamicColIDDict[i].JudgeCountColParam;
                string _PropertyName, _DispPropName, _GrpHeaderString;
                SheetGridData.RegDynamicProp(_GridJudgeCountColParam, out _PropertyName);
                _ColInfo = new ColInfoData(_PropertyName);

                _GrpHeaderString = "";
                string _ColHeadered = "";

                //列タイプに応じて表示定義する
                switch (_GridJudgeCountColParam.GridColType)
                {
                    case GridJudgeCountColParam.enGridColType.Piece_Judge_Count:
                        _ColInfo.SetWidth_Num(10);
                        _GrpHeaderString = Properties.Resources.DataDefine_Piece_Judg;
                        if (_GridJudgeCountColParam.CodeDefined) _ColHeadered = DataDefine.GetStringFromJudg((eJudge)_GridJudgeCountColParam.Code);
                        break;
                    case GridJudgeCountColParam.enGridColType.Piece_Judge_Ratio:
                        SheetGridData.RegDynamicPropRefBind(_GridJudgeCountColParam, out _DispPropName);
                        _ColInfo.RefDataName = _DispPropName;
                        _ColInfo.SetWidth_Num(7);
                        _ColInfo.SortParents = i - 1;
                        _GrpHeaderString = Properties.Resources.DataDefine_Piece_Judg;
                        if (_GridJudgeCountColParam.CodeDefined) _ColHeadered = DataDefine.GetStringFromJudg((eJudge)_GridJudgeCountColParam.Code);
                        break;
                    case GridJudgeCountColParam.enGridColType.Piece_OJudge_Count:
                        _ColInfo.SetWidth_Num(10);
                        _GrpHeaderString = Properties.Resources.DataDefine_Piece_OJudg;
                        if (_GridJudgeCountColParam.CodeDefined) _ColHeadered = _GridJudgeCountColParam.Code.ToString();
                        break;
                    case GridJudgeCountColParam.enGridColType.Piece_OJudge_Ratio:
                        SheetGridData.RegDynamicPropRefBind(_GridJudgeCountColParam, out _DispPropName);
                        _ColInfo.RefDataName = _DispPropName;
                        _ColInfo.SetWidth_Num(7);
                        _ColInfo.SortParents = i - 1;
                        _GrpHeaderString = Properties.Resources.DataDefine_Piece_OJudg;
                        if (_GridJudgeCountColParam.CodeDefined) _ColHeadered = _GridJudgeCountColParam.Code.ToString();
                        break;
                    case GridJudgeCountColParam.enGridColType.Sheet_Judge_Count:
                        _ColInfo.SetWidth_Num(10);
                        _GrpHeaderString = Properties.Resources.DataDefine_Sheet_Judg;
                        if (_GridJudgeCountColParam.CodeDefined) _ColHeadered = DataDefine.GetStringFromJudg((eJudge)_GridJudgeCountColParam.Code);
                        break;
                    case GridJudgeCountColParam.enGridColType.Sheet_Judge_Ratio:
                        SheetGridData.RegDynamicPropRefBind(_GridJudgeCountColParam, out _DispPropName);
                        _ColInfo.RefDataName = _DispPropName;
                        _ColInfo.SetWidth_Num(7);
                        _ColInfo.SortParents = i - 1;
                        _GrpHeaderString = Properties.Resources.DataDefine_Sheet_Judg;
                        if (_GridJudgeCountColParam.CodeDefined) _ColHeadered = DataDefine.GetStringFromJudg((eJudge)_GridJudgeCountColParam.Code);
                        break;
                    case GridJudgeCountColParam.enGridColType.Sheet_OJudge_Count:
                        _ColInfo.SetWidth_Num(10);
                        _GrpHeaderString = Properties.Resources.DataDefine_Sheet_OJudg;
                        if (_GridJudgeCountColParam.CodeDefined) _ColHeadered = _GridJudgeCountColParam.Code.ToString();
                        break;
                    case GridJudgeCountColParam.enGridColType.Sheet_OJudge_Ratio:
                        SheetGridData.RegDynamicPropRefBind(_GridJudgeCountColParam, out _DispPropName);
                        _ColInfo.RefDataName = _DispPropName;
                        _ColInfo.SetWidth_Num(7);
                        _ColInfo.SortParents = i - 1;
                        _GrpHeaderString = Properties.Resources.DataDefine_Sheet_OJudg;
                        if (_GridJudgeCountColParam.CodeDefined) _ColHeadered = _GridJudgeCountColParam.Code.ToString();
                        break;
                    default:
                        continue;
                }

                _ColInfo.Visible = _GridJudgeCountColParam.CodeDefined;
                _ColInfo.SetHeader(_GrpColCount, _GrpHeaderString, _ColHeadered);
                _ColInfo.HorizAlignment = HorizontalAlignment.Right;
                _ColInfo.Filter = enFilterWindowType.None;
                ColDefDict.Add(i, _ColInfo);
            }
        }

        #endregion override


        #region ColResolve

        private GridJudgeCountColParam GetJudgeCountColParam(int colID)
        {
            GridJudgeCountColParam _GridJudgeCountColParam = null;
            if (m_DynamicColIDDict.ContainsKey(colID))
            {
                _GridJudgeCountColParam = m_DynamicColIDDict[colID].JudgeCountColParam;
            }
            return _GridJudgeCountColParam;
        }



        #endregion ColResolve

        #region dynamicCol

        public enum eColID_DyJudge
        {
            PieceJudge=0,
            PieceOJudge,
            SheetJudge,
            SheetOJudge
        }

        public enum eColID_DyDisp
        {
            Num = 0,
            Ratio = 1
        }

        public void ChangeDynamicColsOrder(eColID InsertCol,eColID_DyJudge DyCol)
        {
            //退避位置取得
            int _InserColIdx = ColsOrderList.IndexOf((int)InsertCol);

            //グループのColIDリストで逆順
            var _ColIDs = m_DynamicColIDDict.Values.Where(e => e.JudgeType.Equals(DyCol)).Select(e => e.ColID).Reverse();

            //挿入
            foreach(int j in _ColIDs)
            {
                SetColsOrder(j,_InserColIdx);
            }
        }

        public void ChangeDynamicColsOrder_Last(eColID_DyJudge DyCol)
        {
            //退避位置取得
            int _InserColIdx = ColsOrderList.Count() - 1;

            //グループのColIDリスト
            var _ColIDs = m_DynamicColIDDict.Values.Where(e => e.JudgeType.Equals(DyCol)).Select(e => e.ColID);

            //挿入
            foreach (int j in _ColIDs)
            {
                SetColsOrder(j, _InserColIdx);
            }
        }

        public void UpdateDynamicColsVisible()
        {
            bool HeaderChanged = false;
            HashSet<int> _PieceOutputJudgements = new HashSet<int>(MainData.DataConfig.OJudgementID.PieceOutputJudgmentID.GetAllIndex());
            HashSet<int> _SheetOutputJudgements = new HashSet<int>(MainData.DataConfig.OJudgementID.SheetOutputJudgmentID.GetAllIndex());
            //表示非表示設定
            foreach (int _ColID in ColIDList)
            {
                //動的列以外は対象外
                GridJudgeCountColParam _GridJudgeCountColParam = GetJudgeCountColParam(_ColID);
                if (_GridJudgeCountColParam == null) continue;
                bool _Visible = false;
                if (_GridJudgeCountColParam.CodeDefined)
                {
                    switch (_GridJudgeCountColParam.GridColType)
                    {
                        case GridJudgeCountColParam.enGridColType.Piece_Judge_Count:
                        case GridJudgeCountColParam.enGridColType.Piece_Judge_Ratio:
                            if (!PieceJudgeCountDisp) break;
                            var _PieceJudgeCode= (eJudge)_GridJudgeCountColParam.Code;
                            _Visible |= (_PieceJudgeCode == eJudge.NG)
                                                    || (_PieceJudgeCode == eJudge.OK)
                                                    || (MainData.DataSet_Front.ExistJudgments.PieceJudgment.Contains(_PieceJudgeCode))
                                                    || (MainData.DataSet_Back.ExistJudgments.PieceJudgment.Contains(_PieceJudgeCode));
                            break;
                        case GridJudgeCountColParam.enGridColType.Piece_OJudge_Count:
                        case GridJudgeCountColParam.enGridColType.Piece_OJudge_Ratio:
                            if (!PieceOJudgeCountDisp) break;
                            if(_PieceOutputJudgements.Contains((int)_GridJudgeCountColParam.Code))
                            {
                                _Visible = true;
                                string _JudgementNameInGridColumn = DataDefine.GetStringFromJudg(MainData.DataConfig.OJudgementID.PieceOutputJudgmentID.GetElement((int)_GridJudgeCountColParam.Code,""));

                                //判定名を表示
                                ColDefDict[_ColID].SetHeader2(_JudgementNameInGridColumn);
                                HeaderChanged = true;
                            }
                            break;
                        case GridJudgeCountColParam.enGridColType.Sheet_Judge_Count:
                        case GridJudgeCountColParam.enGridColType.Sheet_Judge_Ratio:
                            if (!SheetJudgeCountDisp) break;
                            //OK/NG判定は常に表示、それ以外はデータに存在する判定のみ表示
                            var _SheetJudgeCode = (eJudge)_GridJudgeCountColParam.Code;
                            _Visible |= (_SheetJudgeCode == eJudge.NG)
                                                    || (_SheetJudgeCode == eJudge.OK)
                                                    || (MainData.DataSet_Front.ExistJudgments.SheetJudgment.Contains(_SheetJudgeCode))
                                                    || (MainData.DataSet_Back.ExistJudgments.SheetJudgment.Contains(_SheetJudgeCode));
                            break;
                        case GridJudgeCountColParam.enGridColType.Sheet_OJudge_Count:
                        case GridJudgeCountColParam.enGridColType.Sheet_OJudge_Ratio:
                            if (!SheetOJudgeCountDisp) break;
                            if (_SheetOutputJudgements.Contains((int)_GridJudgeCountColParam.Code))
                            {
                                _Visible = true;
                                string _JudgementNameInGridColumn = DataDefine.GetStringFromJudg(MainData.DataConfig.OJudgementID.SheetOutputJudgmentID.GetElement((int)_GridJudgeCountColParam.Code, ""));

                                //判定名を表示
                                ColDefDict[_ColID].SetHeader2(_JudgementNameInGridColumn);
                                HeaderChanged = true;
                            }
                            break;
                    }
                }
                ColDefDict[_ColID].Visible = _Visible;
            }
            if (HeaderChanged) UpdateColsHeader();
        }

        #endregion dynamicCol
    }
}
