namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Provides the event data for the <see cref="RsViewGroupItemControl.Activated"/> event.
    /// </summary>
    public class ViewGroupItemActivatedEventArgs : UIRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewGroupItemActivatedEventArgs"/> class.
        /// </summary>
        /// <param name="source">
        /// The sender of the particular event; the originator of the routed event.
        /// </param>
        public ViewGroupItemActivatedEventArgs(RsViewGroupItemControl source)
            : base(RsViewGroupItemControl.ActivatedEvent, source)
        {
        }
    }
}
