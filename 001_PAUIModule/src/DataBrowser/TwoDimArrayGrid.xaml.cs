using MathNet.Numerics.LinearAlgebra;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace PAUIModule.DataBrowser
{
    /// <summary>
    /// Shows a matrix as a table: one grid row per matrix row, columns headed by their 0-based index.
    /// </summary>
    public partial class TwoDimArrayGrid : UserControl
    {
        public TwoDimArrayGrid()
        {
            InitializeComponent();
        }

        public void Set<T>(Matrix<T> Matrix, Func<T, string> ToText) where T : struct, IEquatable<T>, IFormattable
        {
            grid.Columns.Clear();
            for (int Col = 0; Col < Matrix.ColumnCount; Col++)
            {
                grid.Columns.Add(new DataGridTextColumn() { Header = Col.ToString(), Binding = new Binding("[" + Col + "]") });
            }
            grid.ItemsSource = Matrix.EnumerateRows().Select(Row => Row.Select(ToText).ToArray()).ToList();
        }
    }
}
