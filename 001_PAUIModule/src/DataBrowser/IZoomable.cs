/*
 * Exposes reset, zoom-in and zoom-out commands that a zoomable view offers for binding.
 */
using Prism.Commands;

namespace PAUIModule.DataBrowser
{
    public interface IZoomable
    {
        DelegateCommand ZoomResetCommand { get; }
        DelegateCommand ZoomInCommand { get; }
        DelegateCommand ZoomOutCommand { get; }
    }
}
