namespace LORVIVIO.Editor.Controls
{
    /// <summary>
    /// Represents the different balloon icon types.
    /// </summary>
    public enum BalloonIcon
    {
        /// <summary>
        /// No icon is shown.
        /// </summary>
        None,

        /// <summary>
        /// An standard information icon is shown.
        /// </summary>
        Info,

        /// <summary>
        /// An standard warning icon is shown.
        /// </summary>
        Warning,

        /// <summary>
        /// An standard error icon is shown;
        /// </summary>
        Error
    } // LORVIVIO.Editor.Controls.BalloonIcon {Enum}
} // LORVIVIO.Editor.Controls {Namespace}
