namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    using System.Windows;

    /// <summary>
    /// The event arguments for the drag started event for the <see cref="ColourSelectorDragControlBase"/> control.
    /// </summary>
    public abstract class ColourSelectorDragControlDragStartedEventArgs : UIRoutedEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ColourSelectorDragControlDragStartedEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">
        /// The routed event identifier of the drag started event.
        /// </param>
        /// <param name="source">
        /// The element that initiated the event.
        /// </param>
        public ColourSelectorDragControlDragStartedEventArgs(RoutedEvent routedEvent, ColourSelectorDragControlBase source)
            : base(routedEvent, source)
        {
        }
        #endregion
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
}
