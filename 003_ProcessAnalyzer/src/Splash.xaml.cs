/*
 * Startup window; its constructor only loads the layout defined in XAML.
 */
using System.Windows;

namespace ProcessAnalyzer {
    /// <summary>
    /// Splash.xaml の相互作用ロジック。起動中に表示する。
    /// </summary>
    public partial class Splash : Window {
        public Splash() {
            InitializeComponent();
        }
    }
}
