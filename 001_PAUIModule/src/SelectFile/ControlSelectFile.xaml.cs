/*
 * Code-behind for a WPF user control. It runs the generated initialization and hides the
 * DebugBuildMessage element. It also exposes its DataContext as MainWindow.MainWindowVM, and
 * because of the as cast that property is null when the DataContext is any other type.
 */
using System.Windows.Controls;
using CustomControlLibrary;
using System.Windows;
using Prism.Mvvm;
using Prism.Commands;
using PAData;
using PAUIModule.Common;
using PAUIModule.Properties;


namespace PAUIModule.SelectFile
{
	/// <summary>
	/// ControlSelectFile.xaml の相互作用ロジック
	/// </summary>
	public partial class ControlSelectFile : UserControl
    {
        //==============================================================================================================
        #region Constructor
        //==============================================================================================================

        public ControlSelectFile()
        {
            InitializeComponent();
            // Collapsed rather than Hidden, so the message takes no layout space. This runs after
            // InitializeComponent because the named element exists only once the XAML has been
            // loaded.
            this.DebugBuildMessage.Visibility = Visibility.Collapsed;
        }

        //==============================================================================================================
        #endregion
        //==============================================================================================================

        
        
        
        
        
        //==============================================================================================================
        #region Properties
        //==============================================================================================================

        public MainWindow.MainWindowVM ViewModel => DataContext as MainWindow.MainWindowVM;

        //==============================================================================================================

        #endregion

    }
}
