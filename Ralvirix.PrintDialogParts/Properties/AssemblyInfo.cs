using System.Windows;

// Themes/Generic.xaml of this assembly holds the PageListView styles (no theme-specific dictionaries)
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
