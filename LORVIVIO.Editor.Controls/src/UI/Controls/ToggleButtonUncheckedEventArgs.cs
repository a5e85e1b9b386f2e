using System.Windows;

namespace LORVIVIO.Editor.UI.Controls
{
	/// <summary>
	/// Provides event data for the
	/// <see cref="RsToggleButton.UncheckedEvent"/>
	/// routed event.
	/// </summary>
	public class ToggleButtonUncheckedEventArgs : UIRoutedEventArgs
	{
        /// <summary>
        /// Initialises a new instance of the <see cref="ToggleButtonUncheckedEventArgs"/> class
        /// with the specified source and routed event identifier.
        /// </summary>
        /// <param name="source">
        /// The toggle button that raised the event.
        /// </param>
        public ToggleButtonUncheckedEventArgs(RsToggleButton source)
            : base(RsToggleButton.UncheckedEvent, source)
        {
        }
    }
}
