using System.Windows.Controls;

namespace PAUIModule.DataBrowser
{
    /// <summary>
    /// Zoom buttons for the IZoomable view model set as DataContext.
    /// </summary>
    public partial class ZoomToolBar : UserControl
    {
        public ZoomToolBar()
        {
            InitializeComponent();
        }
    }
}
