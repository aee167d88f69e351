/*
 * Row contract for data grids: a data number, a row foreground brush, a data type, and a cell
 * value lookup by binding name.
 */
using System;
using System.Windows.Media;

namespace PAUIModule.DataGrid
{
    public interface IGridData
    {
        uint DataNum { get; }
        Brush RowForeground { get; }
        Type DataType { get; }

        object GetValue(string BindName);
    }
}
