namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    /// <summary>
    /// The event arguments for the drag started event for the <see cref="RsColourCube"/> control.
    /// </summary>
    public class ColourCubeDragStartedEventArgs : ColourSelectorDragControlDragStartedEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ColourCubeDragStartedEventArgs"/> class.
        /// </summary>
        /// <param name="source">
        /// The element that initiated the event.
        /// </param>
        public ColourCubeDragStartedEventArgs(RsColourCube source)
            : base(RsColourCube.DragStartedEvent, source)
        {
        }
        #endregion
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
}
