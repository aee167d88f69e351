/*
 * Shows the product version of the entry assembly in a user control, through a bindable view model
 * set as its DataContext.
 */
using PAUIModule.Common;
using Prism.Mvvm;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace PAUIModule.Version
{
    /// <summary>
    /// ControlVersion.xaml の相互作用ロジック
    /// </summary>
    public partial class ControlVersion : UserControl
    {
        public ControlVersionVM ViewModel => this.DataContext as ControlVersionVM;

        public ControlVersion()
        {
            this.InitializeComponent();

            this.DataContext = new ControlVersionVM();

            var versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            // Major, two-digit minor and build: 1, 5 and 3 give "Version 1.05.3".
            ViewModel.Version = "Version " + versionInfo.ProductMajorPart + "." + versionInfo.ProductMinorPart.ToString("D2") + "." + versionInfo.ProductBuildPart;
        }

        public class ControlVersionVM : BindableBase
        {
            /// <summary>
            /// Placeholder text shown until the constructor sets the real version.
            /// </summary>
            private string version = "Version x.xx.x";
            public string Version { get => this.version; set => this.SetProperty(ref this.version, value); }
        }
    }
}
