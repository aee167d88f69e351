// Stand-in for ComponentOne's WPF controls (XAML namespace mapping), written from this code's calls; not the maker's code.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.componentone.com/winfx/2006/xaml", "C1.WPF.C1Chart")]
[assembly: XmlnsDefinition("http://schemas.componentone.com/winfx/2006/xaml", "C1.WPF.DateTimeEditors")]
