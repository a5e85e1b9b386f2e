namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// The event arguments for the colour changed event for the <see cref="ColourSelectorControlBase"/> control.
    /// </summary>
    public abstract class ColourSelectorControlColourChangedEventArgs : UIRoutedEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ColourSelectorControlColourChangedEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">
        /// The routed event identifier of the selected colour changed event.
        /// </param>
        /// <param name="source">
        /// The element that initiated the event.
        /// </param>
        /// <param name="oldColour">
        /// The previous colour value.
        /// </param>
        /// <param name="newColour">
        /// The new colour value.
        /// </param>
        public ColourSelectorControlColourChangedEventArgs(
            RoutedEvent routedEvent,
            ColourSelectorControlBase source,
            Color oldColour,
            Color newColour)
            : base(routedEvent, source)
        {
            // NewColour and OldColour are stored exactly as given and never compared. A handler
            // must not assume they differ, although the hex text box raises this only when they
            // do.
            this.NewColour = newColour;
            this.OldColour = oldColour;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the new colour value.
        /// </summary>
        public Color NewColour { get; protected set; }

        /// <summary>
        /// Gets the previous colour value.
        /// </summary>
        public Color OldColour { get; protected set; }
        #endregion
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
}
