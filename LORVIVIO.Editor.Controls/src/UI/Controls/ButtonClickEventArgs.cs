namespace LORVIVIO.Editor.UI.Controls
{
    /// <summary>
    /// Provides event data for the <see cref="RsButton.ClickEvent"/> routed event.
    /// </summary>
    public class ButtonClickEventArgs : UIRoutedEventArgs
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="ButtonClickEventArgs"/> class.
        /// </summary>
        /// <param name="source">
        /// The button that was clicked.
        /// </param>
        public ButtonClickEventArgs(RsButton source)
            : base(RsButton.ClickEvent, source)
        {
        }
    } // LORVIVIO.Editor.UI.Controls.ButtonClickEventArgs {Class}
} // LORVIVIO.Editor.UI.Controls {Namespace}
