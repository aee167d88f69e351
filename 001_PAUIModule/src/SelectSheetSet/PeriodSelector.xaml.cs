/*
 * Draws front-side and back-side test results and the view model's periods on a chart, one series
 * per row, and lets the user pick a period by clicking its bar. Assigning DataContext moves the
 * ItemNumChanged and SelectedItemChanged subscriptions, so either event runs UpdateData.
 * UpdateData rebuilds the result series from MainData and passes a padded time range to
 * UpdateView. UpdateView rebuilds the chart children in a fixed order, and the click handler
 * depends on that order to turn a Y coordinate back into a period index. Shift-press starts a
 * range drag, tracked by SelectingPeriod until the button is released or the mouse leaves the
 * chart.
 */
using C1.WPF.C1Chart;

using PAData;
using PAData.Common;

using PAUIModule.Common;
using PAUIModule.DataBrowser;
using PAUIModule.Properties;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace PAUIModule.SelectSheetSet
{
	/// <summary>
	/// PeriodSelector.xaml の相互作用ロジック
	/// </summary>
	public partial class PeriodSelector
	{
		public PeriodVM ViewModel => DataContext as PeriodVM;

		/// <summary>
		/// Because this hides the base property with new, only assignments made through a
		/// PeriodSelector-typed reference run this setter; an inherited or bound DataContext
		/// attaches no handlers.
		/// </summary>
		public new object DataContext
		{
			get => base.DataContext;
			set
			{
				// Detach from the outgoing view model first, so it stops calling UpdateData on
				// this control.
				if (base.DataContext is PeriodVM _ViewModel)
				{
					_ViewModel.ItemNumChanged -= UpdateData;
					_ViewModel.SelectedItemChanged -= UpdateData;
				}

				base.DataContext = value;

				if (base.DataContext is PeriodVM ViewModel)
				{
					ViewModel.ItemNumChanged += UpdateData;
					ViewModel.SelectedItemChanged += UpdateData;
				}
			}
		}

		/// <summary>
		/// UpdateData replaces these series; UpdateView re-adds the most recently built ones, so a
		/// redraw after a click reuses them without querying MainData again.
		/// </summary>
		HighLowSeries Front = new HighLowSeries();
		HighLowSeries Back = new HighLowSeries();
		/// <summary>
		/// When true, the back series takes row 1 and every period row moves down by one.
		/// </summary>
		private bool HasBack = false;

		private readonly ChartZoomVM ZoomToolBarViewModel = new ChartZoomVM();

		public PeriodSelector()
		{
			InitializeComponent();

			ZoomToolBarViewModel.Chart = chart;
			toolBar.DataContext = ZoomToolBarViewModel;

			// The chart starts with no series; content appears only after UpdateData or UpdateView
			// runs.
			chart.Data.Children.Clear();
		}

		public void UpdateData()
		{
			if (ViewModel is null)
			{
				return;
			}

			MainData md = ViewModelBase.MainData;

			//表面
			List<ResultDetail> Frontデータ = md.DataSet_Front.GetResultDetail(md.GetResultIDAll(eSurface.Front)).OrderBy(e => e.TestEnd).ToList();

			//裏面
			List<ResultDetail> Backデータ = md.DataSet_Back.GetResultDetail(md.GetResultIDAll(eSurface.Back)).OrderBy(e => e.TestEnd).ToList();

			//裏面あり
			HasBack = md.HasBack;

			// Each result is drawn from its TestStart (low) to its TestEnd (high).
			Front = new HighLowSeries()
			{
				ItemsSource = Frontデータ,
				LowValueBinding = new Binding("TestStart"),
				HighValueBinding = new Binding("TestEnd"),
				SymbolStrokeThickness = 1.0,
				ConnectionStroke = FindResource("BrilavelDark1Brush") as SolidColorBrush,
				SymbolFill = FindResource("BrilavelWhiteAccent1Brush") as SolidColorBrush,
				SymbolStroke = FindResource("BrilavelDark1Brush") as SolidColorBrush,
			};

			Back = new HighLowSeries()
			{
				ItemsSource = Backデータ,
				LowValueBinding = new Binding("TestStart"),
				HighValueBinding = new Binding("TestEnd"),
				SymbolStrokeThickness = 1.0,
				ConnectionStroke = FindResource("BrilavelDark1Brush") as SolidColorBrush,
				SymbolFill = FindResource("BrilavelWhiteBrush") as SolidColorBrush,
				SymbolStroke = FindResource("BrilavelDark1Brush") as SolidColorBrush,
			};

			//データが残っている場合はそこから表示範囲を算出する
			if (Frontデータ.Any() || Backデータ.Any())
			{
				// Both surfaces are combined, so the range covers the earliest start and the
				// latest end across them.
				DateTime Min = Frontデータ.Concat(Backデータ).Select(e => e.TestStart).Min();
				DateTime Max = Frontデータ.Concat(Backデータ).Select(e => e.TestEnd).Max();

				TimeSpan Padding = Max - Min;
				// Pads each side by 1/20 of the span. For example, a 10-day span gets 12 hours
				// before Min and 12 hours after Max. A zero span gets no padding.
				Padding = new TimeSpan(Padding.Ticks / 20);

				Min = Min.Add(-Padding);
				Max = Max.Add(Padding);

				UpdateView(Min, Max);
			}
			else
			{
				// With no results, both limits stay null and the X axis autoscales.
				UpdateView();
			}
		}

		/// <summary>
		/// Clears and re-adds every child in this order: front, optional back, then one series per
		/// period. The legend names are built in step with the children, so they line up one to
		/// one.
		/// </summary>
		public void UpdateView(DateTime? Min = null, DateTime? Max = null)
		{
			List<string> ItemNames = new List<string>();

			chart.BeginUpdate();

			chart.Data.Children.Clear();

			//表面
			chart.Data.Children.Add(Front);

			if (HasBack)
			{
				ItemNames.Add(Properties.Resources.ControlSelectSheetSet_FrontSideResults);
			}
			else
			{
				ItemNames.Add(Properties.Resources.ControlSelectSheetSet_Results);
			}

			//裏面
			if (HasBack)
			{
				chart.Data.Children.Add(Back);
				ItemNames.Add(Properties.Resources.ControlSelectSheetSet_BackSideResults);
			}

			//期間
			foreach (var d in ViewModel.PeriodItems.Select((e, i) => new { Elem = e, Idx = i }))
			{
				// A period's single element gives it its own row, labelled by its 1-based
				// position.
				HighLowSeries s = new HighLowSeries()
				{
					ItemsSource = new SheetSet_Period[] { d.Elem },
					LowValueBinding = new Binding("From"),
					HighValueBinding = new Binding("To"),
					ConnectionStroke = FindResource("BrilavelDark1Brush") as SolidColorBrush,
					SymbolFill = FindResource("BrilavelLight1Brush") as SolidColorBrush,
					SymbolStroke = FindResource("BrilavelDark1Brush") as SolidColorBrush,
				};

				// The selected period, matched with ==, is drawn thicker and in highlight brushes.
				if (d.Elem == ViewModel.SelectedItem)
				{
					s.SymbolStrokeThickness = 2.0;
					s.ConnectionStroke = FindResource("HighlightAccent1Brush") as SolidColorBrush;
					s.SymbolFill = FindResource("HighlightBrush_Light") as SolidColorBrush;
					s.SymbolStroke = FindResource("HighlightAccent1Brush") as SolidColorBrush;
				}

				chart.Data.Children.Add(s);

				ItemNames.Add(Properties.Resources.ControlSelectSheetSet_Period + " " + (d.Idx + 1).ToString());
			}

			//凡例の反映
			chart.Data.ItemNames = ItemNames;

			//日付表示書式の設定
			if (Min.HasValue && Max.HasValue)
			{
				// A year pattern is passed only when Min and Max fall in different years. When no
				// range is given, a year pattern is passed as well.
				if (Min.Value.Year < Max.Value.Year)
				{
					chart.View.AxisX.AnnoFormat = Library.GetDateFormat_UI(Library.eDateFormatType.Default, "yyyy", "M", "d") + " " + Library.ShortTimeFormat;
				}
				else
				{
					chart.View.AxisX.AnnoFormat = Library.GetDateFormat_UI(Library.eDateFormatType.YMD, "", "M", "d") + " " + Library.ShortTimeFormat;
				}
			}
			else
			{
				chart.View.AxisX.AnnoFormat = Library.GetDateFormat_UI(Library.eDateFormatType.YMD, "yyyy", "M", "d") + " " + Library.ShortTimeFormat;
			}

			//X表示範囲の設定
			chart.View.AxisX.Min = double.NaN;
			chart.View.AxisX.Max = double.NaN;
			// Both limits were cleared first, so the new Min is never paired with the old Max. NaN
			// lets the axis autoscale.
			chart.View.AxisX.Min = Min.HasValue ? Min.Value.ToOADate() : double.NaN;
			chart.View.AxisX.Max = Max.HasValue ? Max.Value.ToOADate() : double.NaN;

			//Y表示範囲の設定
			chart.View.AxisY.Min = double.NaN;
			chart.View.AxisY.Max = double.NaN;
			// The click handler assumes series n sits at Y = n. With front, back and two periods,
			// there are 4 children and Y runs from -1.33 to 4.
			chart.View.AxisY.Min = -(double)chart.Data.Children.Count / 3.0;
			chart.View.AxisY.Max = chart.Data.Children.Count;

			chart.EndUpdate();
		}

		private void chart_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			// A positive wheel delta zooms in; zero or a negative delta zooms out.
			if (e.Delta > 0)
			{
				ZoomToolBarViewModel.ZoomInCommand.Execute();
			}
			else
			{
				ZoomToolBarViewModel.ZoomOutCommand.Execute();
			}
		}

		/// <summary>
		/// True from a Shift-press until release or leave; while it is set, releasing the button
		/// selects nothing.
		/// </summary>
		bool SelectingPeriod = false;

		private void chart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if ((Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) == KeyStates.Down
				|| (Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) == KeyStates.Down)
			{
				// Anchors the begin marker at the cursor's X, keeps its Y, and then makes the
				// markers follow mouse moves.
				begin.DataPoint = new Point(mousePoint.DataPoint.X, begin.DataPoint.Y);

				mousePoint.Action = ChartPanelAction.MouseMove;
				end.Action = ChartPanelAction.MouseMove;

				chart.Cursor = Cursors.SizeWE;

				SelectingPeriod = true;
			}
		}

		private void chart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (SelectingPeriod == false)
			{
				// Example with HasBack: a click at Y 2.2 rounds to 1, then drops to 0, giving the
				// first period. The click must also fall inside that period's From to To range on
				// X.
				int Idx = (int)Math.Round(mousePoint.DataPoint.Y - 1);

				if (HasBack)
				{
					Idx--;
				}

				if (0 <= Idx && Idx < ViewModel.PeriodItems.Count)
				{
					SheetSet_Period Period = ViewModel.PeriodItems[Idx];

					if (Period.From.ToOADate() <= mousePoint.DataPoint.X && mousePoint.DataPoint.X <= Period.To.ToOADate())
					{
						ViewModel.SelectedItem = Period;

						// Called without limits, so the X axis drops the padded range that
						// UpdateData computed.
						UpdateView();
					}
				}
			}

			// Marker actions and the cursor are restored whether or not a period was selected.
			mousePoint.Action = ChartPanelAction.MouseMove;
			end.Action = ChartPanelAction.LeftMouseButtonDrag;

			chart.Cursor = Cursors.Arrow;

			SelectingPeriod = false;
		}

		private void chart_MouseLeave(object sender, MouseEventArgs e)
		{
			// Leaving the chart ends a range drag the same way a release does, but without
			// selecting a period.
			mousePoint.Action = ChartPanelAction.MouseMove;
			end.Action = ChartPanelAction.LeftMouseButtonDrag;

			chart.Cursor = Cursors.Arrow;

			SelectingPeriod = false;
		}
	}

	class PeriodSelectorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Maps a date to an X data coordinate with Y left as NaN. A value that is not a
			// DateTime throws when cast.
			return new Point(((DateTime)value).ToOADate(), double.NaN);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only the point's X is read back as a date.
			return DateTime.FromOADate(((Point)value).X);
		}
	}
}
