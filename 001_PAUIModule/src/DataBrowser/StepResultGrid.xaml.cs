/*
 * Shows every result of one selected step across a statistics range in a grid, and keeps that grid
 * in line with a shared selection. When the view model's selection subject raises DataSelected,
 * the handler compares the new parameter with the stored NowSelected, decides whether columns,
 * rows or both must be rebuilt, and then reselects the matching row. The grid manager is given
 * GetStepDataSet, GetNowSelectedData and SelectNowSelectedData as callbacks, and these read
 * NowSelected or the passed parameter together with the shared MainData. A row the user picks is
 * sent back through Notify as a result ID and step number, and PA update events from the view
 * model reload the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PAData;
using PAUIModule.DataBrowser.GridBrowserItem;
using PAUIModule.DataGrid;

namespace PAUIModule.DataBrowser
{
	/// <summary>
	/// StepResultGrid.xaml の相互作用ロジック
	/// </summary>
	public partial class StepResultGrid : UserControl
	{
		/// <summary>
		/// データグリッドビューのマネージャオブジェクト
		/// </summary>
		readonly StepGridManager Manager;

		/// <summary>選択中の対象 取得</summary>
		DataSelectParameter.Select NowSelected = null;

		//===============================================================================================
		#region ViewModel

		/// <summary>
		/// データグリッドビューのModel
		/// </summary>
		public VM ViewModel
		{
			// Returns null if DataContext holds anything other than a VM, so the constructor must
			// assign the VM before it subscribes through this property.
			get { return this.DataContext as VM; }
		}

		#region 更新処理
		/// <summary>
		/// 選択内容に変更が加えられた
		/// </summary>
		/// <param name="Parameter"></param>
		private void DataSelect_DataSelected(DataSelectParameter.Select Parameter)
		{
			// Both flags start false and UpdateType starts as DataChanged. A first selection after
			// none keeps DataChanged, and every later reload switches to CheckLength.
			bool IsNeedUpdateData = false;
			bool IsNeedUpdateColumn = false;
			DataGrid.ManagerBase.UpdateType UpdateType = DataGrid.ManagerBase.UpdateType.DataChanged;
			// A first selection after none rebuilds both columns and rows. A null Parameter sets
			// no flag, clears NowSelected and leaves the grid as it is.
			if (NowSelected == null && Parameter != null)
			{
				IsNeedUpdateData = true;
				IsNeedUpdateColumn = true;
			}
			if (NowSelected != null && Parameter != null)
			{
				// The data set is looked up for the new surface, and the sheet-location and
				// step-mapping comparisons below use it for both the old and the new selection.
				PAData.AllDataSet DataSet = Common.ViewModelBase.MainData.GetAllDataSet(Parameter.Surface);
				// Any change of surface, range kind or range ID reloads the rows, because each of
				// them changes the set of result IDs that GetStepDataSet collects.
				if (NowSelected.Surface != Parameter.Surface)
				{
					IsNeedUpdateData = true;
					UpdateType = DataGrid.ManagerBase.UpdateType.CheckLength;
				}
				if (NowSelected.StatRange != Parameter.StatRange)
				{
					IsNeedUpdateData = true;
					UpdateType = DataGrid.ManagerBase.UpdateType.CheckLength;
				}
				if (NowSelected.StatRangeID != Parameter.StatRangeID)
				{
					IsNeedUpdateData = true;
					UpdateType = DataGrid.ManagerBase.UpdateType.CheckLength;
				}
				// A change of unit also reloads the rows, because the row lists and the statistics
				// lookups differ per unit.
				if (NowSelected.StatUnit != Parameter.StatUnit)
				{
					IsNeedUpdateData = true;
					UpdateType = DataGrid.ManagerBase.UpdateType.CheckLength;
					IsNeedUpdateColumn = true;        //ブロック⇔ピースクラスが変わった場合はグリッドの項目を変更しないといけないので、IsNeedUpdateColumn = trueとする
				}
				// In Panel units the rows and statistics depend on the sheet location of the
				// selected result, so a change of sheet location reloads.
				if (Parameter.StatUnit == PAData.eStatUnit.Panel && !IsNeedUpdateData && DataSet.GetSheetLocationID(NowSelected.ResultID) != DataSet.GetSheetLocationID(Parameter.ResultID))
				{
					IsNeedUpdateData = true;
					UpdateType = DataGrid.ManagerBase.UpdateType.CheckLength;
				}
				// Whether a step change reloads depends on the unit. Panel and Sheet rows hold
				// only the one selected step, so any change reloads. Block rows already hold the
				// same relative step in every block, so a move from relative step 5 in block 1 to
				// relative step 5 in block 2 only moves the highlight. PieceClass reloads when the
				// piece class or the relative step within the class differs.
				if (NowSelected.StepNum_AllAbs != Parameter.StepNum_AllAbs)
				{
					switch (Parameter.StatUnit)
					{
						case PAData.eStatUnit.Panel:
						case PAData.eStatUnit.Sheet:
							IsNeedUpdateData = true;
							UpdateType = DataGrid.ManagerBase.UpdateType.CheckLength;
							break;

						case PAData.eStatUnit.Block:
							if (DataSet.GetStepNum_AllRel(NowSelected.StepNum_AllAbs) != DataSet.GetStepNum_AllRel(Parameter.StepNum_AllAbs))
							{
								IsNeedUpdateData = true;
								UpdateType = DataGrid.ManagerBase.UpdateType.CheckLength;
							}
							break;

						case PAData.eStatUnit.PieceClass:
							if (DataSet.GetAssignedPieceClassNum(NowSelected.StepNum_AllAbs) != DataSet.GetAssignedPieceClassNum(Parameter.StepNum_AllAbs) || DataSet.GetStepNum_AllPcRel(NowSelected.StepNum_AllAbs) != DataSet.GetStepNum_AllPcRel(Parameter.StepNum_AllAbs))
							{
								IsNeedUpdateData = true;
								UpdateType = DataGrid.ManagerBase.UpdateType.CheckLength;
							}
							break;
						default: break;
					}
				}
			}

			// NowSelected is assigned from Clone before the updates below, because UpdateColumn,
			// GetNowSelectedData and SelectNowSelectedData all read it.
			NowSelected = Parameter?.Clone();

			// Columns are rebuilt before the rows reload. The row is reselected last, even when
			// nothing reloaded, so a step change that needs no reload still moves the highlight.
			if (IsNeedUpdateColumn) { UpdateColumn(); }
			if (IsNeedUpdateData) { Manager.UpdateData(UpdateType); }
			SelectNowSelectedData();
		}
		#endregion

		#region PA更新
		/// <summary>
		/// PA更新
		/// </summary>
		/// <param name="Param"></param>
		public void PAUpdate(PAUpdateParam Param)
		{
			// Reloads with the update type that ManagerBase derives from the PA update parameter,
			// whatever the current selection is.
			Manager.UpdateData(DataGrid.ManagerBase.GetUpdateTypeFromUpdateParam(Param));
		}
		#endregion

		#endregion

		///<summary>コンストラクタ</summary>
		public StepResultGrid()
		{
			this.InitializeComponent();
			// The VM must be assigned before the next two lines, which subscribe through
			// ViewModel.
			this.DataContext = new VM();
			this.ViewModel.DataSelect.DataSelected += DataSelect_DataSelected;
			this.ViewModel.PAUpdateEvent += this.PAUpdate;

			// The manager gets the Custom order type and three callbacks into this control: the
			// row source, the current-selection and expected-length source, and the reselect
			// routine.
			Manager = new StepGridManager(
				GridDef.enOrderType.Custom,
				GetStepDataSet,
				GetNowSelectedData,
				SelectNowSelectedData);
			Manager.Initialize(grid);
			Manager.SelectedItemChanged += new EventHandler(Manager_SelectedItemChanged);
			// Both judge-count displays are turned off for this grid.
			Manager.StepJudgeCountDisp = false;
			Manager.StepOJudgeCountDisp = false;
		}

		/// <summary>
		/// 列の状態を更新する
		/// </summary>
		private void UpdateColumn()
		{
			// With no selection the layout falls back to the Sheet unit.
			eStatUnit e_StatUnit = NowSelected?.StatUnit ?? eStatUnit.Sheet;

			// Every column is hidden first and then only the listed ones are shown. Block adds
			// PanelRel and SheetRel, PieceClass adds PieceClassAbs and Panel, and Panel and Sheet
			// add neither.
			Manager.SetColsVisibleAll(false);
			Manager.SetColsVisible(new Dictionary<int, bool>()
			{
				{(int)StepGridManager.eColID.Rank, true},
				{(int)StepGridManager.eColID.Sheet, true },
				{(int)StepGridManager.eColID.PanelRel, e_StatUnit == eStatUnit.Block},
				{(int)StepGridManager.eColID.SheetRel, e_StatUnit == eStatUnit.Block},
				{(int)StepGridManager.eColID.PieceClassAbs, e_StatUnit == eStatUnit.PieceClass},
				{(int)StepGridManager.eColID.Panel, e_StatUnit == eStatUnit.PieceClass},
				{(int)StepGridManager.eColID.Judge, true},
				{(int)StepGridManager.eColID.WorkDate, true },
				{(int)StepGridManager.eColID.WorkTime, true },
				{(int)StepGridManager.eColID.Value, true },
				{(int)StepGridManager.eColID.UppLim, true },
				{(int)StepGridManager.eColID.LowLim, true },
				{(int)StepGridManager.eColID.StepMeasAVG, true },
				{(int)StepGridManager.eColID.StepMeasSD, true },
				{(int)StepGridManager.eColID.StepMeasMax, true },
				{(int)StepGridManager.eColID.StepMeasMin, true },
				{(int)StepGridManager.eColID.StepMeasRange, true },
				{(int)StepGridManager.eColID.StepMeasOffset, true },
				{(int)StepGridManager.eColID.StepMeasRngOfst, true },
				{(int)StepGridManager.eColID.StepMeasRngCrePos, true },
				{(int)StepGridManager.eColID.StepMeasRngCreNeg, true },
				{(int)StepGridManager.eColID.StepMeasRngCreTotal, true },
				{(int)StepGridManager.eColID.StepMachineID, true }
			});
			// Dynamic column visibility is refreshed after the static settings above.
			Manager.UpdateDynamicColsVisible();
			// Header flags are cleared and Sheet is always set. PanelRel is added in Block units
			// and PieceClassAbs in PieceClass units.
			Manager.SetColsAsHeaderAllFalse();
			Manager.SetColsAsHeader((int)StepGridManager.eColID.Sheet, true);
			switch (e_StatUnit)
			{
				case eStatUnit.Panel:
					break;
				case eStatUnit.Sheet:
					break;
				case eStatUnit.Block:
					Manager.SetColsAsHeader((int)StepGridManager.eColID.PanelRel, true);
					break;
				case eStatUnit.PieceClass:
					Manager.SetColsAsHeader((int)StepGridManager.eColID.PieceClassAbs, true);
					break;
				default:
					break;
			}
			// The order lists every static column, hidden ones included, so the layout stays the
			// same when the unit changes.
			Manager.SetColsOrder(new List<int>() {
				(int)StepGridManager.eColID.Rank,
				(int)StepGridManager.eColID.Sheet,
				(int)StepGridManager.eColID.PanelRel,
				(int)StepGridManager.eColID.SheetRel,
				(int)StepGridManager.eColID.PieceClassAbs,
				(int)StepGridManager.eColID.Panel,
				(int)StepGridManager.eColID.Judge,
				(int)StepGridManager.eColID.WorkDate,
				(int)StepGridManager.eColID.WorkTime,
				(int)StepGridManager.eColID.Value,
				(int)StepGridManager.eColID.UppLim,
				(int)StepGridManager.eColID.LowLim,
				(int)StepGridManager.eColID.StepMeasAVG,
				(int)StepGridManager.eColID.StepMeasSD,
				(int)StepGridManager.eColID.StepMeasMax,
				(int)StepGridManager.eColID.StepMeasMin,
				(int)StepGridManager.eColID.StepMeasRange,
				(int)StepGridManager.eColID.StepMeasOffset,
				(int)StepGridManager.eColID.StepMeasRngOfst,
				(int)StepGridManager.eColID.StepMeasRngCrePos,
				(int)StepGridManager.eColID.StepMeasRngCreNeg,
				(int)StepGridManager.eColID.StepMeasRngCreTotal,
				(int)StepGridManager.eColID.StepMachineID
			});
			// The two dynamic judge columns are repositioned relative to the Jump column.
			Manager.ChangeDynamicColsOrder(StepGridManager.eColID.Jump, StepGridManager.eColID_DyJudge.StepJudge);
			Manager.ChangeDynamicColsOrder(StepGridManager.eColID.Jump, StepGridManager.eColID_DyJudge.StepOJudge);

			// The limit columns use resource headers with a line break in place of their default
			// text.
			Manager.SetHeader((int)StepGridManager.eColID.UppLim, Properties.Resources.StepDataGrid_Header_UppLim_LineBreak);
			Manager.SetHeader((int)StepGridManager.eColID.LowLim, Properties.Resources.StepDataGrid_Header_LowLim_LineBreak);

			// Applies the header text set above to the grid.
			Manager.UpdateColsHeader();
		}

		#region 選択中のデータ取得
		/// <summary>
		/// 選択中のデータを取得する
		/// </summary>
		/// <returns></returns>
		public NowSelectedData GetNowSelectedData()
		{
			// With nothing selected the manager gets null in place of a selection and a length.
			if (this.NowSelected == null) { return null; }

			PAData.AllDataSet DataSet = Common.ViewModelBase.MainData.GetAllDataSet(this.NowSelected.Surface);
			var ResultIDAll = Common.ViewModelBase.MainData.GetResultID(this.NowSelected.Surface, this.NowSelected.StatRange, this.NowSelected.StatRangeID);
			int RecordCount = 0;

			// DataLength per unit, for n result IDs in the range: Sheet gives n. Panel counts only
			// the IDs that share the selected result's sheet location. Block gives n ×
			// MaxBlockNum, so 10 results with 4 blocks give 40. PieceClass gives n × the number of
			// pieces in the selected step's piece class. Any other unit leaves 0.
			switch (this.NowSelected.StatUnit)
			{
				case eStatUnit.Panel:
					RecordCount = ResultIDAll.Where(e => DataSet.GetSheetLocationID(e) == DataSet.GetSheetLocationID(this.NowSelected.ResultID)).Count();
					break;
				case eStatUnit.Sheet:
					RecordCount = ResultIDAll.Count();
					break;
				case eStatUnit.Block:
					RecordCount = ResultIDAll.Count() * (int)DataSet.MaxBlockNum;
					break;
				case eStatUnit.PieceClass:
					RecordCount = ResultIDAll.Count() * DataSet.GetPieceNumsInPieceClass(DataSet.GetAssignedPieceClassNum(this.NowSelected.StepNum_AllAbs)).Count;
					break;
			}

			// The returned selection is another Clone of NowSelected.
			return new NowSelectedData()
			{
				NowSelected = this.NowSelected?.Clone(),
				DataLength = RecordCount
			};
		}
		#endregion

		#region データ取得
		/// <summary>
		/// データを取得する
		/// </summary>
		/// <param name="SelectParam"></param>
		/// <returns></returns>
		public IEnumerable<StepDataSet> GetStepDataSet(DataSelectParameter.Select SelectParam)
		{
			PAData.MainData MainData = PAUIModule.Common.ViewModelBase.MainData;
			// Returns an empty sequence when there is no main data or no selection, so the grid
			// shows no rows.
			if (MainData == null || SelectParam == null) { return Enumerable.Empty<StepDataSet>(); }
			PAData.AllDataSet DataSet = MainData.GetAllDataSet(SelectParam.Surface);
			// The selected step supplies the absolute, relative and piece-class step numbers used
			// by each unit.
			PAData.StepData SelectStep = DataSet.GetStepData(SelectParam.StepNum_AllAbs);
			var ResultIDAll = MainData.GetResultID(SelectParam.Surface, SelectParam.StatRange, SelectParam.StatRangeID).ToList();

			IEnumerable<StepResult> List;
			// Panel keeps only the results at the selected result's sheet location. Sheet takes
			// every result for the one step. Block and PieceClass build one (result, absolute
			// step) pair for each result and each block or piece.
			switch (SelectParam.StatUnit)
			{
				case eStatUnit.Panel:
					ResultIDAll = ResultIDAll.Where(e => DataSet.GetSheetLocationID(e) == DataSet.GetSheetLocationID(SelectParam.ResultID)).ToList();
					List = DataSet.GetStepResult(ResultIDAll, SelectStep.StepNum_AllAbs).ToList();
					break;
				case eStatUnit.Sheet:
					List = DataSet.GetStepResult(ResultIDAll, SelectStep.StepNum_AllAbs).ToList();
					break;
				case eStatUnit.Block:
					// In Block units the relative step is mapped back to an absolute step in every
					// block. For example, relative step 3 yields one pair per block for each
					// result, each pair holding that block's absolute step number.
					uint StepNum_Rel = DataSet.GetStepNum_AllRel(SelectStep.StepNum_AllAbs);
					List = DataSet.GetStepResult(
						ResultIDAll
						.SelectMany(r =>
							DataSet.GetBlockDataAll().Select(b =>
								new stID_Num(r, DataSet.GetStepNum_AllAbs(b.BlockNum, StepNum_Rel))
								)
							)
						).ToList();
					break;
				case eStatUnit.PieceClass:
					var PieceNums = DataSet.GetPieceNumsInPieceClass(SelectStep.AssignedPieceClassNum);
					List = DataSet.GetStepResult(
						ResultIDAll
						.SelectMany(r =>
							PieceNums.Select(p =>
								new stID_Num(r, DataSet.GetStepNum_AllAbs_Pc(p, SelectStep.StepNum_AllPcRel))
								)
							)
						).ToList();
					break;
				default:
					List = new List<StepResult>();
					break;
			}

			// Rows are ordered by result number and then by absolute step. List is materialized,
			// so the loop below and the final Select walk the same order.
			var Result = List.OrderBy(e => e.ResultNum).ThenBy(e => e.StepNum_AllAbs);


			//Manager.StepJudgeCount用辞書作成
			Dictionary<uint, Dictionary<uint, uint>> IDStepNumDict = new Dictionary<uint, Dictionary<uint, uint>>();
			uint v = 1;
			foreach (PAData.StepResult item in Result)
			{
				if (!IDStepNumDict.ContainsKey(item.ResultID))
				{
					IDStepNumDict.Add(item.ResultID, new Dictionary<uint, uint>());
				}
				IDStepNumDict[item.ResultID].Add(item.StepNum_AllAbs, v);
				v++;
			}

			// The Select is deferred, so each enumeration by the manager rebuilds the StepDataSet
			// objects and repeats the lookups.
			return Result.Select(e =>
			{
				StepDataSet NewDataSet = new StepDataSet();
				NewDataSet.Surface = SelectParam.Surface;
				StepData StepData = DataSet.GetStepData(e.StepNum_AllAbs);
				NewDataSet.StepData = StepData;
				NewDataSet.StepResult = e;
				// Each row takes its position from the dictionary built above.
				NewDataSet.CustomDataNum = IDStepNumDict[e.ResultID][e.StepNum_AllAbs];

				// Statistics follow the unit. Panel uses the selected result's sheet location,
				// Block uses the relative step, and PieceClass uses the class and the relative
				// step within the class. If an ID-stat source returns null, StepResultIDStat stays
				// null.
				switch (SelectParam.StatUnit)
				{
					case eStatUnit.Panel:
						PAData.ResultDetail SelectResult = DataSet.GetResultDetail(SelectParam.ResultID);
						NewDataSet.StepStat = DataSet.GetStepStat_UnitPanel(SelectParam.StatRange, SelectParam.StatRangeID, SelectResult.SheetLocationID, StepData.StepNum_AllAbs);
						NewDataSet.StepMeasStat = DataSet.GetStepMeasStat_UnitPanel(SelectParam.StatRange, SelectParam.StatRangeID, SelectResult.SheetLocationID, StepData.StepNum_AllAbs);
						NewDataSet.StepResultIDStat = DataSet.GetResultIDStat_UnitSheet(SelectParam.StatRange, SelectParam.StatRangeID)?.Get(e.ResultID, StepData.StepNum_AllAbs);    //Manager.StepJudgeCount用
						break;
					case eStatUnit.Sheet:
						NewDataSet.StepStat = DataSet.GetStepStat_UnitSheet(SelectParam.StatRange, SelectParam.StatRangeID, StepData.StepNum_AllAbs);
						NewDataSet.StepMeasStat = DataSet.GetStepMeasStat_UnitSheet(SelectParam.StatRange, SelectParam.StatRangeID, StepData.StepNum_AllAbs);
						NewDataSet.StepResultIDStat = DataSet.GetResultIDStat_UnitSheet(SelectParam.StatRange, SelectParam.StatRangeID)?.Get(e.ResultID, StepData.StepNum_AllAbs);    //Manager.StepJudgeCount用
						break;
					case eStatUnit.Block:
						NewDataSet.StepStat = DataSet.GetStepStat_UnitBlock(SelectParam.StatRange, SelectParam.StatRangeID, StepData.StepNum_AllRel);
						NewDataSet.StepMeasStat = DataSet.GetStepMeasStat_UnitBlock(SelectParam.StatRange, SelectParam.StatRangeID, StepData.StepNum_AllRel);
						NewDataSet.StepResultIDStat = DataSet.GetResultIDStat_UnitBlock(SelectParam.StatRange, SelectParam.StatRangeID)?.Get(e.ResultID, StepData.StepNum_AllAbs);    //Manager.StepJudgeCount用
						break;
					case eStatUnit.PieceClass:
						NewDataSet.StepStat = DataSet.GetStepStat_UnitPieceClass(SelectParam.StatRange, SelectParam.StatRangeID, StepData.AssignedPieceClassNum, StepData.StepNum_AllPcRel);
						NewDataSet.StepMeasStat = DataSet.GetStepMeasStat_UnitPieceClass(SelectParam.StatRange, SelectParam.StatRangeID, StepData.AssignedPieceClassNum, StepData.StepNum_AllPcRel);
						NewDataSet.StepResultIDStat = DataSet.GetResultIDStat_UnitPieceClass(SelectParam.StatRange, SelectParam.StatRangeID)?.Get(e.ResultID, StepData.StepNum_AllAbs);    //Manager.StepJudgeCount用
						break;
				}

				NewDataSet.StatRange = SelectParam.StatRange;
				// The outline text comes from the whole data set, the period or the lot. Custom
				// and SearchResult leave StatRangeOutLine unset.
				switch (SelectParam.StatRange)
				{
					case eStatRange.All:
						NewDataSet.StatRangeOutLine = Common.UILibrary.GetString(DataSet, Common.UILibrary.ResultIDContainerNameType.Short);
						break;
					case eStatRange.Period:
						NewDataSet.StatRangeOutLine = Common.UILibrary.GetString(MainData.GetSheetSet_Period(SelectParam.StatRangeID), Common.UILibrary.ResultIDContainerNameType.Short);
						break;
					case eStatRange.Lot:
						NewDataSet.StatRangeOutLine = Common.UILibrary.GetString(MainData.GetSheetSet_Lot(SelectParam.StatRangeID), Common.UILibrary.ResultIDContainerNameType.Short);
						break;
					case eStatRange.Custom:
						break;
					case eStatRange.SearchResult:
						break;
				}

				//マシンID
				PAData.ResultDetail rel = DataSet.GetResultDetail(e.ResultID);
				// The machine ID and the test time are set only when the result detail has a
				// nonzero ResultID. Otherwise the row keeps the default values.
				if (rel.ResultID != 0)
				{
					NewDataSet.MachineID = rel.MachineID;
					NewDataSet.TestStart = rel.TestStart;
				}	
				return NewDataSet;
			});
		}
		#endregion

		#region イベントハンドラ
		/// <summary>
		/// 選択中の行がアクティブになった
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Manager_SelectedItemChanged(object sender, EventArgs e)
		{
			// Nothing is sent when there is no selected row or when it is not a StepGridData.
			StepGridData nowGrid = Manager.GetSelectedData() as StepGridData;
			if (nowGrid != null)
			{
				// Reports the picked row as a step element and marks both the result ID and the
				// element number as changed.
				var Param = new DataSelectParameter.Notify()
				{
					IsResultIDChanged = true,
					ResultID = nowGrid.ResultID,
					IsElementNumChanged = true,
					ElementKind = DataSelectParameter.eElementKind.Step,
					ElementNum = nowGrid.StepNum_AllAbs
				};
				ViewModel.DataSelect.Notify(Param, PAUIModule.Common.ViewModelBase.MainData);
			}
		}

		/// <summary>
		/// 選択中のデータを選択する
		/// </summary>
		private void SelectNowSelectedData()
		{
			if (NowSelected != null)
			{
				// Matches the row whose result ID and absolute step both equal the stored
				// selection.
				Manager.SelectData(r =>
				{
					var g = r as StepGridData;
					if (g == null) { return false; }
					return (g.ResultID == NowSelected.ResultID && g.StepNum_AllAbs == NowSelected.StepNum_AllAbs);
				}, false);
			}
		}

		/// <summary>
		/// 表示リセットボタン処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ResetDispButton_Click(object sender, RoutedEventArgs e)
		{

			// Both calls are null-conditional, and they reset the filter definition and then the
			// sort.
			this.Manager?.UpdateFilterDefine(true);
			this.Manager?.ResetSort(true);
		}
		#endregion

		//===============================================================================================
		#region 内部クラス ---------- クラス名 ----------

		/// <summary>
		/// DataGridResultのView Model
		/// </summary>
		/// <remarks>VMクラスすべてにつける。とりあえず、共通的なIDataSelectable機能をつける。</remarks>
		public class VM : Common.ViewModelBase, IDataSelectable
		{
			#region プロパティ & イベント

			/// <summary> 選択オブジェクト取得 </summary>
			/// <remarks> 選択が変わったときなどにイベントが発生する。イベントの仕様は <see cref="PAUIModule.DataSelectSubject">DataSelectSubject</see> を参照。 </remarks>
			public DataSelectSubject DataSelect { get; } = new DataSelectSubject();

			#region PAUpdate
			/// <summary>
			/// PA更新時のイベント処理 プロパティ用
			/// </summary>
			/// <param name="sender"></param>
			/// <param name="Param"></param>
			protected override void OnPAUpdated(object sender, PAUpdateParam Param)
			{
				// Forwards PA updates to PAUpdateEvent, which the control's constructor wires to
				// PAUpdate.
				this.PAUpdateEvent?.Invoke(Param);
			}

			/// <summary>
			/// PA更新時イベント
			/// </summary>
			/// <remarks>
			/// PA更新時、PA更新があると呼ばれる。
			/// <para>引数が全体表示(nonvisible以外)されているUserControlに送られる。</para>
			/// </remarks>
			public event Action<PAUpdateParam> PAUpdateEvent;
			#endregion

			#endregion
		}
		#endregion
	}
}
