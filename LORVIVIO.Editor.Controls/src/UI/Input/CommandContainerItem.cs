using System;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Represents a command container item.
    /// </summary>
    public abstract class CommandContainerItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandContainerItem"/> class.
        /// </summary>
        /// <param name="text">
        /// The displayed text in the menu.
        /// </param>
        internal CommandContainerItem(string text)
        {
            // Each item gets a new identifier even if the container later drops it as a duplicate;
            // the Id that counts is the one on the instance the container returns.
            Id = Guid.NewGuid();
            // Underscores are doubled before '&' becomes '_', so only former '&' marks act as WPF
            // access keys: "&Save_As" becomes "_Save__As". A null text throws here.
            Text = text.Replace("_", "__").Replace("&", "_");
        }

        /// <summary>
        /// Gets the globally unique identifier for this item.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Gets the displayed text for this menu item.
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Checks to see whether the specified item is equivalent to this one.
        /// </summary>
        /// <param name="item">
        /// The item to check to see if is equivalent to this one.
        /// </param>
        /// <returns>
        /// True if the item is equivalent; otherwise false.
        /// </returns>
        internal abstract bool IsEquivalent(CommandContainerItem item);

        /// <summary>
        /// Checks to see whether the specified key matches this object.
        /// </summary>
        /// <param name="key">
        /// THe key to check to see whether it matches this object.
        /// </param>
        /// <returns>
        /// True if the key matches this object; otherwise false.
        /// </returns>
        internal abstract bool IsMatch(CommandContainerItemKey key);
    }
}
