using System.Windows;

namespace LORVIVIO.Editor.Controls.Helpers
{
	/// <summary>
	/// Represents the event data for the double click event on controls.
	/// </summary>
	public class RsDoubleClickEventArgs : RoutedEventArgs
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="RsDoubleClickEventArgs" /> class.
		/// </summary>
		/// <param name="routedEvent">
		/// The routed event identifier for this instance of the System.Windows.RoutedEventArgs
		/// class.
		/// </param>
		/// <param name="screenPoint">
		/// The position at which the double click event occurred, relative to the screen.
		/// </param>
		public RsDoubleClickEventArgs(RoutedEvent routedEvent, Point screenPoint)
			: base(routedEvent)
		{
			// The point is relative to the screen, not to the control, so handlers must convert it
			// with PointFromScreen before hit-testing inside the control.
			this.ScreenPoint = screenPoint;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the position at which the double click event occurred, relative to the screen.
		/// </summary>
		public Point ScreenPoint { get; }
		#endregion
	}
} // LORVIVIO.Editor.Controls.Helpers
