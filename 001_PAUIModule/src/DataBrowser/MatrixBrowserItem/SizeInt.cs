namespace PAUIModule.DataBrowser.MatrixBrowserItem
{
    /// <summary>
    /// Size of a matrix in whole cells: Width columns by Height rows.
    /// </summary>
    public struct SizeInt
    {
        public int Width { get; }
        public int Height { get; }

        public SizeInt(int Width, int Height)
        {
            this.Width = Width;
            this.Height = Height;
        }
    }
}
