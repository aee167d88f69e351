// Stand-in for ComponentOne's WPF docking tab item, written from this code's calls; not the maker's code.
using System.Windows.Controls;

namespace C1.WPF.Docking
{
    /// <summary>A tab page of a docking layout: a TabItem showing its Content.</summary>
    public class C1DockTabItem : TabItem
    {
    }
}
