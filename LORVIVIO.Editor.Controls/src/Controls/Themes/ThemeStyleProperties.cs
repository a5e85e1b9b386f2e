namespace LORVIVIO.Editor.Controls.Themes
{
    /// <summary>
    /// The resource keys of the style properties that theme dictionaries may set and markup
    /// reads through ThemeStylePropertyExtension. No style property keys are defined yet, so
    /// the extension finds none.
    /// </summary>
    public static class ThemeStyleProperties
    {
    } // LORVIVIO.Editor.Controls.Themes.ThemeStyleProperties
} // LORVIVIO.Editor.Controls.Themes
