namespace LORVIVIO.Interop.Microsoft.Windows
{
    /// <summary>
    /// Custom defined values for the state of a drag and drop action.
    /// </summary>
    /// 262400 or higher for ipmlementers of IDropSource
    public enum DragDropState
    {
        /// <summary>
        /// Signals the fact that a drop action should occur.
        /// </summary>
        DROP = 262400,

        /// <summary>
        /// Signals that the current drag and drop action has been canceled.
        /// </summary>
        CANCEL = 262401,

        /// <summary>
        /// Signals that default cursor(s) should be used.
        /// </summary>
        USEDEFAULTCURSORS = 262402
    }

}
