/*
 * Wraps one sheet's data set as a row for a data grid, exposing fixed properties plus extra
 * judgment-count and ratio columns that are resolved by name at run time. The constructor and
 * Update both pass through SetData, which stores the sheet, result, statistics, detail and piece
 * results. Missing optional parts are replaced by empty objects. Extra columns are registered once
 * through RegDynamicProp or RegDynamicPropRefBind into a static dictionary shared by every
 * instance, then read through dynamic binding or GetValue. Update changes no bound value on screen
 * until Refresh raises PropertyChanged for the names the caller passes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;

using PAData;
using PAData.Common;
using PAUIModule.DataGrid;
using static PAUIModule.DataGrid.GridDef;

namespace PAUIModule.DataBrowser.GridBrowserItem
{
    public class SheetGridData : DynamicObject, IGridData, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all instances and never cleared here, so a column registered once is
        /// resolvable on every row; the key is the bind name and the value says which count or
        /// ratio to compute.
        /// </summary>
        private static Dictionary<string, GridJudgeCountColParam> DynamicPropertyDict = new Dictionary<string, GridJudgeCountColParam>();

        private eStatRange m_StatRange;
        /// <summary>
        /// Numeric range ID returned by DataNum when rows are ordered by statistics range.
        /// </summary>
        private uint m_StatRangeIDNum;
        /// <summary>
        /// Text form of the range, exposed as StatRangeID.
        /// </summary>
        private string m_StatRangeOutLine;
        private SheetData m_SheetData;
        private SheetResult m_SheetResult;
        private SheetStat m_SheetStat;
        public ResultDetail m_ResultDetail;
        public List<PieceResult> m_PieceResults;
        private enOrderType m_OrderType;
        /// <summary>
        /// If no default thread culture was set this is null, and ToString with a null provider
        /// then formats with the current culture.
        /// </summary>
        private static CultureInfo DefaultCulture => CultureInfo.DefaultThreadCurrentCulture;

        # region プロパティ

        public uint DataNum
        {
            get
            {
                // Only StatRangeID ordering uses the range number; every other order value falls
                // through to the result ID.
                switch (m_OrderType)
                {
                    case enOrderType.StatRangeID:
                        return m_StatRangeIDNum;

                    case enOrderType.ResultID:
                    default:
                        return m_SheetResult.ResultID;
                }
            }
        }

        //行フォアプロパティ
        public Brush RowForeground
        {
            get
            {
                if (m_SheetResult == null)
                    return GridDef.FORE_COLOR_DEF;
                else
                {
                    // OK rows get the pass colour, NG rows the fail colour, and any other judgment
                    // keeps the default.
                    switch (m_SheetResult.Judgment)
                    {
                        case eJudge.OK:
                            return GridDef.FORE_COLOR_PASS;
                        case eJudge.NG:
                            return GridDef.FORE_COLOR_FAIL;
                        default:
                            return GridDef.FORE_COLOR_DEF;
                    }
                }
            }
        }

        public Type DataType => typeof(SheetGridData);

        public object GetValue(string BindName)
        {
            // Registered names are computed by the private TryGetMember, which skips the
            // statistics null check used in dynamic binding; any other name is read by reflection,
            // and a name that is neither registered nor a public property makes GetProperty return
            // null and the call throw.
            if (DynamicPropertyDict.ContainsKey(BindName))
            {
                TryGetMember(BindName, out var result);
                return result;

            }
            else
            {
                return DataType.GetProperty(BindName).GetValue(this);
            }
            
        }


        /// <summary>リザルトID</summary>
        public uint ResultID => m_SheetResult.ResultID;

        /// <summary>リザルト№</summary>
        public uint ResultNum => m_SheetResult.ResultNum;

        /// <summary>判定</summary>
        public eJudge Judgment => m_SheetResult.Judgment;

        /// <summary>判定（文字列）</summary>
        public string JudgmentStr => DataDefine.GetStringFromJudg(Judgment);

        /// <summary>出力判定（文字列）</summary>
        public string OJudgment { get; private set; }

        /// <summary>出力判定（文字列）</summary>
        public string OJudgmentStr => DataDefine.GetStringFromJudg(OJudgment);

        /// <summary>総数</summary>
        public uint TotalCount => m_SheetStat.TotalCount;

        /// <summary>統計範囲ID</summary>
        public string StatRangeID => m_StatRangeOutLine;

        /// <summary>試験開始時刻（文字列）</summary>
        public string TestStartStr => TestStart.ToString(Library.DateFormat_UI) + " " + TestStart.ToString(Library.ShortTimeFormat);

        /// <summary>試験終了時刻（文字列）</summary>
        public string TestEndStr => TestEnd.ToString(Library.DateFormat_UI) + " " + TestEnd.ToString(Library.ShortTimeFormat);

        /// <summary>試験開始時刻</summary>
        public DateTime TestStart => m_ResultDetail.TestStart;

        /// <summary>試験終了時刻</summary>
        public DateTime TestEnd => m_ResultDetail.TestEnd;

        // -----------------------------------------------------------------------------
        /// <summary>
        /// 装置番号
        /// </summary>
        public string MachineID => m_ResultDetail.MachineID;

        /// <summary>試験時間（終了－開始）</summary>
        public TimeSpan ElapsedTime => TestEnd - TestStart;

        /// <summary>試験時間（文字列）</summary>
        public string ElapsedTimeStr => ElapsedTime.ToString(@"h\:mm\:ss", CultureInfo.InvariantCulture);

        /// <summary>パネル内のシート位置</summary>
        public uint SheetLocationID => m_ResultDetail.SheetLocationID;

        /// <summary>面</summary>
        public eSurface Surface { get; private set; }

        /// <summary>面（文字列）</summary>
        public string SurfaceStr => Surface == eSurface.Back ? PAUIModule.Properties.Resources._Back : PAUIModule.Properties.Resources._Front;

        # endregion

        #region Dynamicプロパティ実装

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Besides a registered name, m_SheetStat must be set; otherwise the base DynamicObject
            // lookup is used, so the dynamic member is not resolved.
            if (DynamicPropertyDict.ContainsKey(binder.Name) && m_SheetStat != null)
            {
                return TryGetMember(binder.Name, out result);
            }
            else
            {
                return base.TryGetMember(binder, out result);
            }
        }

        /// <summary>
        /// Always returns true; an unhandled column type leaves result null. Ratio columns divide a
        /// matching count by the piece count or by TotalCount, and a name containing
        /// "DynamicRefValueProperty" gets the raw double while other names get text. For example, 3
        /// NG pieces out of 8 give 0.375 or, with P1 formatting, 37.5 percent in culture-dependent
        /// text. With zero pieces or a zero total the double division is 0/0 and gives NaN instead
        /// of throwing.
        /// </summary>
        private bool TryGetMember(string BindName, out object result)
        {
            result = null;
            GridJudgeCountColParam param = DynamicPropertyDict[BindName];
            switch (param.GridColType)
            {
                case GridJudgeCountColParam.enGridColType.Piece_Judge_Count:
                    // Judgment columns compare against the code cast to eJudge, while
                    // output-judgment columns compare the code directly with OJudgmentID.
                    result = m_PieceResults.Count(e => e.Judgment == (eJudge)param.Code);
                    break;

                case GridJudgeCountColParam.enGridColType.Piece_Judge_Ratio:
                    double Piece_Judge_Ratio = (double)m_PieceResults.Count(e => e.Judgment == (eJudge)param.Code) / m_PieceResults.Count();
                    result = (BindName.Contains("DynamicRefValueProperty")) ? Piece_Judge_Ratio : Piece_Judge_Ratio.ToString("P1", DefaultCulture);
                    break;

                case GridJudgeCountColParam.enGridColType.Piece_OJudge_Count:
                    result = m_PieceResults.Count(e => e.OJudgmentID == param.Code);
                    break;

                case GridJudgeCountColParam.enGridColType.Piece_OJudge_Ratio:
                    double OJn = (double)m_PieceResults.Count(e => e.OJudgmentID == param.Code) / m_PieceResults.Count();
                    result = (BindName.Contains("DynamicRefValueProperty")) ? OJn : OJn.ToString("P1", DefaultCulture);
                    break;

                case GridJudgeCountColParam.enGridColType.Sheet_Judge_Count:
                    // Sheet-level columns read precomputed counts from the statistics object
                    // instead of counting pieces.
                    result = m_SheetStat.GetJudgmentCount((eJudge)param.Code);
                    break;

                case GridJudgeCountColParam.enGridColType.Sheet_Judge_Ratio:
                    double Sheet_Judge_Ratio = (double)m_SheetStat.GetJudgmentCount((eJudge)param.Code) / TotalCount;
                    result = (BindName.Contains("DynamicRefValueProperty")) ? Sheet_Judge_Ratio : Sheet_Judge_Ratio.ToString("P1", DefaultCulture);
                    break;

                case GridJudgeCountColParam.enGridColType.Sheet_OJudge_Count:
                    result = m_SheetStat.GetOJudgmentIDCount(param.Code);
                    break;

                case GridJudgeCountColParam.enGridColType.Sheet_OJudge_Ratio:
                    double Sheet_OJudge_Ratio = (double)m_SheetStat.GetOJudgmentIDCount(param.Code) / TotalCount;
                    result = (BindName.Contains("DynamicRefValueProperty")) ? Sheet_OJudge_Ratio : Sheet_OJudge_Ratio.ToString("P1", DefaultCulture);
                    break;

                default:
                    break;
            }

            return true;
        }

        public static bool RegDynamicProp(GridJudgeCountColParam param, out string BindName)
        {
            // For example, Piece_Judge_Count with code 2 gives
            // "DynamicPropertyPiece_Judge_Count2"; a repeated registration returns false and keeps
            // the first parameters.
            BindName = "DynamicProperty" + param.GridColType.ToString() + param.Code.ToString();
            if (DynamicPropertyDict.ContainsKey(BindName))
            {
                return false;
            }
            else
            {
                DynamicPropertyDict.Add(BindName, param);
                return true;
            }
        }

        public static bool RegDynamicPropRefBind(GridJudgeCountColParam param, out string RefBindName)
        {
            // This prefix is the marker that makes ratio columns return the unformatted double in
            // TryGetMember; it is registered under its own key, separate from the display name.
            RefBindName = "DynamicRefValueProperty" + param.GridColType.ToString() + param.Code.ToString();
            if (DynamicPropertyDict.ContainsKey(RefBindName))
            {
                return false;
            }
            else
            {
                DynamicPropertyDict.Add(RefBindName, param);
                return true;
            }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// Throws ArgumentException through SetData when the data set, its sheet data or the main
        /// data is null.
        /// </summary>
        public SheetGridData(enOrderType OrderType, SheetDataSet ShDataSet, MainData data)
        {
            SetData(OrderType, ShDataSet, data);
        }

        #endregion

        public void Update(enOrderType OrderType, SheetDataSet ShDataSet, MainData data)
        {
            SetData(OrderType, ShDataSet, data);
        }

        public void Update(enOrderType OrderType, SheetDataSet ShDataSet, MainData data, bool withResresh, HashSet<string> PropName)
        {
            Update(OrderType, ShDataSet, data);
            // Update alone raises no change events; only the names passed here are announced, and
            // they are not checked against real properties.
            if (withResresh) Refresh(PropName);
        }

        public void Refresh(HashSet<string> PropName)
        {
            foreach (string Prop in PropName)
            {
                OnPropertyChanged(new PropertyChangedEventArgs(Prop));
            }
        }

        #region データセット

        private void SetData(enOrderType OrderType, SheetDataSet ShDataSet, MainData data)
        {
            // Sheet data and main data are required because OJudgment is looked up through main
            // data's configuration; the other parts are optional.
            if (ShDataSet == null || ShDataSet.SheetData == null || data == null)
                throw new ArgumentException();

            m_OrderType = OrderType;

            m_SheetData = ShDataSet.SheetData;
            // Empty defaults keep property getters such as ResultID and TotalCount from hitting
            // null when the set lacks these parts.
            m_SheetResult = ShDataSet.SheetResult != null ? ShDataSet.SheetResult : new SheetResult();
            m_SheetStat = ShDataSet.SheetStat != null ? ShDataSet.SheetStat : new SheetStat();
            // --------------------------
            m_StatRange = ShDataSet.StatRange;
            m_StatRangeIDNum = ShDataSet.StatRangeIDNum;
            m_StatRangeOutLine = ShDataSet.StatRangeOutLine;
            Surface = ShDataSet.Surface;

            m_ResultDetail = ShDataSet.ResultDetail != null ? ShDataSet.ResultDetail : new ResultDetail();
            // ToList makes a new list, so later changes to the set's own collection do not alter
            // the counts computed for this row.
            m_PieceResults = ShDataSet.PieceResults != null ? ShDataSet.PieceResults.ToList<PieceResult>() : new List<PieceResult>();

            if(m_SheetResult != null)
            {
                // The sheet's output judgment ID is used as an index into the configured sheet
                // output judgment list to get its text.
                OJudgment = data.DataConfig.OJudgementID.SheetOutputJudgmentID.GetElement((int)m_SheetResult.OJudgmentID, "");
            }
        }
        #endregion

        #region INPC実装

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called only from Refresh, so listeners hear about changes only for names explicitly
        /// requested.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        #endregion
    }
}
