/*
 * Wraps one piece record as a grid row, reading fixed columns from its piece data, inspection
 * result and statistics, and computing extra judgment count and ratio columns at run time. Dynamic
 * columns are registered through the static RegDynamicProp and RegDynamicPropRefBind methods into
 * one dictionary shared by every instance, so registration has to come before any row is asked for
 * those names. GetValue and the dynamic member lookup both read that dictionary: names not found
 * in it are read through reflection as ordinary properties. SetData fills all state from the
 * constructor or Update, and Refresh raises PropertyChanged so the grid rereads the values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.Windows.Media;
using PAData;
using PAUIModule.DataGrid;

namespace PAUIModule.DataBrowser.GridBrowserItem
{
    /// <summary>
    /// 一覧結果表示用の枚数Dataクラス
    /// </summary>
    public class PieceGridData : DynamicObject, IGridData, INotifyPropertyChanged
    {
        /// <summary>
        /// 集計対象範囲
        /// </summary>
        PAData.eStatRange m_StatRange;
        /// <summary>
        /// 集計対象の母数
        /// </summary>
        uint m_StatRangeIDNum;
        /// <summary>
        /// 正規化前のセットID
        /// </summary>
        string m_StatRangeOutLine;
        /// <summary>
        /// 基本データクラスのインスタンス
        /// </summary>
        PAData.PieceData m_PieceData;
        /// <summary>
        /// 外観/寸法検査のデータクラスのインスタンス
        /// </summary>
        PAData.PieceResult m_PieceResult;
        /// <summary>
        /// 外観/寸法検査の集計データクラスのインスタンス
        /// </summary>
        PAData.PieceStat m_PieceStat;
        /// <summary>
        /// 順次表示種別
        /// </summary>
        GridDef.enOrderType m_OrderType;
        /// <summary>
        /// 自由入力欄の数値データ
        /// </summary>
        uint m_CustomDataNum;
        /// <summary>
        /// マシンID
        /// </summary>
        string m_MachineID;

        /// <summary>
        /// Passed as the format provider for percent strings; when no default thread culture has
        /// been set this is null, and ToString then falls back to the current thread culture.
        /// </summary>
        static private CultureInfo DefaultCulture => CultureInfo.DefaultThreadCurrentCulture;
        /// <summary>
        /// 順次表記用の値
        /// </summary>
        public uint DataNum
        {
            get
            {
                // Chooses which number is shown as the row's sequence value. DataNum and any
                // unlisted order type both fall through to the absolute piece number.
                switch (m_OrderType)
                {
                    case GridDef.enOrderType.ResultID:
                        return m_PieceResult.ResultID;
                    case GridDef.enOrderType.StatRangeID:
                        return m_StatRangeIDNum;
                    case GridDef.enOrderType.Custom:
                        return m_CustomDataNum;
                    case GridDef.enOrderType.DataNum:
                    default:
                        return m_PieceData.PieceNum_Abs;
                }
            }
        }
        /// <summary>
        /// 検査結果に基づいた文字色
        /// </summary>
        public Brush RowForeground
        {
            get
            {
                // Returns the default colour when there is no result object to judge.
                if (m_PieceResult == null)
                {
                    return GridDef.FORE_COLOR_DEF;
                }
                switch (m_PieceResult.Judgment)
                {
                    case PAData.eJudge.PASS:
                        return GridDef.FORE_COLOR_PASS;
                    case PAData.eJudge.FAIL:
                        return GridDef.FORE_COLOR_FAIL;
                    default:
                        return GridDef.FORE_COLOR_DEF;
                }
            }

        }

        public Type DataType => typeof(PieceGridData);

        /// <summary>
        /// バインディング名で指定した値を取得
        /// </summary>
        public object GetValue(string BindName)
        {

            // A name that is not in the dynamic registry is treated as a real public property and
            // read through reflection on this type.
            if (!DynamicPropertyDict.ContainsKey(BindName))
            {
                return DataType.GetProperty(BindName).GetValue(this);
            }

            // Registered names go straight to the string-based lookup, which returns the count or
            // ratio for that column.
            object result;
            TryGetMember(BindName, out result);
            return result;

        }

        /// <summary>
        /// 枚数NoにおけるIndex
        /// </summary>
        public uint PieceNum_Abs
        {
            get { return m_PieceData.PieceNum_Abs; }
        }
        /// <summary>
        /// ファイル内単位のIndex
        /// </summary>
        public uint PieceNum_Rel
        {
            get { return m_PieceData.PieceNum_Rel; }
        }
        /// <summary>
        /// 摘出結果クラスでの検査対象の摘出No
        /// </summary>
        public uint PieceClassNum
        {
            get { return m_PieceData.PieceClassNum; }
        }
        /// <summary>
        /// 検査枚数を割り当て時のブロックNo
        /// </summary>
        public uint AssignedBlockNum
        {
            get { return m_PieceData.AssignedBlockNum; }
        }
        /// <summary>
        /// ブロックNo-ブロック内No
        /// </summary>
        public string PieceName
        {
            // Joins the block number and the in-file number, so block 3 and piece 12 give "3-12".
            get { return AssignedBlockNum + "-" + PieceNum_Rel; }
        }
        /// <summary>
        /// 判定結果
        /// </summary>
        public PAData.eJudge Judgement
        {
            get { return m_PieceResult.Judgment; }
        }
        /// <summary>
        /// 判定結果文字列
        /// </summary>
        public string JudgementStr
        {
            get { return PAData.DataDefine.GetStringFromJudg(this.Judgement); }
        }
        /// <summary>
        /// 機差補正後の判定結果
        /// </summary>
        public string OJudgment { get; private set; }
        /// <summary>
        /// 機差補正後の判定結果文字列
        /// </summary>
        public string OJudgmentStr
        {
            // Uses the string overload of the same converter, applied to the corrected judgment
            // looked up in SetData.
            get { return PAData.DataDefine.GetStringFromJudg(this.OJudgment); }
        }
        /// <summary>
        /// 集計対象の総数
        /// </summary>
        public uint TotalCount
        {
            get { return m_PieceStat.TotalCount; }
        }

        public uint Pass_Count
        {
            get { return m_PieceStat.GetJudgmentCount(eJudge.PASS); }
        }

        public double Pass_Ratio
        {
            get
            {
                // A total of zero returns 0 rather than dividing by zero. For example, 30 passes
                // out of 40 gives 0.75.
                if (TotalCount != 0)
                {
                    return (double)Pass_Count / (double)TotalCount;
                }
                return 0;
            }
        }

        public uint FAIL_Count
        {
            get { return m_PieceStat.GetJudgmentCount(eJudge.FAIL); }
        }

        public double FAIL_Ratio
        {
            get
            {
                if (TotalCount != 0)
                {
                    return (double)FAIL_Count / (double)TotalCount;
                }
                return 0;
            }
        }
        public uint ResultID
        {
            get { return m_PieceResult.ResultID; }
        }
        public uint ResultNum
        {
            get { return m_PieceResult.ResultNum; }
        }
        public string SheetSetID
        {
            get { return m_StatRangeOutLine; }
        }
        public string MachineID
        {
            get { return m_MachineID; }
        }

        /// <summary>
        /// 動的プロパティの値を取得
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Only registered names are computed here. Other names go to the DynamicObject base,
            // which reports the member as missing.
            if (DynamicPropertyDict.ContainsKey(binder.Name) && m_PieceStat != null)
            {
                return TryGetMember(binder.Name, out result);
            }
            return base.TryGetMember(binder, out result);

        }

        bool TryGetMember(string BindName, out object result)
        {
            result = null;
            // The indexer assumes the name is registered. Both callers check ContainsKey before
            // calling.
            GridJudgeCountColParam param = DynamicPropertyDict[BindName];

            double ratiovalue;
            // An unknown column type leaves the result null but still returns true, so the cell
            // shows an empty value rather than raising an error.
            switch (param.GridColType)
            {
                case GridJudgeCountColParam.enGridColType.Piece_Judge_Count:
                    result = m_PieceStat.GetJudgmentCount((eJudge)param.Code);
                    break;
                case GridJudgeCountColParam.enGridColType.Piece_Judge_Ratio:
                    // Example: 3 judgments of the given code out of a total of 40 gives 0.075.
                    // With a zero total the ratio is 0.
                    ratiovalue = TotalCount != 0 ? (double)m_PieceStat.GetJudgmentCount((eJudge)param.Code) / (double)TotalCount : 0;
                    // Names built by RegDynamicPropRefBind contain "DynamicRefValueProperty" and
                    // get the raw double, such as 0.075, for sorting or comparison. Names from
                    // RegDynamicProp get a percent string with one decimal, which for 0.075 shows
                    // 7.5 percent.
                    result = BindName.Contains("DynamicRefValueProperty") ? ratiovalue : ratiovalue.ToString("P1", DefaultCulture);

                    break;
                case GridJudgeCountColParam.enGridColType.Piece_OJudge_Count:
                    // Counts by output judgment ID rather than casting the code to eJudge as the
                    // two judgment cases above do.
                    result = m_PieceStat.GetOJudgmentIDCount(param.Code);
                    break;
                case GridJudgeCountColParam.enGridColType.Piece_OJudge_Ratio:
                    ratiovalue = TotalCount != 0 ? (double)m_PieceStat.GetOJudgmentIDCount(param.Code) / TotalCount : 0;
                    result = BindName.Contains("DynamicRefValueProperty") ? ratiovalue : ratiovalue.ToString("P1", DefaultCulture);
                    break;
                default:
                    break;
            }
            // Always reports success, so a registered name never makes the dynamic binder throw.
            return true;

        }

        /// <summary>
        /// 動的プロパティ追加。既に登録済みのコードは追加しない
        /// </summary>
        public static bool RegDynamicProp(GridJudgeCountColParam param, out string BindName)
        {
            // The name combines column type and code, so Piece_Judge_Count with code 2 becomes
            // "DynamicPropertyPiece_Judge_Count2". Each type and code pair maps to one entry.
            BindName = "DynamicProperty" + param.GridColType.ToString() + param.Code.ToString();
            // On a duplicate the out name is still set, so callers can bind to the column that is
            // already registered even though false is returned.
            if (DynamicPropertyDict.ContainsKey(BindName)) return false;
            DynamicPropertyDict.Add(BindName, param);
            return true;

        }

        public static bool RegDynamicPropRefBind(GridJudgeCountColParam param, out string RefBindName)
        {
            // Uses a different prefix, so the same type and code can hold both a display entry and
            // a raw value entry that point to the same parameter.
            RefBindName = "DynamicRefValueProperty" + param.GridColType.ToString() + param.Code.ToString();
            if (DynamicPropertyDict.ContainsKey(RefBindName)) return false;
            DynamicPropertyDict.Add(RefBindName, param);
            return true;
        }
        /// <summary>
        /// データのセット
        /// </summary>
        /// <param name="OrderType">順次表示種別</param>
        /// <param name="PiDataSet">表示データ</param>
        /// <param name="data">設定内容</param>
        public PieceGridData(GridDef.enOrderType OrderType, PieceDataSet PiDataSet, MainData data)
        {
            // All fields are set here, so any null argument makes the constructor throw before the
            // object exists.
            SetData(OrderType, PiDataSet, data);
        }

        /// <summary>
        /// データの更新
        /// </summary>
        /// <param name="OrderType">順次表示種別</param>
        /// <param name="PiDataSet">表示データ</param>
        /// <param name="data">設定内容</param>
        public void Update(GridDef.enOrderType OrderType, PieceDataSet PiDataSet, MainData data)
        {
            SetData(OrderType, PiDataSet, data);
        }
        /// <summary>
        /// データ更新
        /// 更新と一緒に表示更新
        /// </summary>
        /// <param name="OrderType">順次表示種別</param>
        /// <param name="PiDataSet">表示データ</param>
        /// <param name="data">設定内容</param>
        /// <param name="withResresh">更新と一緒に表示更新の可否</param>
        public void Update(GridDef.enOrderType OrderType, PieceDataSet PiDataSet, MainData data, bool withResresh, HashSet<string> PropName)
        {
            // Replaces the data without notifying the view. The grid only rereads the names passed
            // in PropName, and only when withResresh is true.
            Update(OrderType, PiDataSet, data);
            if (withResresh)
                Refresh(PropName);
        }

        /// <summary>
        /// 変更通知プロパティが発動したように見せ、表示を更新する(空の枠クリア時の表示をリセットするため必須)
        /// </summary>
        public void Refresh(HashSet<string> PropName)
        {
            // Each name is raised separately, so dynamic column names must be passed exactly as
            // returned by the registration methods.
            foreach (string name in PropName)
            {
                OnPropertyChanged(new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// データのセット
        /// </summary>
        /// <param name="OrderType">順次表示種別</param>
        /// <param name="PiDataSet">表示データ</param>
        /// <param name="data">設定内容</param>
        void SetData(GridDef.enOrderType OrderType, PieceDataSet PiDataSet, MainData data)
        {
            // A null data set, a null piece record or null settings throws ArgumentException. A
            // missing result or missing statistics is allowed.
            if (PiDataSet == null || PiDataSet.PieceData == null || data == null)
            {
                throw new ArgumentException();
            }

            m_OrderType = OrderType;
            this.m_PieceData = PiDataSet.PieceData;
            // Missing result and statistics objects are replaced with new empty ones. This lets
            // the getters that dereference these fields without checks, such as Judgement and
            // TotalCount, run on rows that have no inspection data.
            this.m_PieceResult = PiDataSet.PieceResult != null ? PiDataSet.PieceResult : new PAData.PieceResult();
            this.m_PieceStat = PiDataSet.PieceStat != null ? PiDataSet.PieceStat : new PAData.PieceStat();
            this.m_StatRange = PiDataSet.StatRange;
            this.m_StatRangeIDNum = PiDataSet.StatRangeIDNum;
            this.m_StatRangeOutLine = PiDataSet.StatRangeOutLine;
            this.m_MachineID = PiDataSet.MachineID;
            this.m_CustomDataNum = PiDataSet.CustomDataNum;

            if (m_PieceResult != null)
            {
                // Must run after m_PieceResult is assigned, because the corrected judgment is
                // looked up in the configured output judgment table using the result's
                // OJudgmentID, with an empty string passed as the fallback argument.
                this.OJudgment = data.DataConfig.OJudgementID.PieceOutputJudgmentID.GetElement((int)m_PieceResult.OJudgmentID, "");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // The null-conditional call means a row with no subscribers, such as one not yet bound
            // to a grid, raises nothing.
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// 動的プロパティの登録内容
        /// </summary>
        static Dictionary<string, GridJudgeCountColParam> DynamicPropertyDict = new Dictionary<string, GridJudgeCountColParam>();

    }
}
