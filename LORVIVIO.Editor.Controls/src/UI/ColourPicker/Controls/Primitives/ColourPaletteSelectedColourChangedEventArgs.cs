namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    using System.Windows.Media;

    /// <summary>
    /// The event arguments for the selected colour changed event for the <see cref="RsColourPalette"/> control.
    /// </summary>
    public class ColourPaletteSelectedColourChangedEventArgs : ColourSelectorControlColourChangedEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ColourPaletteSelectedColourChangedEventArgs"/> class.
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
        public ColourPaletteSelectedColourChangedEventArgs(RsColourPalette source, Color oldColour, Color newColour)
            : base(RsColourPalette.SelectedColourChangedEvent, source, oldColour, newColour)
        {
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
