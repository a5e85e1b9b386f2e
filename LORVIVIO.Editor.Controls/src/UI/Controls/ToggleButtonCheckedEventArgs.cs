using System.Windows;

namespace LORVIVIO.Editor.UI.Controls
{
	/// <summary>
	/// Provides event data for the
	/// <see cref="RsToggleButton.CheckedEvent"/>
	/// routed event.
	/// </summary>
	public class ToggleButtonCheckedEventArgs : UIRoutedEventArgs
	{
        /// <summary>
        /// Initialises a new instance of the <see cref="ToggleButtonCheckedEventArgs"/> class
        /// with the specified source and routed event identifier.
        /// </summary>
        /// <param name="source">
        /// The toggle button that raised the event.
        /// </param>
        public ToggleButtonCheckedEventArgs(RsToggleButton source)
            : base(RsToggleButton.CheckedEvent, source)
        {
        }
    }
}
