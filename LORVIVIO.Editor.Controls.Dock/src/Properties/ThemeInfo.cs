using System.Windows;

// The default styles of RsDocumentPane, RsDocumentItem and RsSplitterGrip are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
