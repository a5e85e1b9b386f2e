namespace LORVIVIO.Interop.Perforce
{
    /// <summary>
    /// Perforce subsystem in which an error occurred
    /// </summary>
    /// <see cref="https://www.perforce.com/manuals/versioncontrol/Content/PerforceManuals/p4_error_list.html"/>
    public enum PerforceErrorSubsystem
        : int
    {
        /// <summary>
        /// Unknown subsystem
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// System manager subsystem (checkpoints, replication, versioning)
        /// </summary>
        OperatingSystem     = 0,
        /// <summary>
        /// Support subsystem
        /// </summary>
        MiscellaneousSupport,
        /// <summary>
        /// Perforce service (information relating to the storage of files in the Perforce service repository)
        /// </summary>
        ServerLibrarian,
        /// <summary>
        /// Network protocol subsystem
        /// </summary>
        ServerRpc,
        /// <summary>
        /// Perforce service (information relating to the recording of metadata in the Perforce service database)
        /// </summary>
        ServerDatabase,
        /// <summary>
        /// Perforce service database table manager
        /// </summary>
        ServerDatabaseSupport,
        /// <summary>
        /// Perforce service (information relating to Perforce service configuration and commands)
        /// </summary>
        ServerDataManager,
        /// <summary>
        /// General server issue
        /// </summary>
        Server,
        /// <summary>
        /// X/Y filesystem interaction
        /// </summary>
        Client,
        /// <summary>
        /// Command line interface
        /// </summary>
        Info,
        /// <summary>
        /// "p4 help command”
        /// </summary>
        Help,
        /// <summary>
        /// Data specification definitions
        /// </summary>
        Specification,
        /// <summary>
        /// Perforce system support for the deprecated p4ftp replication tool
        /// </summary>
        FtpServer,
        /// <summary>
        /// Perforce service subsystem for proxy, replica, and edge services
        /// </summary>
        Broker,
        /// <summary>
        /// Implicitly numbered after Broker, so it is 14; the members before it count up from
        /// OperatingSystem = 0 (MiscellaneousSupport = 1, ServerLibrarian = 2, and so on).
        /// Reordering or inserting members renumbers everything that follows, which breaks matching
        /// against subsystem codes received from the server. Unknown = -1 lies outside that
        /// sequence, so it cannot collide with any real subsystem code.
        /// </summary>
        ClientQt,
    } // PerforceErrorSubsystem
} // LORVIVIO.Interop.Perforce namespace
