namespace LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
{
    /// <summary>
    /// The event arguments for the drag finished event for the <see cref="RsColourCube"/> control.
    /// </summary>
    public class ColourCubeDragFinishedEventArgs : ColourSelectorDragControlDragFinishedEventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ColourCubeDragFinishedEventArgs"/> class.
        /// </summary>
        /// <param name="source">
        /// The element that initiated the event.
        /// </param>
        public ColourCubeDragFinishedEventArgs(RsColourCube source)
            : base(RsColourCube.DragFinishedEvent, source)
        {
        }
        #endregion
    } // LORVIVIO.Editor.UI.ColourPicker.Controls.Primitives
}
