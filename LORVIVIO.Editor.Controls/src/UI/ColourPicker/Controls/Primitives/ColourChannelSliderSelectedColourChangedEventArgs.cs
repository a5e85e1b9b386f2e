namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    using System.Windows.Media;

    /// <summary>
    /// The event arguments for the selected colour changed event for the <see cref="RsColourChannelSlider"/> control.
    /// </summary>
    public class ColourChannelSliderSelectedColourChangedEventArgs : ColourSelectorControlColourChangedEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ColourChannelSliderSelectedColourChangedEventArgs"/> class.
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
        /// <param name="changeSource">
        /// The part of the slider that initiated the change.
        /// </param>
        public ColourChannelSliderSelectedColourChangedEventArgs(RsColourChannelSlider source, Color oldColour, Color newColour, ColourChannelSliderPart changeSource)
            : base(RsColourChannelSlider.SelectedColourChangedEvent, source, oldColour, newColour)
        {
            // The change source lets listeners tell which part of the slider produced the colour.
            // It is fixed at construction because the setter is private.
            this.ChangeSource = changeSource;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the part of the slider that initiated the change.
        /// </summary>
        public ColourChannelSliderPart ChangeSource { get; private set; }
        #endregion
    }
} // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
