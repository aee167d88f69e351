using System.Windows;

// The default styles of Icon.File and Icon.Folder are in Themes/Generic.xaml (no per-theme dictionaries).
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
