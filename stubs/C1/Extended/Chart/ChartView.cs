// Stand-in for ComponentOne's WPF chart (view and axes), written from this code's calls; not the maker's code.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace C1.WPF.C1Chart
{
    /// <summary>The chart's axes and its layers (panels of objects placed at data points).</summary>
    public class ChartView
    {
        private bool _inverted;
        private Axis _axisX;

        public ChartView()
        {
            AxisX = new Axis();
            AxisY.Changed += OnAxisChanged;
            Layers.CollectionChanged += (s, e) => Changed?.Invoke();
        }

        /// <summary>In a HighLow chart: the bars lie along the X axis, one series per place on the Y axis.</summary>
        public bool Inverted { get => _inverted; set { _inverted = value; Changed?.Invoke(); } }

        public Axis AxisX
        {
            get => _axisX;
            set
            {
                if (_axisX != null)
                {
                    _axisX.Changed -= OnAxisChanged;
                }
                _axisX = value;
                _axisX.Changed += OnAxisChanged;
                Changed?.Invoke();
            }
        }

        public Axis AxisY { get; } = new Axis();

        public ObservableCollection<ChartPanel> Layers { get; } = new ObservableCollection<ChartPanel>();

        internal event Action Changed;

        private void OnAxisChanged()
        {
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// An axis: its range (Min/Max, NaN for the data's), labels, title and zoom. Scale is the visible part of the
    /// range (1 shows it all); the scroll bar moves that part along the range.
    /// </summary>
    public class Axis : DependencyObject
    {
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(
            "Scale", typeof(double), typeof(Axis), new PropertyMetadata(1.0, OnScaleChanged));

        private bool _isTime;
        private AxisScrollBar _scrollBar;
        private double _min = double.NaN;
        private double _max = double.NaN;
        private object _title;
        private IEnumerable _itemsSource;
        private double _logBase = double.NaN;
        private string _annoFormat;

        // Start of the visible part, as a fraction of the whole range.
        internal double Start;
        // The range drawn last, for turning data values into fractions of the axis and back.
        internal double VisibleMin = 0;
        internal double VisibleMax = 1;
        internal double FullMin = double.NaN;
        internal double FullMax = double.NaN;

        public double Scale
        {
            get => (double)GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }

        /// <summary>The values are dates (OLE automation dates), labelled as dates.</summary>
        public bool IsTime { get => _isTime; set { _isTime = value; OnChanged(); } }

        public AxisScrollBar ScrollBar { get => _scrollBar; set { _scrollBar = value; OnChanged(); } }

        /// <summary>True while Min is NaN (taken from the data); setting false fixes Min at the range drawn last.</summary>
        public bool AutoMin
        {
            get => double.IsNaN(Min);
            set { Min = value ? double.NaN : double.IsNaN(Min) ? FullMin : Min; }
        }

        /// <summary>True while Max is NaN (taken from the data); setting false fixes Max at the range drawn last.</summary>
        public bool AutoMax
        {
            get => double.IsNaN(Max);
            set { Max = value ? double.NaN : double.IsNaN(Max) ? FullMax : Max; }
        }

        public double Min { get => _min; set { _min = value; OnChanged(); } }
        public double Max { get => _max; set { _max = value; OnChanged(); } }
        public object Title { get => _title; set { _title = value; OnChanged(); } }

        /// <summary>The values to label; null lets the axis choose evenly spaced ones.</summary>
        public IEnumerable ItemsSource { get => _itemsSource; set { _itemsSource = value; OnChanged(); } }

        /// <summary>NaN for a linear axis, else the base of a logarithmic one.</summary>
        public double LogBase { get => _logBase; set { _logBase = value; OnChanged(); } }

        /// <summary>Format of the labels (a date format when IsTime).</summary>
        public string AnnoFormat { get => _annoFormat; set { _annoFormat = value; OnChanged(); } }

        internal event Action Changed;

        internal bool HasLogBase => !double.IsNaN(LogBase) && LogBase > 1;

        internal bool IsLog => HasLogBase && VisibleMin > 0;

        internal double ToFraction(double value)
        {
            if (IsLog)
            {
                return (Math.Log(value) - Math.Log(VisibleMin)) / (Math.Log(VisibleMax) - Math.Log(VisibleMin));
            }
            return (value - VisibleMin) / (VisibleMax - VisibleMin);
        }

        internal double FromFraction(double t)
        {
            if (IsLog)
            {
                return Math.Exp(Math.Log(VisibleMin) + t * (Math.Log(VisibleMax) - Math.Log(VisibleMin)));
            }
            return VisibleMin + t * (VisibleMax - VisibleMin);
        }

        /// <summary>Sets the visible part of [min, max] from Scale and the scroll position.</summary>
        internal void SetRange(double min, double max)
        {
            FullMin = min;
            FullMax = max;
            double scale = Math.Min(1, Math.Max(1e-9, Scale));
            Start = Math.Max(0, Math.Min(1 - scale, Start));
            if (HasLogBase && min > 0)
            {
                double lmin = Math.Log(min);
                double lmax = Math.Log(max);
                VisibleMin = Math.Exp(lmin + Start * (lmax - lmin));
                VisibleMax = Math.Exp(lmin + (Start + scale) * (lmax - lmin));
            }
            else
            {
                VisibleMin = min + Start * (max - min);
                VisibleMax = min + (Start + scale) * (max - min);
            }
        }

        private void OnChanged()
        {
            Changed?.Invoke();
        }

        // Zooming keeps the middle of the visible part where it is.
        private static void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var axis = (Axis)d;
            double middle = axis.Start + Math.Min(1, (double)e.OldValue) / 2;
            axis.Start = middle - Math.Min(1, (double)e.NewValue) / 2;
            axis.OnChanged();
        }
    }

    /// <summary>Scroll bar of a zoomed axis: its thumb is the visible part of the axis range.</summary>
    public class AxisScrollBar : ScrollBar
    {
    }
}
