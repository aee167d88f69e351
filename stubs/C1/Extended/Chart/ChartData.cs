// Stand-in for ComponentOne's WPF chart (data and series), written from this code's calls; not the maker's code.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Data;
using System.Windows.Media;

namespace C1.WPF.C1Chart
{
    public class ChartData
    {
        private IEnumerable _itemNames;

        public ChartData()
        {
            Children.CollectionChanged += Children_CollectionChanged;
        }

        public ObservableCollection<DataSeries> Children { get; } = new ObservableCollection<DataSeries>();

        /// <summary>Names of the series, shown at their places on the category axis of a HighLow chart.</summary>
        public IEnumerable ItemNames
        {
            get => _itemNames;
            set { _itemNames = value; Changed?.Invoke(); }
        }

        internal event Action Changed;

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (DataSeries s in e.OldItems)
                {
                    s.Changed -= OnSeriesChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (DataSeries s in e.NewItems)
                {
                    s.Changed += OnSeriesChanged;
                }
            }
            Changed?.Invoke();
        }

        private void OnSeriesChanged()
        {
            Changed?.Invoke();
        }
    }

    /// <summary>A series of values; the connection brushes draw its line and the area under it, the symbol brushes its points or bars.</summary>
    public class DataSeries
    {
        private IEnumerable _itemsSource;
        private IEnumerable _valuesSource;
        private Brush _connectionFill;
        private Brush _connectionStroke;
        private Brush _symbolFill;
        private Brush _symbolStroke;
        private double _symbolStrokeThickness = 1;

        public IEnumerable ItemsSource { get => _itemsSource; set { _itemsSource = value; OnChanged(); } }
        public IEnumerable ValuesSource { get => _valuesSource; set { _valuesSource = value; OnChanged(); } }
        public Brush ConnectionFill { get => _connectionFill; set { _connectionFill = value; OnChanged(); } }
        public Brush ConnectionStroke { get => _connectionStroke; set { _connectionStroke = value; OnChanged(); } }
        public Brush SymbolFill { get => _symbolFill; set { _symbolFill = value; OnChanged(); } }
        public Brush SymbolStroke { get => _symbolStroke; set { _symbolStroke = value; OnChanged(); } }
        public double SymbolStrokeThickness { get => _symbolStrokeThickness; set { _symbolStrokeThickness = value; OnChanged(); } }

        internal event Action Changed;

        internal void OnChanged()
        {
            Changed?.Invoke();
        }
    }

    /// <summary>Points at (XValuesSource[i], ValuesSource[i]); without X values a point's X is its index.</summary>
    public class XYDataSeries : DataSeries
    {
        private IEnumerable _xValuesSource;

        public IEnumerable XValuesSource { get => _xValuesSource; set { _xValuesSource = value; OnChanged(); } }
    }

    /// <summary>In a HighLow chart, one bar per item of ItemsSource, from its low value to its high value, read through the bindings' paths.</summary>
    public class HighLowSeries : XYDataSeries
    {
        private Binding _lowValueBinding;
        private Binding _highValueBinding;

        public Binding LowValueBinding { get => _lowValueBinding; set { _lowValueBinding = value; OnChanged(); } }
        public Binding HighValueBinding { get => _highValueBinding; set { _highValueBinding = value; OnChanged(); } }
    }
}
