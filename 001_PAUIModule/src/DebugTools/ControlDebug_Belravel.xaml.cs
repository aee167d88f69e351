/*
 * Code-behind for a debug user control. The constructor loads the XAML, and the handlers bound
 * there for grid selection, text input and buttons have empty bodies. DoEvents is the only member
 * with behavior: it pumps the dispatcher queue on the calling thread.
 */
using System;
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
    public partial class ControlDebug_Belravel : System.Windows.Controls.UserControl
    {
        public ControlDebug_Belravel()
        {
            InitializeComponent();
        }

        private void StepGridManage_SelectionChanged(object sender, C1.WPF.FlexGrid.CellRangeEventArgs e)
        {

        }

        private void StepGridManage_SelectedItemChanged(object sender, EventArgs e)
        {

        }

        private void textSelectedDataNum_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

        }

        private void btnInitialize_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnDebug_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Runs a nested dispatcher loop on the calling thread until the queued operations with
        /// priority above Background have been processed. This lets layout, rendering and input
        /// catch up inside a long-running handler.
        /// </summary>
        private void DoEvents()
        {
            System.Windows.Threading.DispatcherFrame frame = new System.Windows.Threading.DispatcherFrame();
            // Ends the nested loop by clearing Continue, the flag PushFrame checks before it
            // returns.
            System.Windows.Threading.DispatcherOperationCallback cb = (obj) =>
            {
                ((System.Windows.Threading.DispatcherFrame)obj).Continue = false;
                return null;
            };
            // Background is below Render, Loaded and Input priority, so the callback runs only
            // after those items are handled. Queuing it before PushFrame ensures the loop has an
            // item that will stop it.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, cb, frame);
            // Blocks here, processing messages, until the callback above sets Continue to false.
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }

        private void btnGroup_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnClearGroup_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnInitializeUB_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnUpdateUB_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnSetFooter_Click(object sender, RoutedEventArgs e)
        {

        }
        private void btnGoupUB_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnGroupClearUB_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btnFooterUB_Click(object sender, RoutedEventArgs e)
        {

        }

    }
}
