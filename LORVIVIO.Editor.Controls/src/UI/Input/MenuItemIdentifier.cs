namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Provides a way to identify a menu item except when its priority and header changes.
    /// </summary>
    public readonly struct MenuItemIdentifier
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MenuItemIdentifier"/> struct.
        /// </summary>
        /// <param name="text">
        /// The text of the menu item.
        /// </param>
        public MenuItemIdentifier(string text)
        {
            // The key built from this is compared with sub menu text that has '&' removed,
            // case-insensitively, so pass "File" rather than "&File".
            DisplayText = text;
        }

        /// <summary>
        /// Gets the text displayed to the user.
        /// </summary>
        public string DisplayText { get; }
    }
}
