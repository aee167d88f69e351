// Stand-in for Microsoft.WindowsAPICodePack's CommonFileDialog types (Dialogs), written from this code's calls; not the library's own source.
// Only the folder picker is offered; it hands on to WinForms' FolderBrowserDialog.
using System.Windows;
using Microsoft.WindowsAPICodePack.Shell;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult { Ok, Cancel }

    public abstract class CommonFileDialog
    {
        public string InitialDirectory { get; set; }

        /// <summary>The path picked by the last ShowDialog that returned Ok.</summary>
        public string FileName { get; private set; }

        /// <summary>Shows the dialog modal to owner (or to the active window when owner is null).</summary>
        public CommonFileDialogResult ShowDialog(Window owner)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = InitialDirectory ?? "";
                var result = owner == null ? dialog.ShowDialog() : dialog.ShowDialog(new OwnerWindow(owner));
                if (result != System.Windows.Forms.DialogResult.OK) return CommonFileDialogResult.Cancel;
                FileName = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }
    }

    /// <summary>
    /// The open dialog, as a single-folder picker (IsFolderPicker, no Multiselect): that is all
    /// FolderBrowserDialog gives, one existing file-system folder, as the Ensure* flags ask.
    /// </summary>
    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public bool Multiselect { get; set; }
        public bool AddToMostRecentlyUsedList { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool ShowPlacesList { get; set; }
    }
}
