using System;
using System.Windows;

namespace LORVIVIO.Editor.Controls.Helpers
{
	/// <summary>
	/// Represents the event data for the drop event on controls.
	/// </summary>
	public class RsDropEventArgs : RoutedEventArgs
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="RsDropEventArgs" /> class.
		/// </summary>
		/// <param name="routedEvent">
		/// The routed event identifier for this instance of the System.Windows.RoutedEventArgs
		/// class.
		/// </param>
		/// <param name="targetItem">
		/// The item that the drop target.
		/// </param>
		/// <param name="dragEventArgs">
		/// The original drag event args object that initiated this drop event
		/// </param>
		public RsDropEventArgs(RoutedEvent routedEvent, Object targetItem, DragEventArgs dragEventArgs)
			: base(routedEvent)
		{
			// The target item may be null when the drop did not land on an item; the constructor
			// does not check it.
			this.TargetItem = targetItem;
			// The original drag arguments are kept so handlers can read the dropped data and set
			// the drag effects themselves.
			this.DragEventArgs = dragEventArgs;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the item that the drop target.
		/// </summary>
		public Object TargetItem { get; }

		/// <summary>
		/// This is the same DragEventArgs instance that raised the drop, so changes made through it
		/// are seen by the original event.
		/// </summary>
		public DragEventArgs DragEventArgs { get; }
		#endregion
	}
} // LORVIVIO.Editor.Controls.Helpers
