namespace LORVIVIO.Base.Configuration
{
    /// <summary>
    /// Configured tools version against the latest tools label.
    /// </summary>
    public enum PerforceLabelState
    {
        /// <summary>
        /// No label found, or its name could not be read.
        /// </summary>
        Unknown,

        /// <summary>
        /// The configured version is older than the label.
        /// </summary>
        Behind,

        /// <summary>
        /// The configured version is newer than the label.
        /// </summary>
        Ahead,

        /// <summary>
        /// The configured version is the labelled one.
        /// </summary>
        Labelled,
    }

} // LORVIVIO.Base.Configuration namespace
