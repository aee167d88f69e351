// Stand-in for Microsoft.WindowsAPICodePack's Shell namespace, written from this code's calls; not the library's own source.
// The code only names the namespace in `using` lines; it holds the one helper the dialogs need.
using System;
using System.Windows;
using System.Windows.Interop;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>A WPF window's handle as a WinForms dialog owner.</summary>
    internal sealed class OwnerWindow : System.Windows.Forms.IWin32Window
    {
        public OwnerWindow(Window window)
        {
            Handle = new WindowInteropHelper(window).Handle;
        }

        public IntPtr Handle { get; }
    }
}
