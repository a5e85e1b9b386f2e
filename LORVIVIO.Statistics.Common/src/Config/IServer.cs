using System;

namespace LORVIVIO.Statistics.Common.Config
{
    /// <summary>
    /// A statistics server of the statistics configuration.
    /// </summary>
    public interface IServer
    {
        #region Properties
        /// <summary>
        /// Name of the server in the configuration.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Host name or address of the server.
        /// </summary>
        String Address { get; }

        /// <summary>
        /// Port that clients connect to.
        /// </summary>
        uint Port { get; }

        /// <summary>
        /// Port of the HTTP endpoints.
        /// </summary>
        int HttpPort { get; }

        /// <summary>
        /// Port of the net.tcp endpoints.
        /// </summary>
        int TcpPort { get; }

        /// <summary>
        /// Whether a web server hosts the services (so the endpoints are not rewritten).
        /// </summary>
        bool UsingIIS { get; }

        /// <summary>
        /// Directory where the server caches the reports it generates.
        /// </summary>
        String ReportCacheDir { get; }

        /// <summary>
        /// The Vertica server that the server hands report requests on to (null when none).
        /// </summary>
        IVerticaServer VerticaServer { get; }

        /// <summary>
        /// The configuration that holds the server.
        /// </summary>
        IStatisticsConfig Config { get; }

        /// <summary>
        /// Whether the server only reads from its database.
        /// </summary>
        bool ReadOnly { get; }

        /// <summary>
        /// The host of the server's database.
        /// </summary>
        String DatabaseLocation { get; }

        /// <summary>
        /// The name of the server's database.
        /// </summary>
        String DatabaseName { get; }

        /// <summary>
        /// The user the server logs in to its database as.
        /// </summary>
        String DatabaseUsername { get; }

        /// <summary>
        /// The password of that user.
        /// </summary>
        String DatabasePassword { get; }
        #endregion // Properties
    } // IServer
} // LORVIVIO.Statistics.Common.Config namespace
