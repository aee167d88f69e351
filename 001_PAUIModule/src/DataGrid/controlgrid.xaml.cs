/*
 * Code-behind for the user control whose c1Grid the grid managers reach; it only loads its XAML.
 */
using System.Runtime.Remoting.Contexts;
using System.Windows.Controls;

namespace PAUIModule.DataGrid
{
    /// <summary>
    /// ControlGrid.xaml の相互作用ロジック
    /// </summary>
    public partial class ControlGrid : UserControl
    {
        public ControlGrid()
        {
            InitializeComponent();
        }
    }
}
