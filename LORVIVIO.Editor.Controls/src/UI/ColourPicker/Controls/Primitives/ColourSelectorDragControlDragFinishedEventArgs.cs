namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    using System.Windows;

    /// <summary>
    /// The event arguments for the drag finished event for the <see cref="ColourSelectorDragControlBase"/> control.
    /// </summary>
    public abstract class ColourSelectorDragControlDragFinishedEventArgs : UIRoutedEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ColourSelectorDragControlDragFinishedEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">
        /// The routed event identifier of the drag finished event.
        /// </param>
        /// <param name="source">
        /// The element that initiated the event.
        /// </param>
        public ColourSelectorDragControlDragFinishedEventArgs(RoutedEvent routedEvent, ColourSelectorDragControlBase source)
            : base(routedEvent, source)
        {
        }
        #endregion
    }
} // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
