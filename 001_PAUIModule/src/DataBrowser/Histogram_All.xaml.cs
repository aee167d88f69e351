/*
 * Shows a histogram of singularity degree values taken from the selected data set's result IDs and
 * steps, as a WPF user control with a nested view model. The VM reacts to data selection and data
 * update notifications by rebinning the values into DataCount, then raises UpdateChart. The
 * control's UpdateChart turns DataCount into an XY series, sets both axes, and marks the selected
 * step's own value with an accent line. Changing a Y axis option on the VM only redraws, while
 * scope changes, ShowStatLine and data updates rebuild the bins first. Mouse handlers drive
 * zooming, the cursor shape and a hover circle that reports the bin range and count under the
 * pointer.
 */
#pragma warning disable CS0660, CS0661

using C1.WPF.C1Chart;
using PAUIModule.Common;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace PAUIModule.DataBrowser
{
    /// <summary>
    /// Histogram_All.xaml の相互作用ロジック
    /// </summary>
    public partial class Histogram_All : UserControl
    {
        #region プロパティ

        /// <summary>
        /// Null if DataContext holds anything other than a VM. The constructor sets it before any
        /// handler can use it.
        /// </summary>
        public VM ViewModel => DataContext as VM;

        #endregion

        #region イベント・コンストラクタ

        public Histogram_All()
        {
            this.InitializeComponent();

            // Must be set before the following lines, because ViewModel reads the VM back from
            // DataContext.
            this.DataContext = new VM();
            ViewModel.UpdateChart += new Action(UpdateChart);
            ViewModel.ClipEventExecuted += ViewModel_ClipEventExecuted;
            ViewModel.NoData = true;
            ViewModel.Chart = this.chart;

            toolBar.DataContext = ViewModel;

            // The hover circle starts hidden. infoCircle_DataPointChanged shows it only when the
            // pointer is over a bin.
            infoCircle.Visibility = Visibility.Collapsed;

            // The scroll bar's visibility follows axisx's Scale through the converter, so it
            // updates whenever the scale changes.
            var scrollBinding = new Binding(Axis.ScaleProperty.Name);
            scrollBinding.Source = axisx;
            scrollBinding.Converter = new ChartScrollBarVisiblirityConverter();
            this.scrollx.SetBinding(UIElement.VisibilityProperty, scrollBinding);
        }

        /// <summary>
        /// Called through the VM's UpdateChart event. It reads the bins the VM last built and
        /// redraws from them, without recomputing them.
        /// </summary>
        private void UpdateChart()
        {
            try
            {
                // Nothing is drawn until the first selection has arrived.
                if (ViewModel.Now == null)
                    return;

                // These queries are lazy and re-read DataCount at each use. Maxs includes the
                // zero-width top entry, so Maxs.Max() is the top edge of the last bin.
                var Mins = ViewModel.DataCount.Select(e => e.Value.Min);
                var Maxs = ViewModel.DataCount.Select(e => e.Value.Max);

                var DataSet = VM.MainData.GetAllDataSet(ViewModel.Now.Surface);

                // With no bins the limits stay NaN.
                var XAxisMin = Mins.Any() ? Mins.Min() : double.NaN;
                var XAxisMax = Maxs.Any() ? Maxs.Max() : double.NaN;
                var YAxisMin = double.NaN;
                double YAxisMax = double.NaN;
                var YAxisLogBase = double.NaN;
                // A log axis cannot show 0, so Log mode uses 0.1 as the floor. ValuesSource below
                // clamps the counts to this floor.
                switch (ViewModel.YAxisScale)
                {
                    case VM.eYAxisScale.Linear:
                        YAxisMin = 0;
                        YAxisLogBase = double.NaN;
                        break;

                    case VM.eYAxisScale.Log:
                        YAxisMin = 0.1;
                        YAxisLogBase = 10;
                        break;
                }

                // Total uses the number of finite values. Max uses the tallest bin, which throws
                // on an empty DataCount and ends in the catch block.
                switch (ViewModel.YAxisMax)
                {
                    case VM.eYAxisMax.Total:
                        YAxisMax = ViewModel.DataNum;
                        break;

                    case VM.eYAxisMax.Max:
                        YAxisMax = ViewModel.DataCount.Max(e => e.Value.Count);
                        break;

                    default:
                        YAxisMax = ViewModel.DataNum;
                        break;
                }

                var UnitLevel = 0;
                if (ViewModel.DataCount.Any())
                {
                    float dummy = 0;
                    var max = (float)Math.Max(Math.Abs(XAxisMin), Math.Abs(XAxisMax));
                    PAData.Common.Library.GetAuxUnitValue(max, ref dummy, ref UnitLevel);
                }

                var XAxisTitle = PAUIModule.Properties.Resources.Histogram_SingularityDegree;
                var YAxisTitle = PAUIModule.Properties.Resources.Chart_StepCount;

                // X is each bin's lower edge in key order, so the extra top entry supplies the
                // last bin's right edge. Y is Math.Max(YAxisMin, Count): in Log mode a count of 0
                // is plotted at 0.1, and in Linear mode counts are unchanged.
                var series = new C1.WPF.C1Chart.XYDataSeries()
                {
                    XValuesSource = ViewModel.DataCount.OrderBy(e => e.Key).Select(e => e.Value.Min).ToList(),
                    ValuesSource = ViewModel.DataCount.OrderBy(e => e.Key).Select(e => Math.Max(YAxisMin, e.Value.Count)).ToList(),
                    ConnectionFill = this.FindResource("BrilavelColorBrush") as SolidColorBrush,
                    ConnectionStroke = this.FindResource("BrilavelDark1Brush") as SolidColorBrush,
                };

                PAData.ResultIDStatBuffer resultIDStat = null;

                // Uses the same unit-to-buffer mapping as UpdateData. Any other unit leaves
                // resultIDStat null, which hides the accent line.
                switch (ViewModel.Now.StatUnit)
                {
                    case PAData.eStatUnit.Sheet:
                    case PAData.eStatUnit.Screen:
                        resultIDStat = DataSet.GetResultIDStat_UnitSheet(ViewModel.Now.StatRange, ViewModel.Now.StatRangeID);
                        break;

                    case PAData.eStatUnit.Block:
                        resultIDStat = DataSet.GetResultIDStat_UnitBlock(ViewModel.Now.StatRange, ViewModel.Now.StatRangeID);
                        break;

                    case PAData.eStatUnit.Piece:
                        resultIDStat = DataSet.GetResultIDStat_UnitPieceClass(ViewModel.Now.StatRange, ViewModel.Now.StatRangeID);
                        break;
                }

                // The selected result ID's value at its absolute step. It is null when the buffer
                // or the entry is missing.
                var currentValue = resultIDStat?.Get(ViewModel.Now.ResultID, ViewModel.Now.StepNum_AllAbs)?.SingularityDegree;

                if ((currentValue != null))
                {
                    // NaN or infinite values use Hidden rather than Collapsed, and the text is
                    // still written. For example, 1.23456 shows as "1.235".
                    lineAccent.Visibility = !float.IsNaN(currentValue.Value) && !float.IsInfinity(currentValue.Value) ? Visibility.Visible : Visibility.Hidden;
                    lineAccent.DataPoint = new Point(currentValue.Value, double.NaN);
                    textMeas.Text = currentValue.Value.ToString("F3");
                }
                else
                    lineAccent.Visibility = Visibility.Collapsed;

                // NoData is true only when every bin is empty and no value fell outside the bins.
                ViewModel.NoData = !ViewModel.DataCount.Any(e => e.Value.Count > 0) && !ViewModel.ExistOutside;

                // Batches the series and axis changes between BeginUpdate and EndUpdate.
                this.chart.BeginUpdate();

                this.chart.Data.Children.Clear();
                this.chart.Data.Children.Add(series);
                // Auto limits are turned off so the bin range assigned below bounds the axis.
                this.chart.View.AxisX.AutoMin = false;
                this.chart.View.AxisX.AutoMax = false;

                this.chart.View.AxisX.Min = double.NaN;
                this.chart.View.AxisX.Max = double.NaN;
                this.chart.View.AxisX.Min = XAxisMin;
                this.chart.View.AxisX.Max = XAxisMax;

                this.chart.View.AxisX.Title = XAxisTitle;

                // Puts a tick on every bin edge. Union drops shared edges: bins [-3,-2.5) and
                // [-2.5,-2) give -3, -2.5 and -2 once each.
                this.chart.View.AxisX.ItemsSource = Mins.Union(Maxs).ToList();

                this.chart.View.AxisY.Min = double.NaN;
                this.chart.View.AxisY.Max = double.NaN;
                this.chart.View.AxisY.Min = YAxisMin;
                this.chart.View.AxisY.Max = YAxisMax;
                this.chart.View.AxisY.LogBase = YAxisLogBase;
                this.chart.View.AxisY.Title = YAxisTitle;

                this.chart.EndUpdate();
            }
            catch
            {
                // Any exception while building leaves an empty chart flagged NoData.
                this.chart.BeginUpdate();

                ViewModel.NoData = true;
                this.chart.Data.Children.Clear();

                this.chart.EndUpdate();
                return;
            }
        }

        private void chart_ActionEnter(object sender, EventArgs e)
        {
            // Shows a horizontal resize cursor while a zoom action is active. chart_ActionLeave
            // restores the arrow.
            if (sender is ZoomAction)
            {
                chart.Cursor = Cursors.SizeWE;
            }
        }

        private void chart_ActionLeave(object sender, EventArgs e)
        {
            chart.Cursor = Cursors.Arrow;
        }

        private void chart_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Scrolling forward (positive delta) zooms in; any other delta zooms out.
            if (e.Delta > 0)
                ViewModel.ZoomInCommand.Execute();
            else
                ViewModel.ZoomOutCommand.Execute();
        }

        private void ViewModel_ClipEventExecuted()
        {
            // Runs when the VM's ClipCommand raises ClipEventExecuted.
            MainWindow.Main.ClipCopy(clipGrid);
        }

        /// <summary>
        /// Finds the bin whose plotted point matches the chart point under the pointer, then fills
        /// the range and count labels from it.
        /// </summary>
        private void infoCircle_DataPointChanged(object sender, EventArgs ev)
        {
            if (infoCircle == null || ViewModel == null)
                return;

            // An X of double.MinValue is treated as "no point".
            if (infoCircle.DataPoint.X == double.MinValue)
                return;

            var Point = infoCircle.DataPoint;

            // A bin's plotted X is its Min, matching XValuesSource in UpdateChart.
            Func<RangeCount, double> GetX = (e) => e.Min;

            // Compares against the raw Count. In Log mode an empty bin is drawn at 0.1, so it does
            // not match here.
            var hit = ViewModel.DataCount.Values.FirstOrDefault(e => Same(new Point(GetX(e), e.Count), Point, 1E-6));
            infoCircle.Visibility = hit != null && buttonUseCircle.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;

            if (hit != null)
            {
                var Min = (float)hit.Min;
                var Max = (float)hit.Max;

                // For example, the bin from -0.5 to 0 shows "-0.5 _ 0".
                rangeLabel.Text = Min.ToString() + " _ " + Max.ToString();
                valueLabel.Text = hit.Count.ToString();
            }

            // Runs even when no bin was hit.
            ChartLibrary.SetInfocirclePamam(chartPanel, infoCircle, circle);
        }

        /// <summary>
        /// 同一の座標とみなすかの判定
        /// </summary>
        /// <param name="a">座標A</param>
        /// <param name="b">座標B</param>
        /// <param name="eps">判定精度</param>
        /// <remarks>座標比較用メソッド、グラフの拡大/縮小を行うと座標値に丸め誤差が発生するため</remarks>
        private bool Same(System.Windows.Point a, System.Windows.Point b, double eps = 1E-6)
        {
            // Adds the absolute X and Y differences. For (1, 5) against (1.0000004, 5) the sum is
            // 4E-7, which is below 1E-6, so the points count as the same.
            double delta = Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y);
            return (delta < eps);
        }

        private void chart_MouseEnter(object sender, MouseEventArgs e)
        {
            // WPF throws when an element that is already a child is added again, hence the check.
            if (!chartPanel.Children.Contains(infoCircle))
                chartPanel.Children.Add(infoCircle);

            // Refreshes the circle at once for the current point.
            infoCircle_DataPointChanged(this, EventArgs.Empty);
        }

        private void chart_MouseLeave(object sender, MouseEventArgs e)
        {
            chartPanel.Children.Remove(infoCircle);
        }

        #endregion

        /// <summary>
        /// Holds the current selection and the binned counts. It turns selection and update
        /// notifications into rebuilds and redraws through the UpdateChart event.
        /// </summary>
        public class VM : ChartZoomVM, IDataSelectable
        {
            #region プロパティ

            /// <summary>
            /// The last applied selection. It is null until the first DataSelected, and the redraw
            /// does nothing while it is null.
            /// </summary>
            public DataSelectParameter.Select Now;

            public DataSelectSubject DataSelect { get; } = new DataSelectSubject();

            /// <summary>
            /// Number of finite values in the last rebuild, used as the Y maximum in Total mode. It
            /// keeps its old value when UpdateData returns early.
            /// </summary>
            public int DataNum
            {
                get;
                private set;
            }

            private bool _NoData;
            public bool NoData
            {
                get { return _NoData; }
                set
                {
                    SetProperty(ref _NoData, value);
                }
            }

            /// <summary>
            /// Set when at least one value fits in no bin.
            /// </summary>
            private bool _ExistOutside;
            public bool ExistOutside
            {
                get { return _ExistOutside; }
                set
                {
                    if (_ExistOutside != value)
                    {
                        SetProperty(ref _ExistOutside, value);
                    }
                }
            }

            /// <summary>
            /// Defaults to Log. The setter redraws but does not rebin.
            /// </summary>
            private eYAxisScale _YAxisScale = eYAxisScale.Log;
            public eYAxisScale YAxisScale
            {
                get { return _YAxisScale; }
                set
                {
                    SetProperty(ref _YAxisScale, value);
                    UpdateChart?.Invoke();
                }
            }

            /// <summary>
            /// Defaults to Total, the first enum member. The setter only redraws.
            /// </summary>
            private eYAxisMax _YAxisMax;
            public eYAxisMax YAxisMax
            {
                get { return _YAxisMax; }
                set
                {
                    SetProperty(ref _YAxisMax, value);
                    UpdateChart?.Invoke();
                }
            }

            /// <summary>
            /// Changing this rebuilds the bins and redraws, although UpdateData does not read it.
            /// </summary>
            public bool? _ShowStatLine = false;
            public bool? ShowStatLine
            {
                get { return _ShowStatLine; }
                set
                {
                    SetProperty(ref _ShowStatLine, value);

                    SelectedCountingElementChanged();
                }
            }

            #region コマンド

            private DelegateCommand _ClipCommand;
            /// <summary>
            /// Created on first access and reused after that.
            /// </summary>
            public DelegateCommand ClipCommand =>
                _ClipCommand ?? (_ClipCommand = new DelegateCommand(ExecuteClipCommand));

            #endregion

            #endregion

            #region イベント・コンストラクタ

            public event Action UpdateChart;

            public event Action ClipEventExecuted;

            public VM() : base()
            {
                DataSelect.DataSelected += DataSelect_DataSelected;
            }

            private void DataSelect_DataSelected(DataSelectParameter.Select Parameter)
            {
                // Rebinning happens only for the first selection, or when the surface, stat range,
                // range ID or unit differ. Otherwise it also happens when the result IDs map to
                // different stat range IDs. Other changes, such as a new step, only redraw.
                bool IsNull = Now == null;
                if (!IsNull)
                {
                    bool AllDataUpdated = false; ;

                    if ((Now.Surface != Parameter.Surface) || (Now.StatRange != Parameter.StatRange) || (Now.StatRangeID != Parameter.StatRangeID) || (Now.StatUnit != Parameter.StatUnit))
                    {
                        AllDataUpdated = true;
                    }
                    else
                    {
                        var DataSet = VM.MainData.GetAllDataSet(Parameter.Surface);

                        if (DataSet.GetStatRangeID(Now.StatRange, MainData, Now.ResultID) != DataSet.GetStatRangeID(Parameter.StatRange, MainData, Parameter.ResultID))
                            AllDataUpdated = true;
                    }

                    if (AllDataUpdated)
                    {
                        // Uses the incoming Parameter, because Now still holds the previous
                        // selection at this point.
                        UpdateData(Parameter);
                    }
                }
                else
                {
                    UpdateData(Parameter);
                }

                // Now is replaced only after the comparison. The redraw runs every time so the
                // accent line follows step changes.
                Now = Parameter.Clone();
                UpdateChart?.Invoke();
            }

            private void SelectedCountingElementChanged()
            {
                UpdateData(Now);
                UpdateChart?.Invoke();
            }

            private void ExecuteClipCommand()
            {
                ClipEventExecuted?.Invoke();
            }

            protected override void OnPAUpdated(object sender, PAUpdateParam Param)
            {
                // Any of these update flags triggers a full rebuild and redraw.
                if (Param.IsTestDataUpdated || Param.IsResultDataUpdated || Param.IsDataConfigUpdated || Param.IsAppConfigUpdated || Param.IsPageChanged || Param.IsLicenseUpdated) //PA初期化、PAファイルの入れ替え、グラフ参照軸設定、装置値→表面値
                {
                    UpdateData(Now);
                    UpdateChart?.Invoke();
                }
            }

            #endregion

            #region メソッド

            /// <summary>
            /// Key is the bin index, starting at 0 in ascending X. After a rebuild with bins there
            /// is one extra zero-width entry past the last bin.
            /// </summary>
            public Dictionary<int, RangeCount> DataCount = new Dictionary<int, RangeCount>();

            /// <summary>
            /// Collects the finite values, builds equal-width bins symmetric about 0, and counts
            /// each value into its half-open bin.
            /// </summary>
            private void UpdateData(DataSelectParameter.Select Now)
            {
                ExistOutside = false;

                // These early returns leave the previous bins in place.
                if ((VM.MainData == null) || (Now == null))
                    return;

                var DataSet = VM.MainData.GetAllDataSet(Now.Surface);
                if (DataSet == null)
                    return;

                this.DataCount.Clear();

                var ResultID = VM.MainData.GetResultID(Now.Surface, Now.StatRange, Now.StatRangeID);

                PAData.ResultIDStatBuffer resultIDStat = null;

                switch (Now.StatUnit)
                {
                    case PAData.eStatUnit.Sheet:
                    case PAData.eStatUnit.Screen:
                        resultIDStat = DataSet.GetResultIDStat_UnitSheet(Now.StatRange, Now.StatRangeID);
                        break;

                    case PAData.eStatUnit.Block:
                        resultIDStat = DataSet.GetResultIDStat_UnitBlock(Now.StatRange, Now.StatRangeID);
                        break;

                    case PAData.eStatUnit.Piece:
                        resultIDStat = DataSet.GetResultIDStat_UnitPieceClass(Now.StatRange, Now.StatRangeID);
                        break;
                }

                // Reached after Clear, so the histogram stays empty.
                if (resultIDStat == null)
                    return;

                List<float> values = null;

                // Takes every result ID at steps 1 to MaxStepNum_All, skips missing entries and
                // drops NaN and infinite values.
                values = ResultID.SelectMany(r => PAData.Extension.EnumerableEx.EnumerableEx.Range(1, DataSet.MaxStepNum_All).Select(s => resultIDStat.Get(r, s)).Where(e => e != null).Select(e => e.SingularityDegree)).Where(e => !float.IsNaN(e) && !float.IsInfinity(e)).ToList();

                DataNum = values.Count;

                if (values.Any())
                {
                    // The largest magnitude, rounded up: 2.3 becomes 3.
                    int max = (int)Math.Ceiling(values.Select(e => Math.Abs(e)).Max());
                    var XAxisSymmetricOrig = 0.0;

                    // Example with max 3: Quotient is 0.5, Count is 12 and the bins run from -3 to
                    // 3. With max 40: Level is 50, Quotient is ceil(80/50) = 2, Count is 40 and
                    // the bins run from -40 to 40. With max 0 there are no bins at all.
                    var Level = Math.Min(50.0, 2.0 * max);
                    var Quotient = max < 10 ? 0.5 : (int)Math.Ceiling((2.0 * max) / Level);
                    var Count = (int)Math.Ceiling((double)max / Quotient) * 2;

                    var Mins = XAxisSymmetricOrig - ((Quotient * Count) / 2);
                    var Min = Mins;
                    double Max = double.NaN;

                    // Each bin starts where the previous one ended, so the bins leave no gaps.
                    for (int i = 0; i < Count; i++)
                    {
                        Max = Min + Quotient;
                        DataCount.Add(i, new RangeCount(Min, Max));
                        Min = Max;
                    }

                    this.ExistOutside = false;
                    var Keys = DataCount.Keys.OrderBy(e => e).ToList();

                    foreach (var value in values)
                    {
                        // The expected bin index. Neighbouring keys are also tried, to absorb
                        // rounding at bin edges.
                        var index = (int)Math.Floor((value - Mins) / Quotient);
                        bool Added = false;
                        foreach (var key in GetNearValues(Keys, index))
                        {
                            if (DataCount.ContainsKey(key))
                            {
                                if (DataCount[key].Min <= value && value < DataCount[key].Max)
                                {
                                    DataCount[key].Count++;
                                    Added = true;
                                    break;
                                }
                            }
                        }

                        // Example: with max 3 a value of exactly 3 gives index 12. The nearest bin
                        // [2.5,3) excludes 3, so the value is counted as outside. When every value
                        // is 0 there are no bins and every value is outside.
                        if (!Added)
                            ExistOutside = true;
                    }

                    // The check matters when max is 0 and no bins exist. Otherwise it appends a
                    // zero-width entry at the top edge, with count 0.
                    if (DataCount.Any())
                    {
                        this.DataCount.Add(DataCount.Keys.Max() + 1, new RangeCount(DataCount.Values.Max(e => e.Max), DataCount.Values.Max(e => e.Max)));
                    }
                }

            }

            /// <summary>
            /// Binary search over the sorted keys. When the target is absent, mid ends at the last
            /// probed position. It yields the keys at mid-1, mid and mid+1 where they exist. With
            /// keys 0..11, target 5 yields 4, 5 and 6; target 12 yields 10 and 11.
            /// </summary>
            public IEnumerable<int> GetNearValues(List<int> list, int target)
            {
                if (list == null || !list.Any())
                    yield break;

                int left = 0;
                int right = list.Count - 1;
                int mid = (left + right) / 2;

                while (left <= right)
                {
                    mid = (left + right) / 2;
                    if (list[mid] == target)
                    {
                        break;
                    }

                    if (target < list[mid])
                        right = mid - 1;
                    else
                        left = mid + 1;
                }

                if (0 <= mid - 1 && mid - 1 < list.Count)
                    yield return list[mid - 1];

                if (0 <= mid && mid < list.Count)
                    yield return list[mid];

                if (0 <= mid + 1 && mid + 1 < list.Count)
                    yield return list[mid + 1];
            }

            #endregion

            public enum eYAxisMax
            {
                Total,
                Max,
            }
            public enum eYAxisScale
            {
                Linear,
                Log
            }
        }

        /// <summary>
        /// A half-open [Min, Max) bin. Min and Max are fixed at construction, and UpdateData
        /// increments Count.
        /// </summary>
        public class RangeCount
        {

            public double Min { get; private set; }
            public double Max { get; private set; }
            public int Count { get; set; }

            public double Middle
            {
                get
                {
                    return (Min + Max) / 2.0;
                }
            }

            public RangeCount(double Min, double Max)
            {
                this.Min = Min;
                this.Max = Max;
            }
        }
    }
}
