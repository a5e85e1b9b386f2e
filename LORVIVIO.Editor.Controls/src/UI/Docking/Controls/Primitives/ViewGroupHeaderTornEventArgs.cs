using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Provides the event data for events that are routed through the view group header control.
    /// </summary>
    public class ViewGroupHeaderTornEventArgs : UIRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewGroupHeaderTornEventArgs"/> class.
        /// </summary>
        /// <param name="relativePoint">The position of the cursor relative to the provided <paramref name="source"/>.</param>
        /// <param name="source">
        /// The sender of the particular event; the originator of the routed event.
        /// </param>
        public ViewGroupHeaderTornEventArgs(Point relativePoint, RsViewGroupHeaderControl source)
            : base(RsViewGroupHeaderControl.TornEvent, source)
        {
            // The point is kept as given and is only meaningful in the coordinate space of the
            // source header control at the moment the tear was raised.
            this.RelativePoint = relativePoint;
        }

        /// <summary>
        /// Gets the position of the cursor relative to the sender.
        /// </summary>
        public Point RelativePoint { get; }
    }
}
