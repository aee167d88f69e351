using System.Windows;
using System.Windows.Controls;

namespace PAUIModule.Common
{
    /// <summary>
    /// BRILAVEL_Logo.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class BRILAVEL_Logo : UserControl
    {
        /// <summary>
        /// Only builds the logo layout from the XAML.
        /// </summary>
        public BRILAVEL_Logo()
        {
            InitializeComponent();
        }
    }
}
