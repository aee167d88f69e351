/*
 * Contract for matrix browser items with a settable digital zoom level, an expected size and an
 * expected original size.
 */
using System.Windows;

namespace PAUIModule.DataBrowser.MatrixBrowserItem
{
    public interface IMatrixBrowsable
    {
        int DigitalZoom { get; set; }

        Size ExpectedSize { get; }
        Size ExpectedOriginalSize { get; }
    }
}
