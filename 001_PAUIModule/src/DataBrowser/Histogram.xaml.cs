/*
 * Counts the measured values of one test step into bins and draws them as a histogram, with marker
 * lines for the reference value, the limits, the mean, ±n·sigma and the currently selected result.
 * HistogramVM receives selections through DataSelect, decides whether the counting context
 * changed, and rebuilds DataCount together with the statistics and limit fields. It then raises
 * UpdateChart, which the control handles by reading those fields and redrawing the C1 chart.
 * Option setters for range, divisions, sigma and stat lines recount and redraw; the Y-axis mode
 * only redraws. Any exception while drawing clears the series and hides every marker line.
 */
using System.Windows.Controls;

using System;
using System.Linq;
using System.Collections.Generic;
using Prism.Mvvm;
using PAData;
using PAUIModule.Common;
using Prism.Commands;
using C1.WPF.C1Chart;
using System.Windows;
using System.Windows.Media;
using static PAData.StepData;
using System.Windows.Input;

namespace PAUIModule.DataBrowser
{
    /// <summary>
    /// Histogram.xaml の相互作用ロジック
    /// </summary>
    public partial class Histogram : UserControl
    {
        /// <summary>
        /// Reads DataContext on each access, so it is null if the DataContext is later replaced by
        /// an object of another type.
        /// </summary>
        public HistogramVM ViewModel { get { return this.DataContext as HistogramVM; } }
        public Histogram()
        {
            InitializeComponent();

            // The view model must be assigned before the subscriptions below, because ViewModel
            // reads it back from DataContext.
            this.DataContext = new HistogramVM();
            ViewModel.UpdateChart += UpdateChart;
            ViewModel.ViewStateChanged += ViewModel_ViewStateChanged;
            ViewModel.ClipEventExecuted += ViewModel_ClipEventExecuted;
            // The control starts in the no-data state; the first redraw recomputes NoData from the
            // counted bins.
            ViewModel.NoData = true;
            // The info circle stays hidden until the pointer enters the chart and a bin is hit.
            infoCircle.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Handles a change that needs only a redraw, such as the Y-axis mode; DataCount is not
        /// recounted.
        /// </summary>
        private void ViewModel_ViewStateChanged()
        {
            UpdateChart();
        }
        /// <summary>
        /// Redraws everything from the view model's current fields. It expects UpdateData to have
        /// filled DataCount, the limits and the statistics. It also stores AuxValue back on the
        /// view model, which infoCircle_DataPointChanged needs to map chart points back to bins.
        /// </summary>
        private void UpdateChart()
        {
            try
            {
                // Nothing has been selected yet, so there is nothing to draw.
                if (null == ViewModel.Now)
                    return;

                // These are deferred queries, so they are evaluated again against DataCount each
                // time they are enumerated below.
                var RangeMinList = from e in ViewModel.DataCount select e.Value.Min;
                var RangeMaxList = from e in ViewModel.DataCount select e.Value.Max;

                var DataSet = PAUIModule.Common.ViewModelBase.MainData.GetAllDataSet(ViewModel.Now.Surface);
                var MeasMode = PAData.Common.Library.GetMeasModeInfo(ViewModel.MeasMode);

                // With no bins, both x bounds become NaN.
                var xaxisMin = RangeMinList.Any() ? RangeMinList.Min() : double.NaN;
                var xaxisMax = RangeMaxList.Any() ? RangeMaxList.Max() : double.NaN;

                var yaxisMin = 0;
                var yaxisMax = double.NaN;
                // Total scales the Y axis to the number of counted results. Max fits it to the
                // tallest bin. With an empty DataCount, Max throws, and the catch block clears the
                // chart.
                switch (ViewModel.YAxisMax)
                {
                    case eYAxisMax.Total:
                        yaxisMax = ViewModel.DataNum;
                        break;
                    case eYAxisMax.Max:
                        yaxisMax = ViewModel.DataCount.Max(e => e.Value.Count);
                        break;
                    default:
                        yaxisMax = ViewModel.DataNum;
                        break;
                }

                var n = 0;
                var ScaledValue = 0f;
                // GetAuxUnitValue fills n from the largest absolute x bound, and n is then used as
                // a power of 1000.
                if (ViewModel.DataCount.Any())
                {
                    var ValueMax = (float)Math.Max(Math.Abs(xaxisMin), Math.Abs(xaxisMax));
                    PAData.Common.Library.GetAuxUnitValue(ValueMax, ref ScaledValue, ref n);
                }

                // Every plotted x value and marker is divided by AuxValue. For example, n = -1
                // gives AuxValue 0.001, so a value of 0.0025 plots as 2.5.
                ViewModel.AuxValue = (float)Math.Pow(1000.0, n);
                var UnitLabel = $"{Properties.Resources.Chart_AxisMeas} [{PAData.Common.Library.GetAuxUnit(n) + PAData.Common.Library.GetUnit(PAData.Common.Library.GetMeasModeInfo(ViewModel.MeasMode).UnitKind)}]";

                var CntLabel = Properties.Resources.Chart_Count;

                // Each point is a bin's scaled lower edge and its count. Both lists are ordered by
                // key so that the pairs stay aligned. The zero-width bin appended last by
                // UpdateData supplies the closing point at the top edge, with a count of 0.
                var ser = new XYDataSeries()
                {
                    XValuesSource = ViewModel.DataCount.OrderBy(e => e.Key).Select(e => e.Value.Min / this.ViewModel.AuxValue).ToList(),
                    ValuesSource = ViewModel.DataCount.OrderBy(e => e.Key).Select(e => e.Value.Count).ToList(),
                    ConnectionFill = FindResource("BrilavelColorBrush") as SolidColorBrush,
                    ConnectionStroke = FindResource("BrilavelDark1Brush") as SolidColorBrush,
                };

                // If the selected result has no entry for this step, Selected is null and the next
                // line throws, which sends control to the catch block.
                var Selected = DataSet.GetStepResult(new[] { ViewModel.Now.ResultID }, ViewModel.StepNum).FirstOrDefault();
                // The accent line is shown only when the selected unfiltered value falls inside
                // some bin's half-open range [Min, Max). A value outside every bin hides it.
                var AccentRange = ViewModel.DataCount.Values.FirstOrDefault(e => e.Min <= Selected.MeasValue_NotFiltered && Selected.MeasValue_NotFiltered < e.Max);
                if (null != AccentRange)
                {
                    this.lineAccent.Visibility = MeasMode.DispMeas ? Visibility.Visible : Visibility.Hidden;
                    this.lineAccent.DataPoint = new Point(Selected.MeasValue_NotFiltered / this.ViewModel.AuxValue, double.NaN);
                    this.textMeas.Text = PAData.Common.Library.GetValueString(Selected.MeasValue_NotFiltered, 4, MeasMode.UnitKind);
                }
                else
                {
                    this.lineAccent.Visibility = Visibility.Hidden;
                }

                // NoData holds only when no bin counted anything and no value fell outside the
                // bins.
                ViewModel.NoData = !ViewModel.DataCount.Any(e => e.Value.Count > 0) && !ViewModel.ExistOutside;

                // The reference and limit lines follow the display flags of the measurement mode.
                // Their positions are set even while the lines are hidden.
                this.lineRef.Visibility = (MeasMode.DispRef && !ViewModel.NoData) ? Visibility.Visible : Visibility.Hidden;
                this.lineRef.DataPoint = new Point(ViewModel.RefValue / this.ViewModel.AuxValue, double.NaN);
                this.textRef.Text = PAData.Common.Library.GetValueString(ViewModel.RefValue, 4, MeasMode.UnitKind);

                this.lineLLim.Visibility = (MeasMode.DispLim && !ViewModel.NoData) ? Visibility.Visible : Visibility.Hidden;
                this.lineLLim.DataPoint = new Point(ViewModel.LowLimValue / this.ViewModel.AuxValue, double.NaN);
                this.textLLim.Text = PAData.Common.Library.GetValueString(ViewModel.LowLimValue, 4, MeasMode.UnitKind);

                this.lineULim.Visibility = (MeasMode.DispLim && !ViewModel.NoData) ? Visibility.Visible : Visibility.Hidden;
                this.lineULim.DataPoint = new Point(ViewModel.UppLimValue / this.ViewModel.AuxValue, double.NaN);
                this.textULim.Text = PAData.Common.Library.GetValueString(ViewModel.UppLimValue, 4, MeasMode.UnitKind);

                this.lineMean.Visibility = (true == ViewModel.ShowStatLine && !ViewModel.NoData) ? Visibility.Visible : Visibility.Hidden;
                this.lineMean.DataPoint = new Point(ViewModel.MeanValue / this.ViewModel.AuxValue, double.NaN);
                this.textMean.Text = PAData.Common.Library.GetValueString(ViewModel.MeanValue, 4, MeasMode.UnitKind);

                this.linePSigma.Visibility = (true == ViewModel.ShowStatLine && !ViewModel.NoData) ? Visibility.Visible : Visibility.Hidden;
                // For example, a mean of 10, a sigma of 0.5 and NSigma 3 put this line at 11.5 and
                // the minus line at 8.5.
                this.linePSigma.DataPoint = new Point((ViewModel.MeanValue + ViewModel.NSigma * ViewModel.SigmaValue) / this.ViewModel.AuxValue, double.NaN);
                this.textPSigma.Text = PAData.Common.Library.GetValueString(ViewModel.MeanValue + ViewModel.NSigma * ViewModel.SigmaValue, 4, MeasMode.UnitKind);

                this.lineMSigma.Visibility = (true == ViewModel.ShowStatLine && !ViewModel.NoData) ? Visibility.Visible : Visibility.Hidden;
                this.lineMSigma.DataPoint = new Point((ViewModel.MeanValue - ViewModel.NSigma * ViewModel.SigmaValue) / this.ViewModel.AuxValue, double.NaN);
                this.textMSigma.Text = PAData.Common.Library.GetValueString(ViewModel.MeanValue - ViewModel.NSigma * ViewModel.SigmaValue, 4, MeasMode.UnitKind);

                // All series and axis changes are batched between BeginUpdate and EndUpdate.
                this.chart.BeginUpdate();
                this.chart.Data.Children.Clear();
                this.chart.Data.Children.Add(ser);

                chart.View.AxisX.AutoMin = false;
                chart.View.AxisX.AutoMax = false;

                // Automatic scaling is off, so the visible x range is exactly the outer bin edges,
                // scaled by AuxValue, after the bounds are first cleared to NaN.
                this.chart.View.AxisX.Min = double.NaN;
                this.chart.View.AxisX.Max = double.NaN;
                chart.View.AxisX.Min = xaxisMin / this.ViewModel.AuxValue;
                chart.View.AxisX.Max = xaxisMax / this.ViewModel.AuxValue;

                chart.View.AxisX.Title = UnitLabel;
                // Union removes duplicate edges, because each bin's Max equals the next bin's Min.
                // Every tick is rounded to 4 significant digits after scaling.
                chart.View.AxisX.ItemsSource = RangeMinList.Union(RangeMaxList).Select(e => PAData.Common.Library.RoundSig(e / this.ViewModel.AuxValue, 4)).ToList();

                // The Y axis always starts at 0 and ends at the value chosen by the YAxisMax
                // switch.
                chart.View.AxisY.Min = double.NaN;
                chart.View.AxisY.Max = double.NaN;

                chart.View.AxisY.Min = yaxisMin;
                chart.View.AxisY.Max = yaxisMax;
                chart.View.AxisY.Title = CntLabel;

                chart.EndUpdate();
            }
            catch
            {
                // On any failure the series is removed and every marker line is hidden, so no
                // stale bars or lines remain. The text labels keep their previous content.
                this.chart.BeginUpdate();
                ViewModel.NoData = true;
                this.chart.Data.Children.Clear();
                this.chart.EndUpdate();

                this.lineRef.Visibility = Visibility.Hidden;

                this.lineLLim.Visibility = Visibility.Hidden;
                this.lineULim.Visibility = Visibility.Hidden;

                this.lineMean.Visibility = Visibility.Hidden;
                this.linePSigma.Visibility = Visibility.Hidden;
                this.lineMSigma.Visibility = Visibility.Hidden;

                this.lineAccent.Visibility = Visibility.Hidden;
            }
        }
        private void ViewModel_ClipEventExecuted()
        {
            // Passes clipGrid to the main window's ClipCopy when ClipCommand runs.
            MainWindow.Main.ClipCopy(this.clipGrid);
        }

        /// <summary>
        /// Looks up the bin whose plotted point, (scaled Min, Count), coincides with the info
        /// circle's data point, and fills the range and count labels from it.
        /// </summary>
        private void infoCircle_DataPointChanged(object sender, EventArgs ev)
        {
            if (null == infoCircle || null == infoCircle.DataPoint || null == ViewModel)
            {
                return;
            }

            // An X of double.MinValue is treated as "no point" and leaves the labels and the
            // circle as they are.
            if (infoCircle.DataPoint.X == double.MinValue)
            {
                return;
            }
            var Point = infoCircle.DataPoint;

            // This must use the same scaling as the series X values in UpdateChart, or no bin
            // would match the circle's point.
            Func<RangeCount, double> GetX = e => e.Min / ViewModel.AuxValue;
            var item = ViewModel.DataCount.Values.FirstOrDefault(e => Same(new Point(GetX(e), e.Count), Point));

            // The circle is shown only for a matched bin while the toggle button is checked;
            // otherwise it is collapsed.
            this.infoCircle.Visibility = (null != item && buttonUseCircle.IsChecked.Value) ? Visibility.Visible : Visibility.Collapsed;
            var MeasMode = PAData.Common.Library.GetMeasModeInfo(ViewModel.MeasMode);
            if (null != item)
            {
                {
                    // The range text uses the unscaled edges with the unit formatting. When no bin
                    // matches, the labels keep their last text.
                    var t1 = PAData.Common.Library.GetValueString((float)item.Min, 4, MeasMode.UnitKind);
                    var t2 = PAData.Common.Library.GetValueString((float)item.Max, 4, MeasMode.UnitKind);
                    this.rangeLabel.Text = $"{t1} - {t2}";
                    this.valueLabel.Text = item.Count.ToString();
                }
            }

            // The circle's layout parameters are updated whether or not a bin matched.
            ChartLibrary.SetInfocirclePamam(chartPanel, infoCircle, circle);
        }

        /// <summary>
        /// Compares two points by the sum of their absolute X and Y differences. For example, (2.5,
        /// 4) and (2.5000004, 4) differ by 4e-7, which is below 1e-6, so they count as the same
        /// point.
        /// </summary>
        private bool Same(Point a, Point b, double eps = 1.0e-6)
        {
            var d = Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y);
            return d < eps;
        }

