namespace LORVIVIO.Configuration
{
    /// <summary>
    /// Interface representing a single perforce server found within studios.xml
    /// </summary>
    public interface IStudioPerforceServer
    {
        /// <summary>
        /// Classifies which StudioServerType this server belongs too.
        /// </summary>
        StudioServerType ServerType { get; }

        /// <summary>
        /// Alias for this perforce server (friendly name)
        /// </summary>
        string Alias { get; }

        /// <summary>
        /// 
        /// </summary>
        string Server { get; }

        /// <summary>
        /// Swarm URL path, if present.
        /// This will be an empty string if not present.
        /// </summary>
        string SwarmServer { get; }
    } // IStudioPerforceServer
} // LORVIVIO.Configuration
