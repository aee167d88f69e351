using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using C1.WPF;
using C1.WPF.C1Chart;
using C1.WPF.Extended;

using PAUIModule.Common;
using PAUIModule.DataGrid;

namespace PAUIModule.DebugTools
{
    /// <summary>
    /// ControlDebugMain.xaml の相互作用ロジック
    /// </summary>
    public partial class ControlDebugMain : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Only loads the XAML; the tab control declared there holds the three debug tools.
        /// </summary>
        public ControlDebugMain()
        {
            InitializeComponent();
        }
    }
}
