using System.Windows;

namespace LORVIVIO.Editor.UI.Controls
{
	/// <summary>
	/// Provides event data for the
	/// <see cref="RsToggleButton.ToggledEvent"/>
	/// routed event.
	/// </summary>
	public class ToggleButtonToggledEventArgs : UIRoutedEventArgs
	{
        /// <summary>
        /// Initialises a new instance of the <see cref="ToggleButtonToggledEventArgs"/> class
        /// with the specified source and routed event identifier.
        /// </summary>
        /// <param name="source">
        /// The toggle button that raised the event.
        /// </param>
        public ToggleButtonToggledEventArgs(RsToggleButton source, bool isChecked)
            : base(RsToggleButton.ToggledEvent, source)
        {
            // The state is captured when the event is created, so handlers see the value as it was
            // at the toggle even if the button changes afterwards.
            this.IsChecked = isChecked;
        }

		/// <summary>
		/// Gets a value indicating whether the button has been toggled to a state of checked.
		/// </summary>
		public bool IsChecked { get; }
	}
}
