namespace LORVIVIO.Editor.Controls.Helpers
{
    /// <summary>
    /// How a drag operation completed.
    /// </summary>
    public enum DragState
    {
        /// <summary>
        /// Drag operation has not been completed.
        /// </summary>
        NotFinished = 0,

        /// <summary>
        /// User cancelled the drag, did not complete.
        /// </summary>
        Cancelled = 1,

        /// <summary>
        /// Drag finished with a mouse move after drag was started.
        /// </summary>
        FinishedWithMovement = 2,

        /// <summary>
        /// Drag finish via mouse up without a move after drag was started.
        /// </summary>
        FinishedWithoutMovement = 3
    }
}
