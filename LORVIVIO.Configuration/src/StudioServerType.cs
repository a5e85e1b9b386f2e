namespace LORVIVIO.Configuration
{
    /// <summary>
    /// Classifies the kind of perforce server that a studio provides.
    /// </summary>
    public enum StudioServerType
    {
        /// <summary>
        /// Used as the key in IStudio.PerforceServers, so a studio has at most one server of each
        /// type.
        /// </summary>
        StudioPerforceServer,
        StudioAutomationDataServer,
        StudioMocapServer
    } // StudioServerType
} // LORVIVIO.Configuration
