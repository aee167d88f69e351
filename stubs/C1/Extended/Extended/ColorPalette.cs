// Stand-in for ComponentOne's WPF colour picker (palette), written from this code's calls; not the maker's code.
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace C1.WPF.Extended
{
    /// <summary>A named list of colours offered by a C1ColorPicker.</summary>
    public class ColorPalette : Collection<Color>
    {
        public ColorPalette(string name)
        {
            Name = name;
        }

        internal string Name { get; }
    }
}
