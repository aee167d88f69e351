/*
 * The three zoom actions: in, out and reset, valued 0 to 2.
 */
namespace PAUIModule.DataBrowser.MatrixBrowserItem
{
    public enum eZoom
    {
        ZoomIn,
        ZoomOut,
        Reset,
    }
}
