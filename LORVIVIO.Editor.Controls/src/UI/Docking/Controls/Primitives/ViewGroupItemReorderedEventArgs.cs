namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Provides the event data for the <see cref="RsViewGroupControl.Reordered"/> event.
    /// </summary>
    internal class ViewGroupItemReorderedEventArgs : UIRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewGroupItemReorderedEventArgs"/> class.
        /// </summary>
        /// <param name="index">
        /// The new index of the provided <paramref name="source"/>.
        /// </param>
        /// <param name="source">
        /// The sender of the particular event; the originator of the routed event.
        /// </param>
        internal ViewGroupItemReorderedEventArgs(
            int index, RsViewGroupItemControl source)
            : base(RsViewGroupItemControl.ReorderedEvent, source)
        {
            // The index is stored as passed; the constructor does no range check, so a handler
            // must not assume it falls within the group's item count.
            this.Index = index;
        }

        /// <summary>
        /// Gets the new index of the sender.
        /// </summary>
        public int Index { get; }
    }
}
