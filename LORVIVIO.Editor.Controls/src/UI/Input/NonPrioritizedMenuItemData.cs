namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Provides information about a menu item to build.
    /// </summary>
    public readonly struct NonPrioritizedMenuItemData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NonPrioritizedMenuItemData"/> struct.
        /// </summary>
        /// <param name="text">
        /// The string to be displayed on the menu.
        /// </param>
        public NonPrioritizedMenuItemData(string text)
        {
            // Same as the two-argument form with startsGroup false.
            StartsGroup = false;
            Text = text;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NonPrioritizedMenuItemData"/> struct.
        /// </summary>
        /// <param name="text">
        /// The string to be displayed on the menu.
        /// </param>
        /// <param name="startsGroup">
        /// A value indicating whether this item starts a new group.
        /// </param>
        public NonPrioritizedMenuItemData(string text, bool startsGroup)
        {
            StartsGroup = startsGroup;
            // No priority is carried; the receiving builder assigns its running counter, so
            // position follows the order of adds.
            Text = text;
        }

        /// <summary>
        /// Gets a value indicating whether this item starts a new group.
        /// </summary>
        public bool StartsGroup { get; }

        /// <summary>
        /// Gets the displayed text for this menu item.
        /// </summary>
        public string Text { get; }
    }
}
