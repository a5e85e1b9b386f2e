using System;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Represents a sub-menu item within the container.
    /// </summary>
    public class ContainerSubMenu : CommandContainerItem
    {
        /// <summary>
        /// The display text of the container menu.
        /// </summary>
        private readonly string _displayText;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContainerSubMenu"/> class.
        /// </summary>
        /// <param name="data">
        /// The block of information that represents the container menu.
        /// </param>
        internal ContainerSubMenu(MenuItemData data)
            : base(data.Text)
        {
            // The comparison text is the raw text minus '&' only, so "&File" and "File" are the
            // same sub menu; the escaped Text from the base is not used for matching.
            _displayText = GetDisplayText(data.Text);
            // Children are stored under a location keyed by this instance's Id; when this instance
            // is dropped as a duplicate, children go to the kept instance's location instead.
            Location = new ContainerLocation(Id);
            Priority = data.Priority;
            StartsGroup = data.StartsGroup;
        }

        /// <summary>
        /// Gets the location of this sub menu.
        /// </summary>
        public ContainerLocation Location { get; }

        /// <summary>
        /// Gets the priority of the item.
        /// </summary>
        public ushort Priority { get; }

        /// <summary>
        /// Gets a value indicating whether this item starts a new group.
        /// </summary>
        public bool StartsGroup { get; }

        /// <summary>
        /// Checks to see whether the specified item is equivalent to this one.
        /// </summary>
        /// <param name="item">
        /// The item to check to see if is equivalent to this one.
        /// </param>
        /// <returns>
        /// True if the item is equivalent; otherwise false.
        /// </returns>
        internal override bool IsEquivalent(CommandContainerItem item)
        {
            if (item is ContainerSubMenu subMenu)
            {
                return HasDisplayText(subMenu._displayText);
            }

            return false;
        }

        /// <summary>
        /// Checks to see whether the specified key matches this object.
        /// </summary>
        /// <param name="key">
        /// THe key to check to see whether it matches this object.
        /// </param>
        /// <returns>
        /// True if the key matches this object; otherwise false.
        /// </returns>
        internal override bool IsMatch(CommandContainerItemKey key)
        {
            return key.ContainerType == typeof(ContainerSubMenu) && HasDisplayText(key.Text);
        }

        /// <summary>
        /// Gets the display text that does not contain accelerator characters.
        /// </summary>
        /// <param name="text">
        /// The text to convert.
        /// </param>
        /// <returns>
        /// The converted string.
        /// </returns>
        private static string GetDisplayText(string text)
        {
            return text.Replace("&", String.Empty);
        }

        /// <summary>
        /// Checks to see whether this item has the specified display text.
        /// </summary>
        /// <param name="displayText">
        /// The text to check.
        /// </param>
        /// <returns>
        /// True if this instance has the matching display text; otherwise false.
        /// </returns>
        private bool HasDisplayText(string displayText)
        {
            // Ordinal and case-insensitive, so "&file" and "FILE" count as one menu; key text is
            // compared as given, so it has to be passed without '&'.
            return String.Equals(_displayText, displayText, StringComparison.OrdinalIgnoreCase);
        }
    }
}
