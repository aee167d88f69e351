// Stand-in for ComponentOne's WPF property grid, written from this code's calls; not the maker's code.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace C1.WPF.Extended
{
    /// <summary>Lists the public properties of SelectedObject with their values (read-only).</summary>
    public class C1PropertyGrid : UserControl
    {
        private readonly ScrollViewer _scroller = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };
        private object _selectedObject;

        public C1PropertyGrid()
        {
            Content = _scroller;
        }

        public object SelectedObject
        {
            get => _selectedObject;
            set
            {
                _selectedObject = value;
                Fill();
            }
        }

        /// <summary>
        /// Builds a new grid of name and value pairs each time, with each value turned into text
        /// once by ToString; ComponentOne's C1PropertyGrid instead shows editors that write changed
        /// values back to the object.
        /// </summary>
        private void Fill()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            if (_selectedObject != null)
            {
                foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(_selectedObject))
                {
                    string text;
                    try
                    {
                        text = p.GetValue(_selectedObject)?.ToString() ?? "";
                    }
                    catch (System.Exception e)
                    {
                        text = e.GetBaseException().Message;
                    }
                    int row = grid.RowDefinitions.Count;
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    var name = new TextBlock { Text = p.Name, Margin = new Thickness(2, 1, 8, 1) };
                    var value = new TextBlock { Text = text, Margin = new Thickness(2, 1, 2, 1) };
                    Grid.SetRow(name, row);
                    Grid.SetRow(value, row);
                    Grid.SetColumn(value, 1);
                    grid.Children.Add(name);
                    grid.Children.Add(value);
                }
            }
            _scroller.Content = grid;
        }
    }
}
