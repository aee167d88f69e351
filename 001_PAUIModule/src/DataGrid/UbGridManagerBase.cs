using C1.WPF.FlexGrid;
using System.Linq;
using System.Windows.Data;

namespace PAUIModule.DataGrid
{
    /// <summary>
    /// Base of the transposed grids: the derived manager fills GridItemSource with one UbRowData
    /// per row and ColDefDict with one unbound column per key of UbRowData.DataValue (1, 2, ...);
    /// UpdateDisplay binds each column to its key and shows the rows in key order.
    /// </summary>
    public abstract class UbGridManagerBase : ManagerBase
    {
        protected UbData GridItemSource { get; } = new UbData();

        protected override void Initialize()
        {
            c1Grid.AutoGenerateColumns = false;
            c1Grid.AllowMerging = AllowMerging.AllHeaders;
            c1Grid.Columns.Clear();
            c1Grid.Rows.Clear();
            c1Grid.ColumnHeaders.Rows.Clear();
            for (int i = 0; i < FixedRowNum; i++)
            {
                c1Grid.ColumnHeaders.Rows.Add(new Row());
            }
            InitializeColData();
        }

        protected override void UpdateDisplay(bool IsFilterClear)
        {
            c1Grid.Columns.Clear();
            foreach (var Col in ColDefDict.OrderBy(e => e.Key))
            {
                Col.Value.ColItem.Binding = new Binding("DataValue[" + Col.Key + "]") { Mode = BindingMode.OneWay };
                c1Grid.Columns.Add(Col.Value.ColItem);
                int ColIndex = c1Grid.Columns.Count - 1;
                for (int HeadRow = 0; HeadRow < FixedRowNum; HeadRow++)
                {
                    c1Grid.ColumnHeaders[HeadRow, ColIndex] = HeadRow == 0 ? Col.Value.GetHeaderString1() : Col.Value.GetHeaderString2();
                }
            }
            c1Grid.ItemsSource = GridItemSource.GridDataList.OrderBy(e => e.Key).Select(e => e.Value).ToList();
        }

        /// <summary>
        /// Shows one footer row holding the given row's values under their columns.
        /// </summary>
        protected void SetFooterRows(UbRowData RowData)
        {
            c1Grid.ColumnFooterRows.Clear();
            c1Grid.ColumnFooters.Rows.Add(new Row());
            var Keys = ColDefDict.Keys.OrderBy(e => e).ToList();
            for (int i = 0; i < Keys.Count && i < c1Grid.Columns.Count; i++)
            {
                RowData.DataValue.TryGetValue(Keys[i], out object Value);
                c1Grid.ColumnFooters[0, i] = Value;
            }
        }
    }
}
