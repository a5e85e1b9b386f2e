namespace LORVIVIO.Editor.UI.Media
{
    /// <summary>
    /// Defines the set of valid base theme values for the user interface library.
    /// </summary>
    public enum BaseTheme
    {
        /// <summary>
        /// Specifies that the light theme should be used.
        /// </summary>
        Light,

        /// <summary>
        /// Specifies that the dark theme should be used.
        /// </summary>
        Dark
    } // LORVIVIO.Editor.UI.Media.BaseTheme {Enum}
} // LORVIVIO.Editor.UI.Media
