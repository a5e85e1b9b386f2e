namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    using System.Windows.Media;

    /// <summary>
    /// The event arguments for the selected colour changed event for the <see cref="RsColourHexTextBox"/> control.
    /// </summary>
    public class ColourHexTextBoxColourChangedEventArgs : ColourSelectorControlColourChangedEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ColourHexTextBoxColourChangedEventArgs"/> class.
        /// </summary>
        /// <param name="source">
        /// The element onto which the event is raised.
        /// </param>
        /// <param name="oldColour">
        /// The previous colour value.
        /// </param>
        /// <param name="newColour">
        /// The new colour value.
        /// </param>
        public ColourHexTextBoxColourChangedEventArgs(RsColourHexTextBox source, Color oldColour, Color newColour)
            : base(RsColourHexTextBox.SelectedColourChangedEvent, source, oldColour, newColour)
        {
        }
        #endregion
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
}
