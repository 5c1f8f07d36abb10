using System.Windows;

// IconView のスタイルはこのアセンブリの Themes/Generic.xaml にある
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
