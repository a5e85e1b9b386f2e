namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Controls when the log window is shown during shutdown.
    /// </summary>
    public enum ShutdownLogDisplayMode
    {
        /// <summary>
        /// The log window is never displayed.
        /// </summary>
        NeverDisplay = 0,

        /// <summary>
        /// The log window is displayed when an error occurs.
        /// </summary>
        DisplayOnError = 1,

        /// <summary>
        /// The log window is always displayed.
        /// </summary>
        DisplayAlways = 2
    }
}
