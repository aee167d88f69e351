/*
 * Builds and refreshes a WPF FlexGrid that lists step data sets, one row per StepGridData. The
 * column set has two parts: fixed columns from eColID, and generated judge-count columns, which
 * hold a count and a ratio for each judge code of two judge kinds. InitializeColIDList numbers
 * every column and records what each generated column counts in m_DynamicColIDDict.
 * InitializeColData turns those IDs into column definitions, and UpdateDynamicColsVisible shows
 * only the judge columns that matter for the loaded data. UpdateData rebuilds the rows when
 * needed, then starts a background worker that updates the row objects under locks and finishes
 * with a refresh on the grid's dispatcher.
 */
using C1.WPF.FlexGrid;
using PAData;
using PAUIModule.Common;
using PAUIModule.DataGrid;
using PAUIModule.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace PAUIModule.DataBrowser.GridBrowserItem
{
	/// <summary>
	/// Column IDs below 68 are eColID values and have no entry in m_DynamicColIDDict. Every higher
	/// ID is a generated judge-count column that does have one, so looking an ID up in that
	/// dictionary is how the methods below tell the two kinds apart.
	/// </summary>
	public class StepGridManager : GridManagerBase
	{
		/// <summary>
		/// Describes one generated column: which judge kind it counts, which code, whether it shows
		/// a count or a ratio, and its own column ID. ColID is the same value as the key that holds
		/// this set in m_DynamicColIDDict.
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
		/// The values 0..5 are the group indices passed as the first argument of SetHeader. For
		/// example, the upper-limit columns use 0 and the H point and net columns use 4.
		/// </summary>
		public enum eColGrID
		{
			UppLim,
			LowLim,
			StepJudge,
			StepOJudge,
			HPot,
			LPot
		}

		/// <summary>
		/// Fixed column IDs are the enum values 0..67. Generated judge-count columns are numbered
		/// from 68 upward, so adding a member here shifts every generated ID.
		/// </summary>
		public enum eColID
		{
			StepNum_AllAbs,
			StepNum_AllRel,
			StepNum_AllPcRel,
			StepNum_CateAbs,
			MeasCategory,
			AssignedPieceNum_Abs,
			AssignedBlockNum,
			AssignedPieceClassNum,
			StepName,
			HPointNum_Rel,
			LPointNum_Rel,
			HNetNum,
			LNetNum,
			ActValue,
			RefValue,
			UppLimAbs,
			UppLimPer,
			LowLimAbs,
			LowLimPer,
			MeasMode,
			MeasRange,
			Jump,
			MeasValue,
			MeasByRef,
			MeasByMean,
			MeasByMedian,
			z_Score,
			SingularityDegree,
			ACPhase,
			JudgmentCode,
			StatJudgmentCode,
			OJudgment,
			ResultID,
			ResultNum,
			MachineID,
			Min,
			Max,
			Mean,
			StDev,
			StDevByMean,
			Median,
			MAD,
			Cp,
			Cpk,
			SheetSetID,
			Rank,
			Sheet,
			SheetRel,
			PanelRel,
			PieceClassAbs,
			Panel,
			Judge,
			WorkDate,
			WorkTime,
			Value,
			UppLim,
			LowLim,
			StepMeasAVG,
			StepMeasSD,
			StepMeasMax,
			StepMeasMin,
			StepMeasRange,
			StepMeasOffset,
			StepMeasRngOfst,
			StepMeasRngCrePos,
			StepMeasRngCreNeg,
			StepMeasRngCreTotal,
			StepMachineID
		}

		/// <summary>
		/// Num is 0, and InitializeColIDList relies on that: it treats any DispType other than 0 as
		/// Ratio.
		/// </summary>
		public enum eColID_DyDisp
		{
			Num,
			Ratio
		}

		public enum eColID_DyJudge
		{
			StepJudge,
			StepOJudge
		}

		/// <summary>
		/// Passed to every StepGridData constructor and to every Update call, so all rows are built
		/// with the same ordering.
		/// </summary>
		private GridDef.enOrderType m_OrderType;

		/// <summary>
		/// Filled once by InitializeColIDList, which the constructor calls, and only read after
		/// that. The key is the generated column ID.
		/// </summary>
		private Dictionary<int, JudgeGrpSet> m_DynamicColIDDict = new Dictionary<int, JudgeGrpSet>();

		/// <summary>
		/// Read only by UpdateDynamicColsVisible. A change has no effect until that method runs
		/// again, for example during UpdateData.
		/// </summary>
		public bool StepJudgeCountDisp {
			get;
			set;
		}= true;

		/// <summary>
		/// The same as StepJudgeCountDisp, but for the output-judge columns. It is also combined
		/// with the configured output-judgment IDs.
		/// </summary>
		public bool StepOJudgeCountDisp {
			get;
			set;
		}= true;

		/// <summary>
		/// Returns the step data sets for a selection. The grid calls it each time it rebuilds
		/// rows, and the background worker calls it again with the newest queued selection.
		/// </summary>
		public Func<DataSelectParameter.Select, IEnumerable<StepDataSet>> FuncSetStepDataSet {
			get;
			set;
		}

		/// <summary>
		/// Returns the current selection, or null when nothing is selected. On null,
		/// GetGridDataList returns no rows and UpdateData returns false.
		/// </summary>
		public Func<NowSelectedData> FuncSetNowSelectData {
			get;
			set;
		}

		public MainData MainData => ViewModelBase.MainData;

		public AppConfig AppConfig => ViewModelBase.AppConfig;

		/// <summary>
		/// Copied into each StepGridData when the row is built, and again before each background
		/// Update, so a change reaches existing rows on the next update.
		/// </summary>
		public eACPhaseUnit ACPhaseUnit {
			get;
			set;
		}

		protected override int FixedRowNum => 2;

		/// <summary>
		/// The column lists are filled before the null check. A null funcSetStepDataSet throws
		/// ArgumentNullException only after that work is done. funcSetNowSelectData is stored
		/// without a check and is invoked directly later.
		/// </summary>
		public StepGridManager(GridDef.enOrderType OrderType, Func<DataSelectParameter.Select, IEnumerable<StepDataSet>> funcSetStepDataSet, Func<NowSelectedData> funcSetNowSelectData, Action funcSelectDataNum)
			: base()
		{
			// Must run before InitializeColData, which walks ColIDList and looks up
			// m_DynamicColIDDict.
			InitializeColIDList();
			if (funcSetStepDataSet == null) {
				throw new ArgumentNullException();
			}
			FuncSetStepDataSet = funcSetStepDataSet;
			FuncSetNowSelectData = funcSetNowSelectData;
			base.FuncSelectDataNum = funcSelectDataNum;
			m_OrderType = OrderType;
		}

		/// <summary>
		/// Fills ColIDList and ColGrpIDList. The fixed enums go first, then the generated columns.
		/// For each judge type, each code from 0 to MAX_JUDGE_CODE_VALUE gets two adjacent IDs, Num
		/// then Ratio. Example: StepJudge code 0 gets 68 (count) and 69 (ratio), code 1 gets 70 and
		/// 71. One group ID is added per code, starting at 6 after the six eColGrID values.
		/// </summary>
		private void InitializeColIDList()
		{
			foreach (eColID value in Enum.GetValues(typeof(eColID))) {
				ColIDList.Add((int)value);
			}
			foreach (eColGrID value2 in Enum.GetValues(typeof(eColGrID))) {
				ColGrpIDList.Add((int)value2);
			}
			// Generated IDs and group IDs continue right after the last fixed value. These
			// counters are shared by both judge kinds, so the StepOJudge block starts where the
			// StepJudge block ends.
			int num = ColIDList.Count();
			int num2 = ColGrpIDList.Count();
			int length = Enum.GetValues(typeof(eColID_DyDisp)).Length;
			// With N = MAX_JUDGE_CODE_VALUE + 1 codes, StepJudge takes IDs 68 to 68+2N-1 and
			// groups 6 to 6+N-1. StepOJudge then starts at ID 68+2N and group 6+N.
			foreach (eColID_DyJudge value3 in Enum.GetValues(typeof(eColID_DyJudge))) {
				eColID_DyJudge type = value3;
				for (int i = 0; i <= MAX_JUDGE_CODE_VALUE; i++) {
					foreach (eColID_DyDisp item in Enum.GetValues(typeof(eColID_DyDisp))) {
						ColIDList.Add(num);
						GridJudgeCountColParam.enGridColType enGridColType;
						JudgeGrpSet judgeGrpSet = new JudgeGrpSet {
							JudgeType = type,
							JudgeCode = i,
							DispType = item,
							ColID = num
						};
						// Each combination of judge kind and display type maps to one of four
						// column types. The default branch throws only if eColID_DyJudge gains a
						// member that this switch does not handle.
						switch (judgeGrpSet.JudgeType) {
						case eColID_DyJudge.StepJudge:
							enGridColType = ((judgeGrpSet.DispType != 0) ? GridJudgeCountColParam.enGridColType.Step_JudgeCode_Ratio : GridJudgeCountColParam.enGridColType.Step_JudgeCode_Count);
							break;
						case eColID_DyJudge.StepOJudge:
							enGridColType = ((judgeGrpSet.DispType != 0) ? GridJudgeCountColParam.enGridColType.Step_OJudge_Ratio : GridJudgeCountColParam.enGridColType.Step_OJudge_Count);
							break;
						default:
							throw new ArgumentException();
						}
						judgeGrpSet.JudgeCountColParam = new GridJudgeCountColParam();
						// Stores the column type and the code in the parameter object.
						// InitializeColData and UpdateDynamicColsVisible later read GridColType,
						// Code and CodeDefined from it.
						judgeGrpSet.JudgeCountColParam.RegJudgeCountColParam(enGridColType, (byte)judgeGrpSet.JudgeCode);
						m_DynamicColIDDict.Add(num, judgeGrpSet);
						num++;
					}
					// One group ID is added per code after both of its display columns, so the
					// count and the ratio column for a code share a group.
					ColGrpIDList.Add(num2);
					num2++;
				}
			}
		}

		/// <summary>
		/// Builds a fresh StepGridData for each set the delegate returns, in the delegate's order,
		/// with the current ACPhaseUnit applied.
		/// </summary>
		protected override List<object> GetGridDataList()
		{
			NowSelectedData nowSelectedData = FuncSetNowSelectData();
			if (nowSelectedData == null) {
				return new List<object>();
			}
			return (from e in FuncSetStepDataSet(nowSelectedData.NowSelected)
				select new StepGridData(m_OrderType, e, MainData) {
					ACPhaseUnit = ACPhaseUnit
				}).ToList<object>();
		}

		/// <summary>
		/// Returns false only when nothing is selected; every other path returns true. The
		/// synchronous part replaces the rows when needed. The per-row values are then updated
		/// asynchronously, so they may still be changing after this method returns.
		/// </summary>
		public override bool UpdateData(UpdateType UpType)
		{
			NowSelectedData nowSelectedData = FuncSetNowSelectData();
			if (nowSelectedData == null) {
				return false;
			}
			bool flag = true;
			bool IsDataUpdate = false;
			// Choose whether the row collection is replaced. IsDataUpdate is true only for
			// DataChanged and for unknown types, and it is passed on to UpdateDisplay.
			switch (UpType) {
			case UpdateType.CheckLength:
				// Rows are rebuilt here only when the row count differs from the source count.
				// Example: 120 rows shown and 118 sets returned means a rebuild; 120 and 120 means
				// no rebuild, even if the contents differ.
				flag = GridItemSource.Count() != FuncSetStepDataSet(nowSelectedData.NowSelected).Count();
				if (flag) {
					ResetSort(false);
				}
				break;
			case UpdateType.UpdateDispOnly:
				// Keeps the existing row objects. Only the filter, the column visibility and the
				// background value refresh below run.
				flag = false;
				break;
			case UpdateType.DataChanged:
			default:
				flag = true;
				IsDataUpdate = true;
				ResetSort(false);
				break;
			}
			// Rebuild path: new row objects replace the old ones under GridItemSourceLockObj. The
			// background loop takes the same lock, so it never walks a list that is half refilled.
			if (flag) {
				// Tells a background worker that is already running to stop at its next check,
				// because the rows it is updating are about to be replaced.
				UpdateCancel = true;
				lock (GridItemSourceLockObj) {
					GridItemSource.Clear();
					GridItemSource.AddRange((from e in FuncSetStepDataSet(nowSelectedData.NowSelected)
						select new StepGridData(m_OrderType, e, MainData) {
							ACPhaseUnit = ACPhaseUnit
						}));
				}
				// Called before UpdateDisplay so that the display works with the judge columns
				// that are visible for the new data.
				UpdateDynamicColsVisible();
				UpdateDisplay(IsDataUpdate);
				SortGridItemSource();
			}
			// Runs on every call, with or without a rebuild. The worker reads FilterHiddenList to
			// decide which rows to hide.
			UpdateFilterHiddenList();
			// With no rows there is nothing to refresh, and no worker is started.
			if (GridItemSource != null && GridItemSource.Any()) {
				UpdateDynamicColsVisible();
				// The names of the visible properties are taken here, on the calling thread, and
				// used later by the worker's Refresh pass.
				HashSet<string> PropName = GetVisibledPropName();
				// Each call queues its selection. A worker uses only the last queued entry and
				// drops the rest, so several quick calls end up as one update with the newest
				// selection.
				lock (SelectParamList) {
					SelectParamList.Add(nowSelectedData.NowSelected);
				}
				// The worker runs in two stages. First it raises UpdateCancel if work is pending.
				// Then it waits for UpdateLockObj, so only one worker at a time updates rows. A
				// worker that finds the queue already emptied by another worker does nothing.
				Task.Run((Action)delegate {
					// When a request is pending, stops a worker that is already inside UpdateLockObj.
					// This worker resets the flag to false only once it holds the lock itself.
					lock (SelectParamList) {
						if (SelectParamList.Count == 0) {
							return;
						}
						UpdateCancel = true;
					}
					DataSelectParameter.Select select;
					// Holding UpdateLockObj for the whole update, including the dispatcher call,
					// keeps workers from interleaving their row updates and row-visibility
					// changes.
					lock (UpdateLockObj) {
						lock (SelectParamList) {
							if (SelectParamList.Count == 0) {
								return;
							}
							// Only the newest selection is used. Clearing the list makes any
							// worker still waiting return at its queue check instead of repeating
							// the work.
							select = SelectParamList[SelectParamList.Count - 1];
							SelectParamList.Clear();
						}
						// Cleared only after this worker owns the lock. From here on, a true value
						// means that a newer request or a rebuild arrived in the meantime.
						UpdateCancel = false;
						HashSet<int> HiddenRows = new HashSet<int>();
						// Each set's DataNum is taken from a throwaway StepGridData so that rows
						// can be matched by DataNum and not by position. ToDictionary throws if
						// two sets give the same DataNum.
						Dictionary<uint, StepDataSet> source = (from e in FuncSetStepDataSet(@select)
							select new {
								DataNum = new StepGridData(m_OrderType, e, MainData).DataNum,
								DataSet = e
							}).ToDictionary(e => e.DataNum, e => e.DataSet);
						lock (GridItemSourceLockObj) {
							// Maps a row index to its DataNum, taken from a copy of OrderNumDict.
							// When that is empty, the source order is used instead. Example: sets
							// with DataNums 5, 7 and 9 give {0:5, 1:7, 2:9}.
							Dictionary<int, uint> dictionary = new Dictionary<int, uint>(OrderNumDict);
							if (!dictionary.Any()) {
								dictionary = source.Keys.Select((uint e, int i) => new {
									Elem = e,
									Idx = i
								}).ToDictionary(e => e.Idx, e => e.Elem);
							}
							// Every row index up to GridItemSource.Count must have an entry in
							// this map, because the indexer below throws when a key is missing.
							for (int i = 0; i < GridItemSource.Count; i++) {
								if (!UpdateCancel) {
									StepGridData stepGridData = GridItemSource[i] as StepGridData;
									// Row i is matched through its DataNum, so a row is updated
									// with its own set even when the grid order differs from the
									// source order.
									uint key = dictionary[i];
									if (FilterHiddenList.Contains(key)) {
										HiddenRows.Add(i);
									}
									// A row whose DataNum is missing from the new source keeps its
									// old values, but it can still be hidden by the filter.
									if (source.ContainsKey(key)) {
										stepGridData.ACPhaseUnit = ACPhaseUnit;
										stepGridData.Update(m_OrderType, source[key], MainData);
									}
									continue;
								}
								// Cancelled in the middle of the loop: some rows are already
								// updated, and the UI pass is skipped. The newer request does the
								// full work.
								return;
							}
						}
						// The grid rows belong to the UI thread, so visibility and refresh are
						// applied through its dispatcher. Invoke blocks this worker, which still
						// holds UpdateLockObj, until the pass ends.
						c1Grid.Dispatcher.Invoke((Action)delegate {
							using (c1Grid.Rows.DeferNotifications()) {
								for (int i = 0; i < c1Grid.Rows.Count(); i++) {
									// Rows in HiddenRows are hidden and all others are shown.
									// Visible is written only when it changes, which avoids extra
									// change notifications on rows that stay as they are.
									bool flag2 = !HiddenRows.Contains(i);
									if (c1Grid.Rows[i].Visible != flag2) {
										c1Grid.Rows[i].Visible = flag2;
									}
								}
								// A cancel seen here ends the pass before Invalidate and
								// FuncSelectDataNum run. The worker that raised the cancel does
								// them instead.
								foreach (object item in GridItemSource) {
									if (UpdateCancel) {
										return;
									}
									(item as StepGridData).Refresh(PropName);
								}
								// Runs after the row objects have refreshed their visible
								// properties, so the redraw shows the new values. The callback
								// then reports the data count.
								c1Grid.Invalidate(false);
								FuncSelectDataNum?.Invoke();
							}
						});
					}
				});
				// Returns as soon as the worker has been started, without waiting for it to
				// finish.
				return true;
			}
			return true;
		}

		/// <summary>
		/// Makes one ColInfoData for each column ID, keyed by that ID. Fixed columns are defined by
		/// hand. Generated columns take their property name, group and header from their
		/// JudgeGrpSet.
		/// </summary>
		protected override void InitializeColData()
		{
			// Clearing first lets the method run again without a duplicate-key exception from Add.
			ColDefDict.Clear();
			eColID index = eColID.StepNum_AllAbs;
			ColInfoData colInfoData = new ColInfoData("StepNum_AllAbs");
			colInfoData.SetWidth_Num(7);
			colInfoData.SetHeader(Resources.StepDataGrid_Header_StepNo);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.ValuesAndConditionNum;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.StepNum_AllRel;
			colInfoData = new ColInfoData("StepNum_AllRel");
			colInfoData.SetWidth_Num(7);
			colInfoData.SetHeader(Resources.StepDataGrid_Header_StepNo_AllRel);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.ValuesAndConditionNum;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.StepNum_AllPcRel;
			colInfoData = new ColInfoData("StepNum_AllPcRel");
			colInfoData.SetWidth_Num(7);
			colInfoData.SetHeader(Resources.StepDataGrid_Header_StepNo_AllPcRel);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.ValuesAndConditionNum;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.StepNum_CateAbs;
			colInfoData = new ColInfoData("StepNum_CateAbs");
			colInfoData.SetWidth_Num(7);
			colInfoData.SetHeader(Resources.StepDataGrid_Header_CatStepAbsNo);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.ValuesAndConditionNum;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.MeasCategory;
			colInfoData = new ColInfoData("MeasCategoryStr");
			colInfoData.SetWidth_MeasCategory(AppConfig.Localize);
			colInfoData.SetHeader(Resources.StepDataGrid_Header_MeasCategory);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Center);
			colInfoData.Filter = enFilterWindowType.Values;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.AssignedPieceNum_Abs;
			colInfoData = new ColInfoData("AssignedPieceNum_Abs");
			colInfoData.SetWidth_Num(6);
			colInfoData.SetHeader(Resources.StepDataGrid_Header_PieceNo);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.ValuesAndConditionNum;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.AssignedBlockNum;
			colInfoData = new ColInfoData("AssignedBlockNum");
			colInfoData.SetWidth_Num(6);
			colInfoData.SetHeader(Resources.StepDataGrid_Header_BlockNo);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.ValuesAndConditionNum;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.AssignedPieceClassNum;
			colInfoData = new ColInfoData("AssignedPieceClassNum");
			colInfoData.SetWidth_Num(6);
			colInfoData.SetHeader(Resources.StepDataGrid_Header_PieceClassNo);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.ValuesAndConditionNum;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.ActValue;
			colInfoData = new ColInfoData("ActValueStr");
			// The column displays the formatted string property, and RefDataName names the raw
			// value behind it, as the comment on the figure columns further down states for those
			// columns.
			colInfoData.RefDataName = "ActValue";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_ActValue);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_NumUnit;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.RefValue;
			colInfoData = new ColInfoData("RefValueStr");
			colInfoData.RefDataName = "RefValue";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_RefValue);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_NumUnit;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.UppLimAbs;
			colInfoData = new ColInfoData("UppLimAbsStr");
			colInfoData.RefDataName = "UppLimAbs";
			colInfoData.SetWidth_ValueWithUnit();
			// Group 0 is eColGrID.UppLim, so the Abs and % columns appear under a shared
			// upper-limit group header. The low-limit columns below use group 1, eColGrID.LowLim.
			colInfoData.SetHeader(0, Resources.StepDataGrid_Header_UppLim, Resources.StepDataGrid_Header_Abs);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_NumUnit;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.UppLimPer;
			colInfoData = new ColInfoData("UppLimPerStr");
			colInfoData.RefDataName = "UppLimPer";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader(0, Resources.StepDataGrid_Header_UppLim, "%");
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_PercentAbs;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.LowLimAbs;
			colInfoData = new ColInfoData("LowLimAbsStr");
			colInfoData.RefDataName = "LowLimAbs";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader(1, Resources.StepDataGrid_Header_LowLim, Resources.StepDataGrid_Header_Abs);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_NumUnit;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.LowLimPer;
			colInfoData = new ColInfoData("LowLimPerStr");
			colInfoData.RefDataName = "LowLimPer";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader(1, Resources.StepDataGrid_Header_LowLim, "%");
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_PercentAbs;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.ACPhase;
			colInfoData = new ColInfoData("ACPhaseStr");
			colInfoData.RefDataName = "ACPhase";
			colInfoData.SetWidth_Num(10);
			colInfoData.SetHeader(Resources.StepDataGrid_Header_ACPhase);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_NumUnit;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.MeasMode;
			colInfoData = new ColInfoData("MeasMode");
			colInfoData.SetWidth_Mode();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_MeasMode);
			colInfoData.Filter = enFilterWindowType.Values;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.MeasRange;
			colInfoData = new ColInfoData("MeasRangeStr");
			colInfoData.RefDataName = "MeasRange";
			colInfoData.SetWidth_Num(1);
			colInfoData.SetHeader("R");
			colInfoData.Filter = enFilterWindowType.Values;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.Jump;
			colInfoData = new ColInfoData("Jump");
			colInfoData.SetWidth_CheckBox();
			colInfoData.SetHeader("J");
			colInfoData.Filter = enFilterWindowType.Values;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.HPointNum_Rel;
			colInfoData = new ColInfoData("HPointNum_Rel_Str");
			colInfoData.RefDataName = "HPointNum_Rel";
			colInfoData.SetWidth_Num(6);
			// Group 4 is eColGrID.HPot, so the H point and H net columns share a header. The L
			// columns further down use group 5, eColGrID.LPot.
			colInfoData.SetHeader(4, "H", Resources.StepDataGrid_Header_Point);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.ValuesAndConditionNum;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.HNetNum;
			colInfoData = new ColInfoData("HNetNum_Str");
			colInfoData.RefDataName = "HNetNum";
			colInfoData.SetWidth_Num(6);
			colInfoData.SetHeader(4, "H", Resources.StepDataGrid_Header_Net);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.ValuesAndConditionNum;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.LPointNum_Rel;
			colInfoData = new ColInfoData("LPointNum_Rel_Str");
			colInfoData.RefDataName = "LPointNum_Rel";
			colInfoData.SetWidth_Num(6);
			colInfoData.SetHeader(5, "L", Resources.StepDataGrid_Header_Point);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.ValuesAndConditionNum;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.LNetNum;
			colInfoData = new ColInfoData("LNetNum_Str");
			colInfoData.RefDataName = "LNetNum";
			colInfoData.SetWidth_Num(6);
			colInfoData.SetHeader(5, "L", Resources.StepDataGrid_Header_Net);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.ValuesAndConditionNum;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.StepName;
			colInfoData = new ColInfoData("StepName");
			colInfoData.SetWidh_HalfAlphameric(12);
			colInfoData.SetHeader(Resources.StepDataGrid_Header_StepName);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Left);
			colInfoData.Filter = enFilterWindowType.Values;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.MeasValue;
			colInfoData = new ColInfoData("MeasValueStr");
			colInfoData.RefDataName = "MeasValue";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_MeasValue);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_NumUnit;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.MeasByRef;
			colInfoData = new ColInfoData("MeasByRefStr");
			colInfoData.RefDataName = "MeasByRef";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_MeasByRef);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_Percent;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.MeasByMean;
			colInfoData = new ColInfoData("MeasByMeanStr");
			colInfoData.RefDataName = "MeasByMean";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_MeasByMean);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_Percent;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.MeasByMedian;
			colInfoData = new ColInfoData("MeasByMedianStr");
			colInfoData.RefDataName = "MeasByMedian";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_MeasByMedian);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_Percent;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.z_Score;
			colInfoData = new ColInfoData("z_ScoreStr");
			colInfoData.RefDataName = "z_Score";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_z_Score);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_Num;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.SingularityDegree;
			colInfoData = new ColInfoData("SingularityDegreeStr");
			colInfoData.RefDataName = "SingularityDegree";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_SingularityDegree);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_Num;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.JudgmentCode;
			colInfoData = new ColInfoData("JudgmentCodeStr");
			colInfoData.SetWidth_Judge();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_JudgmentCode);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Center);
			colInfoData.Filter = enFilterWindowType.Values;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.OJudgment;
			colInfoData = new ColInfoData("OJudgmentStr");
			colInfoData.SetWidth_Judge();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_OJudgment);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Center);
			colInfoData.Filter = enFilterWindowType.Values;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.StatJudgmentCode;
			colInfoData = new ColInfoData("StatJudgmentCodeStr");
			colInfoData.SetWidth_Judge();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_StatJudgmentCode);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Center);
			colInfoData.Filter = enFilterWindowType.Values;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.ResultID;
			colInfoData = new ColInfoData("ResultID");
			colInfoData.SetWidth_Num(10);
			colInfoData.SetHeader(Resources.PieceDataGrid_Header_ResultID);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Values;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.ResultNum;
			colInfoData = new ColInfoData("ResultNum");
			colInfoData.SetWidth_Num(10);
			colInfoData.SetHeader(Resources.PieceDataGrid_Header_ResultNum);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.ValuesAndConditionNum;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.MachineID;
			colInfoData = new ColInfoData("MachineID");
			colInfoData.SetWidh_HalfAlphameric(8);
			colInfoData.SetHeader(Resources.StepDataGrid_Header_MachineID);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Left);
			colInfoData.Filter = enFilterWindowType.Values;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.Min;
			colInfoData = new ColInfoData("MinStr");
			colInfoData.RefDataName = "Min";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_Min);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_NumUnit;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.Max;
			colInfoData = new ColInfoData("MaxStr");
			colInfoData.RefDataName = "Max";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_Max);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_NumUnit;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.Mean;
			colInfoData = new ColInfoData("MeanStr");
			colInfoData.RefDataName = "Mean";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_Mean);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_NumUnit;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.StDev;
			colInfoData = new ColInfoData("StDevStr");
			colInfoData.RefDataName = "StDev";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_StDev);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_NumUnit;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.StDevByMean;
			colInfoData = new ColInfoData("StDevByMeanStr");
			colInfoData.RefDataName = "StDevByMean";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_StDevByMean);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_Percent;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.Median;
			colInfoData = new ColInfoData("MedianStr");
			colInfoData.RefDataName = "Median";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_Median);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_NumUnit;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.MAD;
			colInfoData = new ColInfoData("MADStr");
			colInfoData.RefDataName = "MAD";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_MAD);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_NumUnit;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.Cp;
			colInfoData = new ColInfoData("CpStr");
			colInfoData.RefDataName = "Cp";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader("Cp");
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_Num;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.Cpk;
			colInfoData = new ColInfoData("CpkStr");
			colInfoData.RefDataName = "Cpk";
			colInfoData.SetWidth_ValueWithUnit();
			colInfoData.SetHeader("Cpk");
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
			colInfoData.Filter = enFilterWindowType.Condition_Num;
			ColDefDict.Add((int)index, colInfoData);
			index = eColID.SheetSetID;
			colInfoData = new ColInfoData("SheetSetID");
			colInfoData.SetWidth_SheetSetID();
			colInfoData.SetHeader(Resources.StepDataGrid_Header_ResultGroup);
			colInfoData.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Left);
			colInfoData.Filter = enFilterWindowType.Values;
			ColDefDict.Add((int)index, colInfoData);
			// The columns of the step result list (StepResultGrid): one step over the results. Most
			// show a column of the step lists a second time.
			foreach (var copy in new[] {
				(eColID.Sheet, eColID.ResultNum), (eColID.SheetRel, eColID.StepNum_AllAbs), (eColID.PanelRel, eColID.AssignedBlockNum),
				(eColID.PieceClassAbs, eColID.AssignedPieceNum_Abs), (eColID.Panel, eColID.AssignedBlockNum), (eColID.Judge, eColID.JudgmentCode),
				(eColID.Value, eColID.MeasValue), (eColID.UppLim, eColID.UppLimAbs), (eColID.LowLim, eColID.LowLimAbs),
				(eColID.StepMeasAVG, eColID.Mean), (eColID.StepMeasSD, eColID.StDev), (eColID.StepMeasMax, eColID.Max),
				(eColID.StepMeasMin, eColID.Min), (eColID.StepMachineID, eColID.MachineID) }) {
				// Each source column is defined earlier in this method, before the copy that
				// refers to it is added.
				AddColInfo((int)copy.Item1, (int)copy.Item2);
			}
			// The Rank column shows the row's DataNum under the "No." header, which is the same
			// key the background update uses to match rows.
			AddColInfo((int)eColID.Rank, "DataNum", "No.", HorizontalAlignment.Right, enFilterWindowType.ValuesAndConditionNum).SetWidth_Num(6);
			AddColInfo((int)eColID.WorkDate, "WorkDate", "Date", HorizontalAlignment.Right, enFilterWindowType.Values).SetWidh_HalfAlphameric(8);
			AddColInfo((int)eColID.WorkTime, "WorkTime", "Time", HorizontalAlignment.Right, enFilterWindowType.Values).SetWidh_HalfAlphameric(5);
			// Figures of the measured values over the results: the text with its unit is shown, the
			// number is filtered and sorted.
			foreach (var figure in new[] {
				(eColID.StepMeasRange, "Range", "Range"), (eColID.StepMeasOffset, "Offset", "Offset"), (eColID.StepMeasRngOfst, "RangeOffset", "Range Offset"),
				(eColID.StepMeasRngCrePos, "ClearanceUpp", "Clearance +"), (eColID.StepMeasRngCreNeg, "ClearanceLow", "Clearance -"), (eColID.StepMeasRngCreTotal, "ClearanceTotal", "Clearance") }) {
				// Each entry gives the ID, the base property name and the header. The displayed
				// property is the base name plus "Str", and the raw value is the base name.
				colInfoData = AddColInfo((int)figure.Item1, figure.Item2 + "Str", figure.Item3, HorizontalAlignment.Right, enFilterWindowType.Condition_NumUnit);
				colInfoData.RefDataName = figure.Item2;
				colInfoData.SetWidth_ValueWithUnit();
			}
			// Walking ColIDList picks out the generated IDs in ascending order, so each count
			// column is defined before the ratio column that follows it.
			foreach (int colID in ColIDList) {
				if (!m_DynamicColIDDict.ContainsKey(colID)) {
					continue;
				}
				// The row type registers a property for this judge parameter and returns the name
				// to bind, so the column reads its count or ratio through that property.
				StepGridData.RegDynamicProp(m_DynamicColIDDict[colID].JudgeCountColParam, out string PropName);
				ColInfoData colInfoData2 = new ColInfoData(PropName);
				eColGrID value = eColGrID.StepJudge;
				string text = "";
				string text2 = "";
				switch (m_DynamicColIDDict[colID].JudgeCountColParam.GridColType) {
				case GridJudgeCountColParam.enGridColType.Step_JudgeCode_Count: {
					value = eColGrID.StepJudge;
					colInfoData2.SetWidth_Num(10);
					text = Resources.DataDefine_Step_JudgCode;
					if (m_DynamicColIDDict[colID].JudgeCountColParam.CodeDefined) {
						// A defined judge code is shown by its judgment name. An undefined code
						// leaves the second header line empty.
						text2 = DataDefine.GetStringFromJudg((eJudgmentCodeStep)m_DynamicColIDDict[colID].JudgeCountColParam.Code);
					}
					break;
				}
				case GridJudgeCountColParam.enGridColType.Step_JudgeCode_Ratio: {
					// Ratio columns also take a reference property as RefDataName, in the same way
					// the fixed columns pair their text with a raw value.
					StepGridData.RegDynamicPropRefBind(m_DynamicColIDDict[colID].JudgeCountColParam, out string PropRefName2);
					colInfoData2.RefDataName = PropRefName2;
					value = eColGrID.StepJudge;
					colInfoData2.SetWidth_Num(7);
					// The count column for the same code has the ID just before this one, because
					// InitializeColIDList gives each code Num and then Ratio. Example: ratio
					// column 69 sorts by count column 68.
					colInfoData2.SortParents = colID - 1;
					text = Resources.DataDefine_Step_JudgCode;
					if (m_DynamicColIDDict[colID].JudgeCountColParam.CodeDefined) {
						text2 = DataDefine.GetStringFromJudg((eJudgmentCodeStep)m_DynamicColIDDict[colID].JudgeCountColParam.Code);
					}
					break;
				}
				case GridJudgeCountColParam.enGridColType.Step_OJudge_Count: {
					value = eColGrID.StepOJudge;
					colInfoData2.SetWidth_Num(10);
					text = Resources.DataDefine_Step_OJudg;
					if (m_DynamicColIDDict[colID].JudgeCountColParam.CodeDefined) {
						// Here the header shows the plain code number. UpdateDynamicColsVisible
						// replaces it with the configured output-judgment name for codes that
						// exist in the configuration.
						text2 = m_DynamicColIDDict[colID].JudgeCountColParam.Code.ToString();
					}
					break;
				}
				case GridJudgeCountColParam.enGridColType.Step_OJudge_Ratio: {
					StepGridData.RegDynamicPropRefBind(m_DynamicColIDDict[colID].JudgeCountColParam, out string PropRefName);
					colInfoData2.RefDataName = PropRefName;
					value = eColGrID.StepOJudge;
					colInfoData2.SetWidth_Num(7);
					colInfoData2.SortParents = colID - 1;
					text = Resources.DataDefine_Step_OJudg;
					if (m_DynamicColIDDict[colID].JudgeCountColParam.CodeDefined) {
						text2 = m_DynamicColIDDict[colID].JudgeCountColParam.Code.ToString();
					}
					break;
				}
				}
				// Undefined codes start hidden. UpdateDynamicColsVisible later decides visibility
				// from the loaded data and the display flags.
				colInfoData2.Visible = m_DynamicColIDDict[colID].JudgeCountColParam.CodeDefined;
				colInfoData2.SetHeader((int)value, text, text2);
				colInfoData2.HorizAlignment = new HorizontalAlignment?(HorizontalAlignment.Right);
				// Judge-count columns have no filter window, unlike the fixed columns.
				colInfoData2.Filter = enFilterWindowType.None;
				ColDefDict.Add(colID, colInfoData2);
			}
		}

		/// <summary>
		/// Returns null for fixed column IDs, and callers use that to skip them.
		/// </summary>
		private GridJudgeCountColParam GetJudgeCountColParam(int colID)
		{
			GridJudgeCountColParam result = null;
			if (m_DynamicColIDDict.ContainsKey(colID)) {
				result = m_DynamicColIDDict[colID].JudgeCountColParam;
			}
			return result;
		}

		/// <summary>
		/// Moves every generated column of one judge kind to just after InsertCol in the current
		/// order. If InsertCol is not in ColsOrderList, IndexOf gives -1 and the position becomes
		/// 0.
		/// </summary>
		public void ChangeDynamicColsOrder(eColID InsertCol, eColID_DyJudge DyCol)
		{
			int num = ColsOrderList.IndexOf((int)InsertCol) + 1;
			IEnumerable<int> enumerable = from e in m_DynamicColIDDict.Values
				where e.JudgeType == DyCol
				select e.ColID;
			// All IDs go to the same position, and they are passed in reverse. If SetColsOrder
			// inserts at that position, each ID lands in front of the ones placed before it, so
			// the block ends up in its original order.
			foreach (int item in enumerable.Reverse()) {
				SetColsOrder(item, num);
			}
		}

		/// <summary>
		/// Moves the generated columns of one judge kind toward the end of the current order by
		/// passing each of them, in turn, the position of the current last slot.
		/// </summary>
		public void ChangeDynamicColsOrder_Last(eColID_DyJudge DyCol)
		{
			// Uses the last index of the order list as it is before any column is moved.
			int num = ColsOrderList.Count() - 1;
			IEnumerable<int> enumerable = from e in m_DynamicColIDDict.Values
				where e.JudgeType == DyCol
				select e.ColID;
			foreach (int item in enumerable) {
				SetColsOrder(item, num);
			}
		}

		/// <summary>
		/// Decides which generated columns are shown. A column with an undefined code is always
		/// hidden. Judge-code columns depend on the judgments present in the data, and output-judge
		/// columns depend on the configured output-judgment IDs.
		/// </summary>
		public void UpdateDynamicColsVisible()
		{
			bool NameUpdateFlag = false;
			// These are the output-judgment indices present in the configuration. Only codes in
			// this set can show an output-judge column.
			HashSet<int> hashSet = new HashSet<int>(MainData.DataConfig.OJudgementID.StepOutputJudgmentID.GetAllIndex());
			foreach (int colID in ColIDList) {
				GridJudgeCountColParam judgeCountColParam = GetJudgeCountColParam(colID);
				if (judgeCountColParam == null) {
					continue;
				}
				bool visible = false;
				// Visibility is rewritten for every generated column on each call, so a column
				// that was shown earlier is hidden again once its condition no longer holds.
				if (judgeCountColParam.CodeDefined) {
					switch (judgeCountColParam.GridColType) {
					case GridJudgeCountColParam.enGridColType.Step_JudgeCode_Count:
					case GridJudgeCountColParam.enGridColType.Step_JudgeCode_Ratio: {
						if (StepJudgeCountDisp) {
							eJudgmentCodeStep eJudgmentCodeStep2 = (eJudgmentCodeStep)judgeCountColParam.Code;
							// NG columns are always shown when judge counts are enabled. Other
							// codes appear only if the front or back data set contains that
							// judgment. Example: with only NG present, just the NG count and ratio
							// columns are visible.
							visible |= (eJudgmentCodeStep2 == eJudgmentCodeStep.NG);
							visible |= MainData.DataSet_Front.ExistJudgments.StepJudgmentCode.Contains(eJudgmentCodeStep2);
							visible |= MainData.DataSet_Back.ExistJudgments.StepJudgmentCode.Contains(eJudgmentCodeStep2);
						}
						break;
					}
					case GridJudgeCountColParam.enGridColType.Step_OJudge_Count:
					case GridJudgeCountColParam.enGridColType.Step_OJudge_Ratio: {
						// Both the count and the ratio column of a configured code become visible,
						// and both get the configured name as their second header line.
						if (StepOJudgeCountDisp && hashSet.Contains((int)judgeCountColParam.Code)) {
							visible = true;
							// GetElement is called with "" as the fallback, and the element it
							// returns is turned into the header text.
							string header = DataDefine.GetStringFromJudg(MainData.DataConfig.OJudgementID.StepOutputJudgmentID.GetElement((int)judgeCountColParam.Code, ""));
							ColDefDict[colID].SetHeader2(header);
							NameUpdateFlag = true;
						}
						break;
					}
					}
				}
				ColDefDict[colID].Visible = visible;
			}
			// The header refresh runs only once, after the loop, and only if some output-judge
			// header changed.
			if (NameUpdateFlag) {
				UpdateColsHeader();
			}
		}
	}
}
