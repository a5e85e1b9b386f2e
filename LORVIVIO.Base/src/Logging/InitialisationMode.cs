namespace LORVIVIO.Base.Logging
{
    /// <summary>
    /// Log initialisation modes.
    /// </summary>
    public enum InitialisationMode
    {
        /// <summary>
        /// Values are fixed explicitly, so reordering members keeps stored numbers stable.
        /// </summary>
        ApplicationName = 0,
        LogDirectory = 1,
        LegacyParentProcess = 2
    }

} // LORVIVIO.Base.Logging namespace
