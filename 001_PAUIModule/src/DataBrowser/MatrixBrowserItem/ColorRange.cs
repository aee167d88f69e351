namespace PAUIModule.DataBrowser.MatrixBrowserItem
{
    /// <summary>
    /// Colour range settings of a colour map; the debug page only holds one.
    /// </summary>
    public class ColorRange
    {
    }
}
