/*
 * Provides a debug panel whose buttons run standalone tools against the loaded measurement data
 * and against services reached through MainWindow.Main. The tools export front-side measured
 * values as CSV, show MainData as indented JSON, and score CSV rows with a PiecePCAModel's
 * singularity degree. They also fill two matrix browsers with random test sheets, match log lines
 * to lot statistics, and start a server or check for and download a newer version. Shared state is
 * the VM set as DataContext plus the app-wide MainData and AppConfig read through ViewModelBase.
 * Each handler builds what it needs itself, so no call order is required between buttons.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using Newtonsoft.Json;

using PAData;
using PAData.Common;
using PAData.Extension.EnumerableEx;
using PAData.Reader;
using PAUIModule.Common;

using MathNet.Numerics.LinearAlgebra;

namespace PAUIModule.DebugTools
{
	/// <summary>
	/// ControlDebug_Norrarix.xaml の相互作用ロジック
	/// </summary>
	public partial class ControlDebug_Norrarix : UserControl
	{
		/// <summary>
		/// Yields null if DataContext is later replaced by anything other than a VM.
		/// </summary>
		public VM ViewModel { get { return DataContext as VM; } }
		public ControlDebug_Norrarix()
		{
			InitializeComponent();

			DataContext = new VM();

			// Caps digital zoom per browser: the single-sheet view allows 100, the wrapped
			// multi-sheet view 32.
			this.SingleBrowser.ViewModel.ItemDigitalZoomMax	= 100;
			this.WrapBrowser.ViewModel.ItemDigitalZoomMax	= 32;
		}
		public class VM : ViewModelBase
		{
			public string Val { get; set; }

			DataBrowser.MatrixBrowserItem.ColorRange _ColorRange;
			public DataBrowser.MatrixBrowserItem.ColorRange ColorRange
			{
				get { return _ColorRange; }
				set { SetProperty(ref _ColorRange, value); }
			}

			/// <summary>
			/// Holds no field of its own; it reads and writes the flag on FVManager, so the setter
			/// raises PropertyChanged itself instead of going through SetProperty.
			/// </summary>
			public bool DEBUG_NotRunFV {
				get {  return MainWindow.Main.ViewModel.FVManager.DEBUG_NotRunFV; }
				set { MainWindow.Main.ViewModel.FVManager.DEBUG_NotRunFV = value; RaisePropertyChanged(); }
			}
		}

		private void SaveMeasCSVFrontBlockButton_Click(object sender, RoutedEventArgs e)
		{
			var MainData				= ViewModelBase.MainData;
			var DataSet					= MainData.DataSet_Front;

			// A step counts as used only when its filtered value is not NaN; used steps are then
			// written with their unfiltered value, others as the text NaN.
			Func<StepResult, bool> IsUsed	= (StepResult s) => !float.IsNaN(s.GetMeasValue_Filtered(ViewModelBase.AppConfig, MainData.DataConfig));

			var Dialog					= new SaveFileDialog();
			Dialog.Filter				= "(*.csv)|*.csv";
			// ShowDialog returns bool?, so only an explicit false cancels; a null result carries
			// on to the save.
			if (Dialog.ShowDialog() == false) return;		

			try
			{
				// FileMode.Create truncates any existing file at the chosen path.
				using (var fs = new FileStream(Dialog.FileName, FileMode.Create, FileAccess.Write))
				using (var sw = new StreamWriter(fs))
				{
					var sb			=new StringBuilder();
					var ElemIndex	= DataSet.GetResultID(DataSet.Surface, MainData.AllowedResultID);
					foreach (var PositionInWafer in ElemIndex)
					{
						// Writes one CSV row per wafer position and block, covering steps
						// 1..StepNumInBlock_All mapped to absolute step numbers; 3 positions with
						// MaxBlockNum 2 give 6 rows.
						for (uint BlockNum=1; BlockNum<=DataSet.MaxBlockNum; ++BlockNum)
						{
							var DataArray	= DataSet.GetStepResult(PositionInWafer, EnumerableEx.Range(1u, DataSet.StepNumInBlock_All).Select(i=>DataSet.GetStepNum_AllAbs(BlockNum, i)));
							var Out			= DataArray.ConvertToCSV(r=>IsUsed(r) ? r.MeasValue_NotFiltered.ToString() : "NaN");
							sb.AppendLine(Out);
						}					
					}

					sw.Write(sb.ToString());
				}
			}
			catch
			{
				// Any exception while opening, building or writing collapses into this single
				// message box.
				Common.MessageBox.Show("失敗");
			}
		}

		private void MainDataToXMLButton_Click(object sender, RoutedEventArgs e)
		{
			var Main					= MainWindow.Main;
			var MainData				= Main.MainData;

			// Serializes the whole MainData graph and shows it in a modal text dialog centred on
			// the main window; the dialog result is not used.
			var MainDataText		= JsonConvert.SerializeObject(MainData, Formatting.Indented);
			var Dialog				= new DialogTextBox();
			Dialog.ViewModel.TextBoxText= MainDataText;
			Dialog.Owner			= Main;
			Dialog.WindowStartupLocation
									= WindowStartupLocation.CenterOwner;
			var Result				=Dialog.ShowDialog();
		}

		private void SD_Debug_Button_Click(object sender, RoutedEventArgs e)
		{
			var Model				= new PiecePCAModel();
			// The type is kept so that reflection can reach the non-public SetData below.
			var type				= Model.GetType();

			var OpenDialog								= new OpenFileDialog();
			OpenDialog.Filter							= "(*.csv)|*.csv";
			if (OpenDialog.ShowDialog() == false) return;

			var TestMat									= new List<List<float>>();
			try
			{
				using (var fs = new FileStream(OpenDialog.FileName, FileMode.Open))
				using (var sr=new StreamReader(fs))
				{
					while (sr.EndOfStream == false)
					{
						var Line						= sr.ReadLine();
						var data						= Line.Split(',').ToArray();
						// Cells that fail to parse become NaN instead of aborting the read; each
						// CSV line becomes one matrix row.
						TestMat.Add(data.Select(f=>float.TryParse(f, out var a) ? a : float.NaN).ToList());
					}
				}
			}
			catch
			{
				Common.MessageBox.Show("失敗");
				return;
			}

			var Mat										= Matrix<float>.Build.DenseOfRows(TestMat);

			var setdata_method							= type.GetMethod("SetData", System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.InvokeMethod);

			// SetData receives the rows as float lists plus column ids 1..ColumnCount, so a
			// 3-column file passes [1, 2, 3].
			setdata_method.Invoke(Model, new object[]{
				Mat.EnumerateRows().Select(r=>r.ToList()).ToList()
				,EnumerableEx.Range(1u, (uint)Mat.ColumnCount).ToList()
			});

			// Each row is scored separately, and the resulting vectors are stacked into a double
			// matrix shown beside the original, both to three decimals.
			var SdMat									= Matrix<double>.Build.DenseOfRowVectors(Mat.EnumerateRows().Select(r => Model.CalcSingularityDegree(r)));

			ArrayGrid_Org.Set		(Mat				, v=>v.ToString("F3"));
			ArrayGrid_SD .Set		(SdMat				, v=>v.ToString("F3"));
		}

		private void button_Click(object sender, RoutedEventArgs e)
		{
			WrapBrowser.Add(GetDummy(10));
		}

		/// <summary>
		/// Builds Count sheets that all share one random 30x30 matrix; each sheet is a 2-row by
		/// 3-column grid, with each cell placed with roughly 90% chance through its own SetData
		/// call.
		/// </summary>
		List<DataBrowser.MatrixBrowserItem.IMatrixBrowsable> GetDummy(int Count)
		{
			var list					= new List<DataBrowser.MatrixBrowserItem.IMatrixBrowsable>();

			// Maps values from 0 to 1 onto the Parula colour map.
			Func<double, Color> color	= value => DoubleToColor(value, DataBrowser.ColorMap.Parula, 1, 0);

			var rand					= new Random();
			var mat						= new double[30,30];
			for (var y=0; y<mat.GetLength(0); ++y)
				for (var x=0; x<mat.GetLength(1); ++x)
					mat[y,x]			= rand.NextDouble();

			for (var i=0; i<Count; ++i)
			{
				var xmax				= 2;
				var ymax				= 3;

				var sheet				= new DataBrowser.MatrixBrowserItem.MatrixSheetBitmap<double>();
				sheet.SetFrame(new DataBrowser.MatrixBrowserItem.MatrixFrameInfo{
					PieceSpace				= 3,
					SheetBackground			= Brushes.Blue,
					SheetPadding			= new Thickness(2),
					PieceBorderThickness	= new Thickness(1),
					PieceBorderBrush		= Brushes.Red,
				});

			    for (var y = 0; y < xmax; ++y)
			    {
			        for (var x = 0; x < ymax; ++x)
			        {
						if (rand.NextDouble() > 0.1)
				            sheet.SetData(new[]{ new Tuple<int, int, double[,]>(y, x, mat) }, true);
			        }
			    }
				sheet.Draw(color, true);
				list.Add(sheet);
			}
			return list;
		}

		Color DoubleToColor(double value, DataBrowser.ColorMap ColorMap, double Maximum, double Minimum)
		{
			// An empty map or a range with Maximum <= Minimum yields a default Color.
			if (ColorMap == null || ColorMap.Any() == false)
				return new Color();

			if (Maximum <= Minimum)
				return new Color();

			// Values at or beyond the ends clamp to the first or last map entry.
			if (value <= Minimum)
				return ColorMap.FirstOrDefault();

			if (Maximum <= value)
				return ColorMap.LastOrDefault();

			// Splits the range into Count equal buckets; with Minimum 0, Maximum 1 and 4 colours,
			// value 0.6 gives bucket width 0.25 and index 2.
			var range				= (Maximum - Minimum) / ColorMap.Count;

			var index				= (int)((value-Minimum) / range);
			// Guards the computed index against floating-point rounding at the bucket edges.
			if (0 <= index && index < ColorMap.Count)
				return ColorMap[index];

			return new Color();
		}

		private void button1_Click(object sender, RoutedEventArgs e)
		{
			Func<double, Color> color	= value => DoubleToColor(value, DataBrowser.ColorMap.Parula, 1, 0);

			var rand					= new Random();
			var mat						= new double[30,30];
			for (var y=0; y<mat.GetLength(0); ++y)
				for (var x=0; x<mat.GetLength(1); ++x)
					mat[y,x]			= rand.NextDouble();

			// Builds one 30-row by 20-column grid and passes all placed cells in a single SetData
			// call.
			var xmax					= 30;
			var ymax					= 20;

			var sheet					= new DataBrowser.MatrixBrowserItem.MatrixSheetBitmap<double>();
			sheet.SetFrame(new DataBrowser.MatrixBrowserItem.MatrixFrameInfo());
			var TupleList				= new List<Tuple<int, int, double[,]>>();
		    for (var y = 0; y < xmax; ++y)
		    {
		        for (var x = 0; x < ymax; ++x)
		        {
					if (rand.NextDouble() > 0.1)
						TupleList.Add(new Tuple<int,int,double[,]>(y,x,mat));
		        }
		    }
		    sheet.SetData(TupleList, true);
			sheet.Draw(color, true);

			SingleBrowser.Add(sheet);
		}

		private void ValderiaReadLogButton_Click(object sender, RoutedEventArgs ev)
		{
			// Indexes lot sheet sets by LotName; ToDictionary throws on a duplicate name before
			// the dialog opens.
			var LotSets					= ViewModelBase.MainData.GetSheetSetAll_Lot().Select(e=>e as SheetSet_Lot).Where(e=>e!=null).ToDictionary(e=>e.LotName, e=>e);

			var DataSet					= ViewModelBase.MainData.DataSet_Front;

			var OpenFileDialog			= new OpenFileDialog();
			OpenFileDialog.Filter		= "*.log|*.log";
			// Unlike the CSV handlers, a null dialog result is treated as cancel here.
			if(!(OpenFileDialog.ShowDialog()??false)) return;

			var path					= OpenFileDialog.FileName;


			var sb						= new StringBuilder();

			using(var sr = new StreamReader(path))
			{
				while(!sr.EndOfStream)
				{
					try
					{
						// Each line is comma-separated: field 0 is the lot, field 1 a file name,
						// field 4 the step number; a short line or bad number throws and the catch
						// skips that line.
						var line			= sr.ReadLine();
						var contents		= line.Split(',').ToList();
						var Lot				= contents[0];
						var FileName		= contents[1];
						var ty				= uint.Parse(contents[4]);

						if(!LotSets.ContainsKey(Lot))
						continue;

						var set				= LotSets[Lot];

						// Takes the first result in the lot's stat range that owns a file with the
						// same name; only the file name is compared, never the directory.
						var position		= ViewModelBase.MainData
												.GetResultID(eSurface.All, eStatRange.UnitBlock, set.StatRangeID)
												.Select(e=>DataSet.GetResultDetail(e))
												.FirstOrDefault(e=>
													{
														return e.ResultFile.GetAllFileList().Any(f=>Path.GetFileName(f)==FileName);
													})
												;
						if(position==null)
							continue;

						var StatData		= DataSet.GetStepMeasStat_UnitBlock(set.StatRange, set.StatRangeID, DataSet.GetStepNum_AllRel(ty));

						var measvalue		= DataSet.GetStepResult(position.ResultID, new[]{ty}).FirstOrDefault();
						var value			= measvalue.GetMeasValue_Filtered(ViewModelBase.AppConfig, ViewModelBase.MainData.DataConfig);

						// Z-score against the unit-block statistics, e.g. value 12, mean 10,
						// variance 4 gives 1; zero variance yields infinity or NaN rather than an
						// exception.
						var Z				= (value - StatData.Mean)/System.Math.Sqrt(StatData.Var);
						// NaN when the stat table has no entry for this result and step.
						var SD				= DataSet.GetResultIDStat_UnitBlock(set.StatRange, set.StatRangeID).Get(position.ResultID, ty)?.SingularityDegree ?? double.NaN;

						sb.AppendLine($"Meas,{value},SD,{SD.ToString("F3")},Z,{Z.ToString("F3")}");
						}
					catch
					{
						/* through */
					}
				}
			}

			// Replaces the text box contents; it ends up empty when no line matched.
			ValderiaResultTextBox.Text		= sb.ToString();
		}

		private async void ButtonTest_Click(object sender, RoutedEventArgs e)
		{
			await MainWindow.Main.ViewModel.FVManager.DEBUG_StartServer();
		}

		private async void Check_Click(object sender, RoutedEventArgs e)
		{
			// Disables the main window so no input is taken while the check is awaited.
			MainWindow.Main.IsEnabled = false;
			await MainWindow.Main.ViewModel.VersionChecker.CheckLatestVersionAsync();
			MainWindow.Main.IsEnabled = true;
		}

		private async void DownloadButton_Click(object sender, RoutedEventArgs e)
		{
			MainWindow.Main.IsEnabled = false;
			var ans = await MainWindow.Main.ViewModel.VersionChecker.DownloadLatestVersionStart();
			MainWindow.Main.IsEnabled = true;
		}

		private void HPSDebugButton_Click(object sender, RoutedEventArgs e)
		{
			var OpenFileDialog			= new OpenFileDialog();
			OpenFileDialog.Filter		= "*.hps|*.hps";

			if(!(OpenFileDialog.ShowDialog(MainWindow.Main)??false))
				return;

			var path					= OpenFileDialog.FileName;

			var reader					= new PAData.HPSFileData();
			var dict					= new Dictionary<int, PAData.SerializeModel.IModel>();
			// ReadHPS fills the dictionary passed by ref; the first entry is cast with as, so a
			// different model type gives null.
			reader.ReadHPS(ref dict, path);

			var pcamodel				= dict.First().Value as PAData.PiecePCAModel;

			// The lookup tables are only held in locals and the method returns without using them.
			var elem2time				= pcamodel.GetDict_ElemIndex();

			var steppc2steptime			= pcamodel.GetDict_StepNum_AllPcRel();
			var steptime2steppc 		= steppc2steptime;

			return;
		}

		private void DebugButton1_Click(object sender, RoutedEventArgs ev)
		{
			// Hands the current MainData to TestDataReader_Cotr.Debug.
			PAData.Reader.TestDataReader_Cotr.Debug(ViewModelBase.MainData);
		}
	}
}
