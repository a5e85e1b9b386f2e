using System.Windows;

// The control styles stand in this assembly's Themes/Generic.xaml (which merges
// UI/Themes/Generic.xaml); there are no per-system-theme dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
