/*
 * Builds a CSV table of per-step values for the currently selected surface, statistic unit and
 * range, both as an on-screen preview and as a file. The nested VM holds the export options, and
 * each option setter, a changed data selection or a relevant update notification regenerates
 * SampleText through CreateCSVText with 20-row limits. CreateCSVText joins the rows from GetHeader
 * and GetBody and hands them to Library.ConvertToCSV. The export command checks licensing and asks
 * for a path. It then writes the unlimited text on a BackgroundWorker while a modal wait dialog is
 * shown, and finishes with a slide-in notice or an error box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using Prism.Commands;
using Microsoft.Win32;
using System.IO;
using PAUIModule.Common;
using System.Windows.Documents;
using PAUIModule.Icon;
using PAData;
using PAData.Extension.EnumerableEx;
using PAData.Common;

namespace PAUIModule.DataBrowser
{
	/// <summary>
    /// CSV書き出しウインドウ
	/// </summary>
	public partial class ExportCSV : UserControl
	{
		/// <summary>
		/// Returns null if DataContext has been replaced by something that is not a VM.
		/// </summary>
		public VM ViewModel { get { return (DataContext as VM); } }

		public ExportCSV()
		{
			this.InitializeComponent();
			// The VM subscribes to its own DataSelect in its constructor, so selections reach it
			// as soon as the control exists.
			this.DataContext = new VM();
		}

		/// <summary>
		/// Chooses the value written per cell: Meas writes the filtered measured value, and SD
		/// writes SingularityDegree from the statistic buffer that matches the selected unit.
		/// </summary>
		public enum ExportTarget
		{
			Meas,
			SD,
		}

		public class VM : ViewModelBase, IDataSelectable
		{
			#region パブリック プロパティ

			public bool ExportHeader
			{
				get { return _ExportHeader; }
				set
				{
					SetProperty(ref _ExportHeader, value);
					// The preview is rebuilt after every assignment, even when SetProperty found
					// the value unchanged.
					UpdateSampleText();
				}
			}
			private bool _ExportHeader = true;

			public bool ExportColumnHeader
			{
				get { return _ExportColumnHeader; }
				set
				{
					SetProperty(ref _ExportColumnHeader, value);
					UpdateSampleText();
				}
			}
			private bool _ExportColumnHeader = true;

			public bool ExportRowHeader
			{
				get { return _ExportRowHeader; }
				set
				{
					SetProperty(ref _ExportRowHeader, value);
					UpdateSampleText();
				}
			}
			private bool _ExportRowHeader = true;

			public bool SkipNullSteps
			{
				get { return _SkipNullSteps; }
				set
				{
					SetProperty(ref _SkipNullSteps, value);
					UpdateSampleText();
				}
			}
			private bool _SkipNullSteps = true;

			public ExportTarget ExportTarget
			{
				get { return _ExportTarget; }
				set
				{
					SetProperty(ref _ExportTarget, value);
					UpdateSampleText();
				}
			}
			/// <summary>
			/// Left unassigned, so it starts as Meas, the first enum member.
			/// </summary>
			private ExportTarget _ExportTarget;

			public int SigDigitNum
			{
				get { return _SigDigitNum; }
				set
				{
					SetProperty(ref _SigDigitNum, value);
					UpdateSampleText();
				}
			}
			/// <summary>
			/// Number of significant digits in exported values; GetBody turns it into the format
			/// "e" + (n - 1), so 4 gives "e3" and 12.345 prints as 1.235e+001.
			/// </summary>
			private int _SigDigitNum = 4;

			public string SampleText
			{
				get { return _SampleText; }
				set { SetProperty(ref _SampleText, value); }
			}
			private string _SampleText = "";
			
			public DelegateCommand ExportCommand
			{
				// Created lazily on first access and then reused.
				get { return _ExportCommand ?? (_ExportCommand = new DelegateCommand(ExecuteExportCommand, CanExecuteExportCommand)); }
			}
			private DelegateCommand _ExportCommand;
			
			#endregion

			private void ExecuteExportCommand()
			{
				SaveFileDialog Dialog = new SaveFileDialog();
				Dialog.Filter = "(*.csv)|*.csv";

                // The license check and the pro-function test run before the file dialog, so an
                // unlicensed user returns silently without being asked for a path.
                MainData.LicenseManager?.Check();

                if (MainData.CanUseProFunc() == false)
                    return;

                if (Dialog.ShowDialog() == false)
					return;

				try
                {
                    // The file is overwritten, not appended, and Encoding.UTF8 makes StreamWriter
                    // write a byte-order mark first.
                    using(StreamWriter sw = new StreamWriter(Dialog.FileName, false, Encoding.UTF8))
                    {
                        //書き出し準備
                        BackgroundWorker bw = new BackgroundWorker();
                        // Runs on the worker thread and builds the full text with no row limits,
                        // so large data sets are formatted off the UI thread.
                        bw.DoWork += (sender, e) =>
                        {
							sw.Write(CreateCSVText(false));
						};

                        //書き出し
                        Common.DialogBackgroundWorkerWait ng = new Common.DialogBackgroundWorkerWait(bw);
                        ng.Owner = Main;
                        ng.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        ng.ViewModel.IsIndeterminate = true;
                        ng.ViewModel.IsCancelButtonEnabled = false;
                        ng.ViewModel.ShowCancelButton = false;
                        ng.ViewModel.Message = Properties.Resources.MainWindow_SavingData;
                        // The using block disposes the writer only after ShowDialog returns.
                        ng.ShowDialog();
                    }

                    //スライドインメッセージ
                    var message = new TextBlock();
                    message.Text = Properties.Resources.ExportCSV_CSVSaved;
                    message.Margin = new Thickness(3);

                    var icon = new Icon.File();
                    icon.Text = ".csv";
                    icon.FontWeight = FontWeights.Bold;
                    icon.FontSize = 16;
                    icon.Width = 56;
                    icon.Height = 42;
                    icon.Margin = new Thickness(3);
                    icon.HorizontalAlignment = HorizontalAlignment.Center;

                    var panel = new StackPanel();
                    panel.MinWidth = 200;
                    panel.MinHeight = 80;
                    panel.Children.Add(message);
                    panel.Children.Add(icon);

                    MainWindow.Main.ShowSlideInMessage(panel, new Thickness(10), MainWindow.eMessageStyle.Info, SlideInMessage.eShowPosition.BottomRight, 5.0);
                }
				catch
				{
					// Reports failure for exceptions thrown on this thread, such as an invalid or
					// locked path when the writer opens.
					Common.MessageBox.Show(Properties.Resources.Message_FailedSaving, Properties.Resources._Error, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
				}
			}

			private bool CanExecuteExportCommand()
			{
				// Export is always enabled; missing data only produces an empty body.
				return true;
			}

			public DataSelectSubject DataSelect { get; } = new DataSelectSubject();

			private void DataSelect_DataSelected(DataSelectParameter.Select Parameter)
			{
				// The preview is refreshed only when surface, unit, range or range ID changes;
				// other differences in the parameter are stored but trigger no rebuild.
				bool IsUpdated = false;

				if (NowSelected != null)
				{
					if (NowSelected.Surface != Parameter.Surface) IsUpdated = true;
					if (NowSelected.StatUnit != Parameter.StatUnit) IsUpdated = true;
					if (NowSelected.StatRange != Parameter.StatRange) IsUpdated = true;
					if (NowSelected.StatRangeID != Parameter.StatRangeID) IsUpdated = true;
				}
				else
				{
					// The first selection always counts as a change.
					IsUpdated = true;
				}

				// Stores a clone of the parameter, and GetHeader and GetBody read all selection
				// values from it.
				NowSelected = Parameter.Clone();

				if (IsUpdated)
					UpdateSampleText();
			}

			protected override void OnPAUpdated(object sender, PAUpdateParam Param)
			{
				// Any one of these six flags is enough to rebuild the preview.
				if (Param.IsTestDataUpdated ||
					Param.IsResultDataUpdated ||
					Param.IsDataConfigUpdated ||
					Param.IsAppConfigUpdated ||
					Param.IsPageChanged ||
                    Param.IsLicenseUpdated
                    )
                {
					UpdateSampleText();
				}
			}

			private DataSelectParameter.Select NowSelected;

			public VM()
			{
				DataSelect.DataSelected += DataSelect_DataSelected;
			}

			//フォーマットに合わせてサンプル テキストを書き出し
			private void UpdateSampleText()
			{
				// In preview mode both header and body are capped at 20 rows, and "..." marker
				// rows are appended.
				SampleText = CreateCSVText(true, 20, 20);
			}

			/// <summary>
			/// With IsSample set, a "..." row follows the header (when exported) and the body, to
			/// show that the preview is cut. With the default limits the whole data set is written.
			/// </summary>
			private String CreateCSVText(bool IsSample, int HeaderMaxLine = Int32.MaxValue, int BodyMaxLine = Int32.MaxValue)
			{
				List<List<String>> OutputData = new List<List<string>>();

				// ヘッダ
				if (ExportHeader)
				{
					OutputData.AddRange(GetHeader(HeaderMaxLine));

					if(IsSample)
						OutputData.Add(new List<string> { "..." });
                }

				// 本体
				OutputData.AddRange(GetBody(BodyMaxLine));
				if (IsSample)
					OutputData.Add(new List<string> { "..." });

				// 書き出し
				return Library.ConvertToCSV(OutputData);
			}

			/// <summary>
			/// Returns no rows until a selection exists. Seven fixed rows (#Header, test data path,
			/// block, piece, step and in-block step counts, result file count) plus a label row
			/// come first, then one row per result. With MaxLine 20 the loop stops at 21 rows and
			/// the trim keeps 20, so 12 result rows survive.
			/// </summary>
			private List<List<String>> GetHeader(int MaxLine)
			{
				if (NowSelected == null) return new List<List<String>>();

				var OutputData = new List<List<String>>();
				var OutputLineStr = new List<String>();

				var DataSet = MainData.GetAllDataSet(NowSelected.Surface);
				List<ResultDetail> Result = new List<ResultDetail>();

				Result = DataSet.GetResultDetail(MainData.GetResultID(NowSelected.Surface, NowSelected.StatRange, NowSelected.StatRangeID)).ToList();

				OutputData.Add(new List<string> { "#Header" });
				OutputLineStr = new List<string>();
				OutputLineStr.Add("Test data");
				OutputLineStr.Add(DataSet.AnalyzingConfig.TestDataPath);
				OutputData.Add(OutputLineStr);
				OutputLineStr = new List<string>();
				OutputLineStr.Add("Block count");
				OutputLineStr.Add(DataSet.MaxBlockNum.ToString());
				OutputData.Add(OutputLineStr);
				OutputLineStr = new List<string>();
				OutputLineStr.Add("Piece count");
				OutputLineStr.Add(DataSet.MaxPieceNum.ToString());
				OutputData.Add(OutputLineStr);

				OutputLineStr = new List<string>();
				OutputLineStr.Add("Step count");
				OutputLineStr.Add(DataSet.MaxStepNum_All.ToString());
				OutputData.Add(OutputLineStr);
				OutputLineStr = new List<string>();
				OutputLineStr.Add("Step count in a block");
				OutputLineStr.Add(DataSet.StepNumInBlock_All.ToString());
				OutputData.Add(OutputLineStr);
				OutputLineStr = new List<string>();
				OutputLineStr.Add("Result file count");
				OutputLineStr.Add(Result.Count.ToString());
				OutputData.Add(OutputLineStr);
				OutputLineStr = new List<string>();
				OutputLineStr.Add("Result data (Result num and file path)");
				OutputData.Add(OutputLineStr);

				foreach (var l in Result.OrderBy(e => e.ResultNum))
				{
					if (OutputData.Count > MaxLine) break;

					OutputLineStr = new List<string>();
					OutputLineStr.Add(l.ResultNum.ToString());
					// Each result row holds its number followed by all step file paths and then
					// all piece file paths, so row widths vary.
					foreach (var FilePath in l.ResultFile.GetStepFileList().Concat(l.ResultFile.GetPieceFileList()))
					{
						OutputLineStr.Add(FilePath);
					}
					OutputData.Add(OutputLineStr);
				}

				if (OutputData.Count > MaxLine) return OutputData.Take(MaxLine).ToList();

				return OutputData;
			}

			/// <summary>
			/// Returns no rows until a selection exists. Output is a "#Data" row, an optional
			/// column-label row, then one row per step; row steps are absolute for Sheet, relative
			/// to the block for Block, and relative to the piece class for Piece.
			/// </summary>
			private List<List<String>> GetBody(int MaxLine)
			{
				if (NowSelected == null) return new List<List<String>>();

				var OutputData = new List<List<String>>();
				var OutputLineStr = new List<String>();

				//フォーマット
				string ValueFormat = "e" + (SigDigitNum - 1).ToString();

				var DataSet = MainData.GetAllDataSet(NowSelected.Surface);

				List<ResultBPSet> PrintedRBs = new List<ResultBPSet>();
				List<ResultDetail> Result = new List<ResultDetail>();

				Result = DataSet.GetResultDetail(MainData.GetResultID(NowSelected.Surface, NowSelected.StatRange, NowSelected.StatRangeID)).ToList();

				// Defines the columns. Sheet gives one column per result with BPNum 0; Block and
				// Piece give one column per result and index from 1 to the maximum. For example, 2
				// results and 3 blocks give 6 columns ordered 1_1, 1_2, 1_3, 2_1, 2_2, 2_3. A None
				// unit throws.
				switch (NowSelected.StatUnit)
				{
					case eStatUnit.None:
						throw new NotImplementedException();
					case eStatUnit.Sheet:
						PrintedRBs = Result.OrderBy(e => e.ResultNum).Select(e => new ResultBPSet(e.ResultID, e.ResultNum, 0)).ToList();
						break;
					case eStatUnit.Block:
						PrintedRBs = Result.OrderBy(e => e.ResultNum).SelectMany(e => EnumerableEx.Range(1u, DataSet.MaxBlockNum).Select(b => new ResultBPSet(e.ResultID, e.ResultNum, b))).ToList();
						break;
					case eStatUnit.Piece:
						PrintedRBs = Result.OrderBy(e => e.ResultNum).SelectMany(e => EnumerableEx.Range(1u, DataSet.MaxPieceNum).Select(p => new ResultBPSet(e.ResultID, e.ResultNum, p))).ToList();
						break;
					default:
						throw new NotImplementedException();
				}

                //ヘッダ テキスト
                switch (NowSelected.StatUnit)
				{
					case eStatUnit.None:
						throw new NotImplementedException();
					case eStatUnit.Sheet:
						OutputLineStr = new List<String>();
						OutputLineStr.Add("#Data");
						if (ExportRowHeader)
						{
							OutputLineStr.Add("Row : Step num");
						}

						if (ExportColumnHeader)
						{
							OutputLineStr.Add("Column : Result num");
						}

						OutputData.Add(OutputLineStr);
						break;
					case eStatUnit.Block:
						OutputLineStr = new List<String>();
						OutputLineStr.Add("#Data");
						if (ExportRowHeader)
						{
							OutputLineStr.Add("Row : Step num (Rel.)");
						}

						if (ExportColumnHeader)
						{
							OutputLineStr.Add("Column : Result num & Block num");
						}

						OutputData.Add(OutputLineStr);
						break;

					case eStatUnit.Piece:
						OutputLineStr = new List<String>();
						OutputLineStr.Add("#Data");
						if (ExportRowHeader)
						{
							OutputLineStr.Add("Row : Step num (Rel. in Piece)");
						}

						if (ExportColumnHeader)
						{
							OutputLineStr.Add("Column : Result num & Piece num");
						}

						OutputData.Add(OutputLineStr);
						break;
					default:
						throw new NotImplementedException();
				}

				//数値
				var BodyData = new List<List<String>>();
				if (ExportColumnHeader)
				{
					OutputLineStr = new List<String>();

					if (ExportRowHeader)
					{
					    // Empty cell placed above the row-header column, so the labels line up
					    // with the value columns.
					    OutputLineStr.Add(""); // XデータRowを入れる。
                    }

					foreach (var rb in PrintedRBs.Take(MaxLine))
					{
						// BPNum 0 marks a sheet column labelled by result number only; other
						// columns are labelled ResultNum_BPNum, such as 3_2.
						if (rb.BPNum == 0)
							OutputLineStr.Add(rb.ResultNum.ToString());
						else
							OutputLineStr.Add(rb.ResultNum.ToString() + "_" + rb.BPNum.ToString());
					}

					BodyData.Add(OutputLineStr);
				}

				// Meas uses the filtered measurement under the current app and data configs. SD
				// looks up the statistic buffer on every call and yields NaN if the buffer or the
				// step entry is missing.
				Func<StepResult, float> GetValue = sdata =>
				{
					switch (ExportTarget)
					{
						case ExportTarget.Meas:
							return sdata.GetMeasValue_Filtered(AppConfig, MainData.DataConfig);
						case ExportTarget.SD:
							ResultIDStatBuffer buf = null;
							switch (NowSelected.StatUnit)
							{
								case eStatUnit.Sheet:
								case eStatUnit.None:
									buf = DataSet.GetResultIDStat_UnitSheet(NowSelected.StatRange, NowSelected.StatRangeID);
									break;
								case eStatUnit.Block:
									buf = DataSet.GetResultIDStat_UnitBlock(NowSelected.StatRange, NowSelected.StatRangeID);
									break;
								case eStatUnit.Piece:
									buf = DataSet.GetResultIDStat_UnitPieceClass(NowSelected.StatRange, NowSelected.StatRangeID);
									break;
							}
							return buf?.Get(sdata.ResultID, sdata.StepNum_AllAbs)?.SingularityDegree ?? float.NaN;
						default:
							throw new NotImplementedException();
					}
				};
				Func<StepResult, float> GetValueSelector = e => GetValue(e);
				// NaN becomes an empty cell; other values use the exponent format derived from
				// SigDigitNum.
				Func<float, string> FormatSelector = e => double.IsNaN(e) ? "" : e.ToString(ValueFormat);
				switch (NowSelected.StatUnit)
				{
					case eStatUnit.None:
						throw new NotImplementedException();
					case eStatUnit.Sheet:
						// Rows run over absolute step numbers 1 to MaxStepNum_All, reading one
						// StepResult per result column.
						for (UInt32 StepNum = 1; StepNum <= DataSet.MaxStepNum_All; StepNum++)
						{
							// The count includes the "#Data" row and the column-label row already
							// built, so the loop stops once rows exceed MaxLine, and the final
							// Take trims the extra row.
							if (OutputData.Count + BodyData.Count > MaxLine) break;

							var blk = DataSet.GetStepResult(PrintedRBs.Select(e => e.ResultID), StepNum);
							var values = blk.Select(GetValueSelector).ToList();

							//スキップするかどうかの設定がついている場合は、データがない箇所を除く
							if (SkipNullSteps)
							{
								// A step is dropped when every column is NaN. With no columns the
								// list is empty, All returns true and every step is skipped.
								if (values.All(e => double.IsNaN(e)))
								{
									continue;
								}
							}

							OutputLineStr = new List<String>();
							if (ExportRowHeader)
								OutputLineStr.Add(StepNum.ToString());
							OutputLineStr.AddRange(values.Select(FormatSelector));
							BodyData.Add(OutputLineStr);
						}
						break;
					case eStatUnit.Block:
						for (UInt32 StepNum_AllRel = 1; StepNum_AllRel <= DataSet.StepNumInBlock_All; StepNum_AllRel++)
						{
							if (OutputData.Count + BodyData.Count > MaxLine) break;

							// Each column's block number and the relative step are turned into an
							// absolute step number, so row k reads step k of every block.
							var blk = DataSet.GetStepResult(PrintedRBs.Select(e => new stID_Num(e.ResultID, DataSet.GetStepNum_AllAbs(e.BPNum, StepNum_AllRel))));
							var values = blk.Select(GetValueSelector).ToList();

							//スキップするかどうかの設定がついている場合は、データがない箇所を除く
							if (SkipNullSteps)
							{
								if (values.All(e => double.IsNaN(e)))
								{
									continue;
								}
							}

							OutputLineStr = new List<String>();
							if (ExportRowHeader)
								OutputLineStr.Add(StepNum_AllRel.ToString());
							OutputLineStr.AddRange(values.Select(FormatSelector));
							BodyData.Add(OutputLineStr);
						}
						break;

					case eStatUnit.Piece:
						var pcLs = DataSet.GetPieceClassDataAll();
						// The row count is the largest TotalStepsCount among piece classes, or 0
						// when there are none, which leaves the body without value rows.
						UInt32 MaxStepNum_AllPcRel = pcLs.Any() ? pcLs.Max(e => e.TotalStepsCount) : 0;

						for (UInt32 StepNum_AllPcRel = 1; StepNum_AllPcRel <= MaxStepNum_AllPcRel; StepNum_AllPcRel++)
						{
							if (OutputData.Count + BodyData.Count > MaxLine) break;

							// As in Block mode, but the step is relative to the piece given by the
							// column's BPNum.
							var blk = DataSet.GetStepResult(PrintedRBs.Select(e => new stID_Num(e.ResultID, DataSet.GetStepNum_AllAbs_Pc(e.BPNum, StepNum_AllPcRel))));
							var values = blk.Select(GetValueSelector).ToList();


							//スキップするかどうかの設定がついている場合は、データがない箇所を除く
							if (SkipNullSteps)
							{
								if (values.All(e => double.IsNaN(e)))
								{
									continue;
								}
							}

							OutputLineStr = new List<String>();
							if (ExportRowHeader)
								OutputLineStr.Add(StepNum_AllPcRel.ToString());
							OutputLineStr.AddRange(values.Select(FormatSelector));
							BodyData.Add(OutputLineStr);
						}
						break;

					default:
						throw new NotImplementedException();
				}

				// Body rows follow the header rows here, so the final trim to MaxLine also counts
				// the "#Data" and label rows.
				OutputData.AddRange(BodyData);
				//データ本体が長い時はここで打ち切る。
				if (OutputData.Count > MaxLine) return OutputData.Take(MaxLine).ToList();

				return OutputData;
			}
		}
		/// <summary>
		/// Describes one output column: the result it reads and, for Block and Piece units, the
		/// block or piece number; 0 means a whole-sheet column.
		/// </summary>
		private class ResultBPSet
		{
			public UInt32 ResultID { get; }
			public UInt32 ResultNum { get; }
			public UInt32 BPNum { get; } // Block num or Piece num

			public ResultBPSet(UInt32 ResultID, UInt32 ResultNum, UInt32 BPNum)
			{
				this.ResultID = ResultID;
				this.ResultNum = ResultNum;
				this.BPNum = BPNum;
			}
		}
	}
}
