namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Provides the event data for the <see cref="RsViewGroupItemControl.Deactivated"/> event.
    /// </summary>
    public class ViewGroupItemDeactivatedEventArgs : UIRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewGroupItemDeactivatedEventArgs"/> class.
        /// </summary>
        /// <param name="source">
        /// The sender of the particular event; the originator of the routed event.
        /// </param>
        public ViewGroupItemDeactivatedEventArgs(RsViewGroupItemControl source)
            : base(RsViewGroupItemControl.DeactivatedEvent, source)
        {
        }
    }
}