        /// <summary>
        /// The Contains check keeps the circle from being added to the panel twice. The handler is
        /// then run at once so that the circle reflects the current point.
        /// </summary>
        private void chart_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!this.chartPanel.Children.Contains(infoCircle))
            {
                this.chartPanel.Children.Add(infoCircle);
            }
            infoCircle_DataPointChanged(this, new EventArgs());
        }
        private void chart_MouseLeave(object sender, MouseEventArgs e)
        {
            // Taking the circle out of the panel hides it until the pointer enters the chart
            // again.
            this.chartPanel.Children.Remove(infoCircle);
        }

        /// <summary>
        /// Holds the histogram's selection, options, bins and statistics. Option setters trigger a
        /// recount and redraw through SelectedCountingElementChanged.
        /// </summary>
        public class HistogramVM : ViewModelBase, IDataSelectable
        {
            /// <summary>
            /// Selections arrive here and are handled by DataSelect_DataSelected.
            /// </summary>
            public DataSelectSubject DataSelect { get; } = new DataSelectSubject();

            /// <summary>
            /// A clone of the last handled selection, null until the first one arrives. It is
            /// compared against each new selection to decide whether to recount.
            /// </summary>
            public DataSelectParameter.Select Now;

            /// <summary>
            /// Maps a bin index from the division loop in UpdateData to that bin's range and count.
            /// Indices can skip where a bin collapsed after rounding. The last key is the
            /// zero-width closing bin.
            /// </summary>
            public Dictionary<int, RangeCount> DataCount = new Dictionary<int, RangeCount>();

            public bool NoData { get { return _NoData; } set { SetProperty(ref this._NoData, value); } }
            private bool _NoData = false;

            /// <summary>
            /// True when a finite unfiltered value could not be placed into any bin. It keeps
            /// NoData false even if every bin count is zero.
            /// </summary>
            public bool ExistOutside
            {
                get { return _ExistOutside; }
                set
                {
                    if (_ExistOutside != value)
                    {
                        SetProperty(ref this._ExistOutside, value);
                    }
                }
            }
            private bool _ExistOutside = false;

            /// <summary>
            /// The number of results with a non-NaN filtered value. It is used as the Y-axis top in
            /// Total mode.
            /// </summary>
            public int DataNum;

            public eAxisRange XAxisRange
            {
                get { return this._XAxisRange; }
                // Changing the range mode recounts, because the bins are built from the range.
                set { SetProperty(ref this._XAxisRange, value); this.SelectedCountingElementChanged(); }
            }
            private eAxisRange _XAxisRange;

            public int NSigma
            {
                get { return this._NSigma; }
                set { SetProperty(ref this._NSigma, value); this.SelectedCountingElementChanged(); }
            }
            private int _NSigma = 3;

            public eXDiv XDiv
            {
                get { return this._XDiv; }
                // Also notifies CanEditXDivNum, which depends on XDiv.
                set { SetProperty(ref this._XDiv, value); this.RaisePropertyChanged("CanEditXDivNum"); this.SelectedCountingElementChanged(); }
            }
            private eXDiv _XDiv;
            public int XDivNum
            {
                get { return this._XDivNum; }
                set
                {
                    // Values outside 5..100 are rejected. Raising PropertyChanged anyway makes
                    // bound controls read back the kept value, so entering 200 reverts to the
                    // previous number.
                    if (MIN_XDIV_NUM <= value && value <= MAX_XDIV_NUM)
                    {
                        SetProperty(ref this._XDivNum, value); this.SelectedCountingElementChanged();
                    }
                    else
                    {
                        this.RaisePropertyChanged(nameof(XDivNum));
                    }
                }
            }
            private int _XDivNum = 10;

            /// <summary>
            /// The absolute step number copied from the selection in UpdateData.
            /// </summary>
            public uint StepNum;
            private const int MIN_XDIV_NUM = 5;
            private const int MAX_XDIV_NUM = 100;

            public bool CanEditXDivNum { get { return XDiv == eXDiv.Manual; } }

            public eMeasMode MeasMode;

            /// <summary>
            /// The Y-axis mode does not affect the bins, so it only raises ViewStateChanged for a
            /// redraw.
            /// </summary>
            public eYAxisMax YAxisMax { get { return this._YAxisMax; } set { SetProperty(ref this._YAxisMax, value); ViewStateChanged?.Invoke(); } }
            private eYAxisMax _YAxisMax;

            /// <summary>
            /// These stay NaN until UpdateData runs with at least one result. After that they keep
            /// their last values if a later selection yields no results.
            /// </summary>
            public float LowLimValue = float.NaN;
            public float UppLimValue = float.NaN;
            public float RefValue = float.NaN;
            public float MeanValue = float.NaN;
            public float SigmaValue = float.NaN;
            /// <summary>
            /// Written by the control during each redraw, as a power of 1000.
            /// </summary>
            public float AuxValue = float.NaN;

            public bool? ShowStatLine { get { return this._ShowStatLine; } set { SetProperty(ref this._ShowStatLine, value); this.SelectedCountingElementChanged(); } }
            public bool? _ShowStatLine = false;

            public HistogramVM()
            {
                // The view model starts listening for selections as soon as it is created.
                this.DataSelect.DataSelected += this.DataSelect_DataSelected;
            }

            public DelegateCommand ClipCommand
            {
                // Created on first access and reused afterwards.
                get { return _ClipCommand ?? (_ClipCommand = new DelegateCommand(ExecuteClipCommand)); }
            }
            private DelegateCommand _ClipCommand;

            public event Action UpdateChart;
            public event Action ViewStateChanged;
            public event Action ClipEventExecuted;
            private void ExecuteClipCommand()
            {
                this.ClipEventExecuted?.Invoke();
            }
            /// <summary>
            /// Recounts for the stored selection and redraws. With no selection yet, UpdateData
            /// returns early and the redraw returns at its null check.
            /// </summary>
            private void SelectedCountingElementChanged()
            {
                UpdateData(this.Now);
                UpdateChart?.Invoke();
            }
            /// <summary>
            /// Recounts only when the counting context changes: a different surface, step, stat
            /// range, range ID or unit, a different resolved range ID, or a different sheet
            /// location in Panel units. Otherwise, such as picking another result within the same
            /// range, the bins are reused and only the redraw moves the accent line.
            /// </summary>
            private void DataSelect_DataSelected(DataSelectParameter.Select Parameter)
            {
                var NotNull = this.Now != null;
                if (NotNull)
                {
                    var UpdateFlag = false;
                    if (this.Now.Surface != Parameter.Surface || this.Now.StepNum_AllAbs != Parameter.StepNum_AllAbs ||
                       this.Now.StatRange != Parameter.StatRange || this.Now.StatRangeID != Parameter.StatRangeID ||
                       this.Now.StatUnit != Parameter.StatUnit)
                    {
                        UpdateFlag = true;
                    }
                    else
                    {
                        // Two different selections can resolve to the same stat range, so the
                        // resolved IDs are compared rather than only the raw fields.
                        var DataSet = PAUIModule.Common.ViewModelBase.MainData.GetAllDataSet(Parameter.Surface);
                        var NowRangeID = DataSet.GetStatRangeID(this.Now.StatRange, PAUIModule.Common.ViewModelBase.MainData, this.Now.ResultID);
                        var NewRangeID = DataSet.GetStatRangeID(Parameter.StatRange, PAUIModule.Common.ViewModelBase.MainData, Parameter.ResultID);

                        if (NowRangeID != NewRangeID)
                        {
                            UpdateFlag = true;
                        }
                        else if (Parameter.StatUnit == eStatUnit.Panel && DataSet.GetSheetLocationID(this.Now.ResultID) != DataSet.GetSheetLocationID(Parameter.ResultID))
                        {
                            UpdateFlag = true;
                        }
                    }

                    if (UpdateFlag)
                    {
                        this.UpdateData(Parameter);
                    }
                }
                else
                {
                    this.UpdateData(Parameter);
                }

                // UpdateData has already used Parameter directly. A clone is stored so that the
                // next comparison runs against this selection's values.
                this.Now = Parameter.Clone();
                this.UpdateChart?.Invoke();
            }

            protected override void OnPAUpdated(object sender, PAUpdateParam Param)
            {
                // Any data, configuration, page or license update recounts with the current
                // selection and then redraws.
                if (Param.IsTestDataUpdated ||Param.IsResultDataUpdated || Param.IsDataConfigUpdated || Param.IsAppConfigUpdated || Param.IsPageChanged || Param.IsLicenseUpdated)
                {
                    this.UpdateData(this.Now);
                    UpdateChart?.Invoke();
                }
            }

            /// <summary>
            /// Rebuilds DataCount for a selection. It gathers the results for the stat unit,
            /// computes the statistics and the x range, and divides that range into bins with
            /// 4-significant-digit edges. It then counts each unfiltered value into its bin and
            /// appends a closing zero-width bin.
            /// </summary>
            private void UpdateData(DataSelectParameter.Select Now)
            {
                // Reset first, so that every early return below leaves ExistOutside false.
                this.ExistOutside = false;

                if (null == PAUIModule.Common.ViewModelBase.MainData || null == Now)
                    return;

                var DataSet = PAUIModule.Common.ViewModelBase.MainData.GetAllDataSet(Now.Surface);

                // StepNum is updated even if the data set lookup below fails.
                this.StepNum = Now.StepNum_AllAbs;

                if (null == DataSet)
                    return;

                var StepData = DataSet.GetStepData(this.StepNum);
                // A step that no longer exists (after the file is closed) counts nothing.
                if (null == StepData)
                {
                    this.DataCount.Clear();
                    return;
                }
                var MeasMode = PAData.Common.Library.GetMeasModeInfo(StepData.MeasMode);

                // If no results survive the NaN filter below, DataCount stays empty and the mean,
                // sigma and limits keep their previous values.
                this.DataCount.Clear();

                var ResultIDList = PAUIModule.Common.ViewModelBase.MainData.GetResultID(Now.Surface, Now.StatRange, Now.StatRangeID).ToList();
                var TargetResults = new List<StepResult>();
                // Panel keeps only results at the same sheet location as the selected result.
                // Sheet keeps all of them. Block pairs every result with the same relative step in
                // every block. PieceClass pairs every result with the matching step of every piece
                // in the step's piece class.
                switch (Now.StatUnit)
                {
                    case eStatUnit.Panel:
                        ResultIDList = ResultIDList.Where(e => DataSet.GetSheetLocationID(e) == DataSet.GetSheetLocationID(Now.ResultID)).ToList();
                        TargetResults = DataSet.GetStepResult(ResultIDList, Now.StepNum_AllAbs).ToList();
                        break;
                    case eStatUnit.Sheet:
                        TargetResults = DataSet.GetStepResult(ResultIDList, Now.StepNum_AllAbs).ToList();
                        break;
                    case eStatUnit.Block:
                        {
                            var StepNum_AllRel = DataSet.GetStepNum_AllRel(Now.StepNum_AllAbs);
                            TargetResults = DataSet.GetStepResult((from r in ResultIDList
                                                                   from b in DataSet.GetBlockDataAll()
                                                            select new stID_Num(r, DataSet.GetStepNum_AllAbs(b.BlockNum, StepNum_AllRel)))).ToList();
                            break;
                        }
                    case eStatUnit.PieceClass:
                        {
                            var StepNum_AllPcRel = DataSet.GetStepNum_AllPcRel(Now.StepNum_AllAbs);
                            var PieceClassNum = DataSet.GetAssignedPieceClassNum(Now.StepNum_AllAbs);

                            TargetResults = DataSet.GetStepResult((from r in ResultIDList
                                                                   from p in DataSet.GetPieceNumsInPieceClass(PieceClassNum)
                                                            select new stID_Num(r, DataSet.GetStepNum_AllAbs_Pc(p, StepNum_AllPcRel)))).ToList();
                            break;
                        }
                }

                // Results whose filtered value is NaN take no part in the counts, the x range or
                // DataNum.
                TargetResults = TargetResults.Where(e => !float.IsNaN(e.GetMeasValue_Filtered(ViewModelBase.AppConfig, ViewModelBase.MainData.DataConfig))).ToList();

                var TempValue = TargetResults.Select(e => e.GetMeasValue_Filtered(ViewModelBase.AppConfig, ViewModelBase.MainData.DataConfig)).Where(e => !float.IsNaN(e)).ToList();
                // The NaN placeholder keeps Min() and Max() from throwing on an empty list.
                if (!TempValue.Any())
                {
                    TempValue.Add(float.NaN);
                }

                // Statistics come from the data set for the same unit. A unit not handled here
                // leaves stat null, so the mean and sigma become NaN.
                StepMeasStat stat = null;
                switch (Now.StatUnit)
                {
                    case eStatUnit.Panel:
                        stat = DataSet.GetStepMeasStat_UnitPanel(Now.StatRange, Now.StatRangeID, DataSet.GetSheetLocationID(Now.ResultID), Now.StepNum_AllAbs); break;
                    case eStatUnit.Sheet:
                        stat = DataSet.GetStepMeasStat_UnitSheet(Now.StatRange, Now.StatRangeID, Now.StepNum_AllAbs); break;
                    case eStatUnit.Block:
                        stat = DataSet.GetStepMeasStat_UnitBlock(Now.StatRange, Now.StatRangeID, DataSet.GetStepNum_AllRel(Now.StepNum_AllAbs)); break;
                    case eStatUnit.PieceClass:
                        stat = DataSet.GetStepMeasStat_UnitPieceClass(Now.StatRange, Now.StatRangeID, DataSet.GetAssignedPieceClassNum(Now.StepNum_AllAbs), DataSet.GetStepNum_AllPcRel(Now.StepNum_AllAbs)); break;
                }

                this.DataNum = TargetResults.Count;

                if (TargetResults.Any())
                {
                    this.MeanValue = stat != null ? (float)stat.Mean : float.NaN;
                    // Sigma is the square root of the variance reported by the statistics.
                    this.SigmaValue = stat != null ? (float)Math.Sqrt(stat.Var) : float.NaN;
                    var xaxisMin = double.NaN;
                    var xaxisMax = double.NaN;
                    // Auto and AdjustRef start from the limits when the mode shows limits. Percent
                    // limits are RefValue·(1 + per/100), so a reference of 50 with -10 % and +10 %
                    // gives 45..55. Auto then widens the range to cover ±n·sigma (with stat lines
                    // shown) and all filtered values.
                    switch (this.XAxisRange)
                    {
                        case eAxisRange.Auto:
                        case eAxisRange.AdjustRef:
                            if (MeasMode.DispLim)
                            {
                                xaxisMin = StepData.LowAbsPer == eAbsPer.Absolute ? StepData.LowLimAbs : StepData.RefValue * (1f + StepData.LowLimPer / 100f);
                                xaxisMax = StepData.UppAbsPer == eAbsPer.Absolute ? StepData.UppLimAbs : StepData.RefValue * (1f + StepData.UppLimPer / 100f);
                                if (eAxisRange.Auto == this.XAxisRange)
                                {
                                    if (ShowStatLine == true)
                                    {
                                        // MeanValue and SigmaValue already hold the statistics
                                        // assigned from stat above, so the ±n·sigma widening
                                        // uses the current selection.
                                        xaxisMin = Math.Min(xaxisMin, this.MeanValue - NSigma * this.SigmaValue);
                                        xaxisMax = Math.Max(xaxisMax, this.MeanValue + NSigma * this.SigmaValue);
                                    }
                                }
                                if (eAxisRange.Auto == this.XAxisRange)
                                {
                                    if (TempValue.Any(e => !float.IsNaN(e)))
                                    {
                                        xaxisMin = Math.Min(xaxisMin, TempValue.Where(e => !float.IsNaN(e)).Min());
                                        xaxisMax = Math.Max(xaxisMax, TempValue.Where(e => !float.IsNaN(e)).Max());
                                    }
                                }

                            }
                            else
                            {
                                // Without limits, the time modes span 0 up to the largest filtered
                                // value. Other modes span 0 up to RefValue, which Auto widens to
                                // the largest value.
                                switch (StepData.MeasMode)
                                {
                                    case eMeasMode.OperationTime:
                                    case eMeasMode.ReactionTime:
                                    case eMeasMode.StepTime:
                                    case eMeasMode.ReleaseTime:
                                    case eMeasMode.ResponseTime:
                                        xaxisMin = 0;
                                        xaxisMax = TempValue.Max();
                                        break;
                                    default:
                                        xaxisMin = 0;
                                        xaxisMax = StepData.RefValue;
                                        if (eAxisRange.Auto == this.XAxisRange)
                                        {
                                            if (TempValue.Any(e => !float.IsNaN(e)))
                                            {
                                                xaxisMax = Math.Max(xaxisMax, TempValue.Where(e => !float.IsNaN(e)).Max());
                                            }
                                        }
                                        break;
                                }
                            }
                            break;
                        case eAxisRange.MinMax:
                            xaxisMin = TempValue.Min();
                            xaxisMax = TempValue.Max();
                            break;
                        case eAxisRange.ZeroMax:
                            xaxisMin = 0;
                            xaxisMax = TempValue.Max();
                            break;
                        case eAxisRange.PMnSigma:
                            xaxisMin = this.MeanValue - NSigma * this.SigmaValue;
                            xaxisMax = this.MeanValue + NSigma * this.SigmaValue;
                            break;
                    }

                    var xdivNum = (double)1;
                    switch (this.XDiv)
                    {
                        case eXDiv.Auto:
                            // This is Sturges' rule with a floor of 10 bins. For 1000 results, 1 +
                            // 3.32·3 = 10.96, which rounds up to 11. For 50 results it gives 7,
                            // which is raised to 10.
                            xdivNum = Math.Max(Math.Ceiling(1.0 + 3.32 * Math.Log10(Math.Max(TargetResults.Count, 1))), 10.0);
                            break;
                        case eXDiv.Manual:
                            xdivNum = this.XDivNum;
                            break;
                    }

                    var xaxisMean = (xaxisMin + xaxisMax) / 2.0;
                    // The range is widened by 10 % and split into the division count. For 45..55
                    // with 10 divisions, the interval is 1.1. The floor derived from
                    // GetDoubleIndex of xaxisMax, with its exponent held at -20 or above, keeps
                    // the interval positive when min equals max.
                    var interval = Math.Max(Math.Abs(xaxisMax - xaxisMin) * 1.1 / xdivNum, Math.Pow(10, Math.Max(PAData.Common.Library.GetDoubleIndex(xaxisMax) - 3, -20)));
                    // Centres the bins on the range midpoint, so the 10 % margin is split evenly.
                    // For 45..55 the bins run from 44.5 to 55.5.
                    var start = xaxisMean - interval * xdivNum / 2.0;
                    var accum = start;
                    // Edges are rounded to 4 significant digits. A bin whose rounded edges do not
                    // increase is skipped, which leaves a gap in the keys, and the next bin starts
                    // at the last kept edge.
                    var prev = PAData.Common.Library.RoundSig(accum, 4);
                    var next = (double)0;

                    var i = 0;
                    for (i = 0; i < xdivNum; i++)
                    {
                        accum += interval;
                        next = PAData.Common.Library.RoundSig(accum, 4);
                        if (prev < next)
                        {
                            DataCount.Add(i, new RangeCount(prev, next));
                            prev = next;
                        }
                    }

                    this.ExistOutside = false;

                    var sortedKeys = DataCount.Keys.OrderBy(e => e).ToList();
                    foreach (var item in TargetResults)
                    {
                        // Counting uses the unfiltered value, and only when the mode displays
                        // measurements and the value is finite.
                        if (MeasMode.DispMeas && !double.IsNaN(item.MeasValue_NotFiltered) && !double.IsInfinity(item.MeasValue_NotFiltered))
                        {
                            // Estimates the bin from the unrounded start. Rounding can move edges,
                            // so the neighbouring keys are tried too. For example, 47.2 with start
                            // 44.5 and interval 1.1 gives floor(2.45) = 2.
                            var Index = (int)Math.Floor((item.MeasValue_NotFiltered - start) / interval);
                            bool Indexed = false;
                            // A value is counted only in the first candidate whose half-open range
                            // [Min, Max) contains it. A value that fits no candidate marks
                            // ExistOutside.
                            foreach (var element in GetNearValues(sortedKeys, Index))
                            {
                                if (DataCount.ContainsKey(element) && DataCount[element].Min <= item.MeasValue_NotFiltered && item.MeasValue_NotFiltered < DataCount[element].Max)
                                {
                                    DataCount[element].Count++;
                                    Indexed = true;
                                    break;
                                }
                            }
                            if (!Indexed)
                            {
                                this.ExistOutside = true;
                            }
                        }
                    }

                    if (DataCount.Any())
                    {
                        // Adds a bin whose Min and Max both equal the top edge. It gives the
                        // series its closing point with a count of 0 and can never hold a value.
                        DataCount.Add(DataCount.Keys.Max() + 1, new RangeCount(DataCount.Values.Max(e => e.Max), DataCount.Values.Max(e => e.Max)));
                    }

                    this.RefValue = StepData.RefValue;
                    this.MeasMode = StepData.MeasMode;
                    // The limits use the same absolute-or-percent formula as the x range above.
                    this.LowLimValue = StepData.LowAbsPer == eAbsPer.Absolute ? StepData.LowLimAbs : this.RefValue * (1f + StepData.LowLimPer / 100f);
                    this.UppLimValue = StepData.UppAbsPer == eAbsPer.Absolute ? StepData.UppLimAbs : this.RefValue * (1f + StepData.UppLimPer / 100f);


                }
            }

            /// <summary>
            /// Binary-searches the sorted keys for target and yields up to three keys around the
            /// final probe position. For [0,1,2,4,5] and target 3, the search ends at index 3 and
            /// yields 2, 4 and 5. An empty or null list yields nothing.
            /// </summary>
            public IEnumerable<int> GetNearValues(List<int> list, int target)
            {
                if (null == list || !list.Any())
                {
                    yield break;
                }

                var first = 0;
                var last = list.Count - 1;
                var current = (first + last) / 2;

                while (first <= last)
                {
                    current = (first + last) / 2;
                    if (list[current] == target)
                        break;
                    else if (target < list[current])
                        last = current - 1;
                    else
                        first = current + 1;
                }

                // Each neighbour is yielded only if its index lies inside the list, so fewer than
                // three keys come back at the ends.
                if (0 <= (current - 1) && (current - 1) < list.Count)
                {
                    yield return list[current - 1];
                }
                if (0 <= current && current < list.Count)
                {
                    yield return list[current];
                }
                if (0 <= (current + 1) && (current + 1) < list.Count)
                {
                    yield return list[current + 1];
                }
            }
        }
        /// <summary>
        /// One histogram bin, covering [Min, Max) with a mutable count. Middle is the bin centre.
        /// </summary>
        public class RangeCount
        {
            public double Min { get; private set; }
            public double Max { get; private set; }
            public int Count { get; set; }
            public double Middle { get { return (Min + Max) / 2; } }
            public RangeCount(double Min, double Max)
            {
                this.Min = Min;
                this.Max = Max;
            }
        }
        /// <summary>
        /// Auto sizes the division count from the number of results. Manual uses XDivNum, which is
        /// editable only in this mode.
        /// </summary>
        public enum eXDiv
        {
            Auto = 0,
            Manual = 1
        }
        /// <summary>
        /// Total uses the number of counted results as the Y-axis top; Max uses the largest bin
        /// count.
        /// </summary>
        public enum eYAxisMax
        {
            Total = 0,
            Max = 1
        }
    }
}
