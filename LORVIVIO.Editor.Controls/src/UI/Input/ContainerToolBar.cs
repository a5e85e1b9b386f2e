using System;

namespace LORVIVIO.Editor.UI.Input
{
    /// <summary>
    /// Represents a tool bar within the container.
    /// </summary>
    public class ContainerToolBar : CommandContainerItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContainerToolBar"/> class.
        /// </summary>
        /// <param name="data">
        /// The block of information that represents the container tool bar.
        /// </param>
        internal ContainerToolBar(ToolBarItemData data)
            : base(data.Name)
        {
            // Band values take no part in equivalence, so a second tool bar with the same name but
            // another band merges into the first and keeps the first one's band.
            Band = data.Band;
            BandIndex = data.BandIndex;
            // Items added to this tool bar are stored under a location keyed by this instance's
            // Id.
            Location = new ContainerLocation(Id);
        }

        /// <summary>
        /// Gets the band identifier.
        /// </summary>
        public int Band { get; }

        /// <summary>
        /// Gets the band index.
        /// </summary>
        public int BandIndex { get; }

        /// <summary>
        /// Gets the location of this tool bar.
        /// </summary>
        public ContainerLocation Location { get; }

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
            if (item is ContainerToolBar toolBar)
            {
                return HasText(toolBar.Text);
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
            return key.ContainerType == typeof(ContainerToolBar) && HasText(key.Text);
        }

        /// <summary>
        /// Checks to see whether this item has the specified text.
        /// </summary>
        /// <param name="text">
        /// The text to check.
        /// </param>
        /// <returns>
        /// True if this instance has the matching text; otherwise false.
        /// </returns>
        private bool HasText(string text)
        {
            // Compares the escaped Text ordinal and case-insensitively, so names differing only in
            // case are one tool bar.
            return String.Equals(Text, text, StringComparison.OrdinalIgnoreCase);
        }
    }
}
