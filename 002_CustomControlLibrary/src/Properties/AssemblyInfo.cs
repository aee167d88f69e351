using System.Windows;

// 既定のスタイルは Themes/Generic.xaml にある (テーマ別の辞書はない)
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
