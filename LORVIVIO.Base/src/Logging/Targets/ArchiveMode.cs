namespace LORVIVIO.Base.Logging.Targets
{
    /// <summary>
    /// How a <see cref="FileTarget"/> names the log files it archives.
    /// </summary>
    public enum ArchiveMode
    {
        /// <summary>
        /// Numbered names: "app.plog" becomes "app.000.plog", "app.001.plog", ...
        /// </summary>
        Index,
    }

} // LORVIVIO.Base.Logging.Targets namespace
