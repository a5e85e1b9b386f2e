using System.Windows;

namespace LORVIVIO.Editor.UI.Docking.Controls.Primitives
{
    /// <summary>
    /// Provides the event data for events that are routed through the view group item control.
    /// </summary>
    public class ViewGroupItemTornEventArgs : UIRoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewGroupItemTornEventArgs"/> class.
        /// </summary>
        /// <param name="relativePoint">The position of the cursor relative to the provided <paramref name="source"/>.</param>
        /// <param name="source">
        /// The sender of the particular event; the originator of the routed event.
        /// </param>
        public ViewGroupItemTornEventArgs(Point relativePoint, RsViewGroupItemControl source)
            : base(RsViewGroupItemControl.TornEvent, source)
        {
            // The point is kept as given and is relative to the source item control, so converting
            // it to screen space needs that same control.
            this.RelativePoint = relativePoint;
        }

        /// <summary>
        /// Gets the position of the cursor relative to the sender.
        /// </summary>
        public Point RelativePoint { get; }
    }
}
