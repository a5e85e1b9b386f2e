namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Provides information about a menu item to build.
    /// </summary>
    public readonly struct MenuItemData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MenuItemData"/> struct.
        /// </summary>
        /// <param name="priority">
        /// A priority value for this menu item in the parent menu.
        /// </param>
        /// <param name="data">
        /// The block that contains the non-prioritized data.
        /// </param>
        public MenuItemData(ushort priority, NonPrioritizedMenuItemData data)
        {
            // The priority is supplied apart from the rest so builders can apply their running
            // counter to text and grouping given without one.
            Priority = priority;
            StartsGroup = data.StartsGroup;
            Text = data.Text;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuItemData"/> struct.
        /// </summary>
        /// <param name="text">
        /// The string to be displayed on the menu.
        /// </param>
        /// <param name="priority">
        /// A priority value for this menu item in the parent menu.
        /// </param>
        public MenuItemData(string text, ushort priority)
        {
            // Same as the three-argument form with startsGroup false.
            Priority = priority;
            StartsGroup = false;
            Text = text;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuItemData"/> struct.
        /// </summary>
        /// <param name="text">
        /// The string to be displayed on the menu.
        /// </param>
        /// <param name="priority">
        /// A priority value for this menu item in the parent menu.
        /// </param>
        /// <param name="startsGroup">
        /// A value indicating whether this item starts a new group.
        /// </param>
        public MenuItemData(string text, ushort priority, bool startsGroup)
        {
            Priority = priority;
            StartsGroup = startsGroup;
            // Text is not checked here; a null text throws later when the sub menu is built.
            // default(MenuItemData) has a null text and priority 0.
            Text = text;
        }

        /// <summary>
        /// Gets the priority of this menu item.
        /// </summary>
        public ushort Priority { get; }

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
