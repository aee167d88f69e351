/*
 * Window with no logic beyond loading its XAML content.
 */
namespace PAUIModule.License
{
    public partial class LicenseErrorWindow : System.Windows.Window
    {
        public LicenseErrorWindow()
        {
            InitializeComponent();
        }
    }
}
