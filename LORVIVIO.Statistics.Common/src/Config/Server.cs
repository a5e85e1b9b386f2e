/*
 * Holds one server entry from the statistics configuration. StatisticsConfig.Load builds it with
 * the constructor, then sets the read-only flag and the database values through their internal
 * setters.
 */
using System;

namespace LORVIVIO.Statistics.Common.Config
{
    /// <summary>
    /// A statistics server read from the statistics configuration.
    /// </summary>
    internal class Server : IServer, LORVIVIO.Configuration.Services.IServiceHostConfig
    {
        #region Properties
        public String Name { get; private set; }
        public String Address { get; private set; }
        public uint Port { get; private set; }
        /// <summary>
        /// Load falls back to Port when the element has no http_port, and TcpPort to 0 when it has
        /// no tcp_port.
        /// </summary>
        public int HttpPort { get; private set; }
        public int TcpPort { get; private set; }
        public bool UsingIIS { get; private set; }
        public String ReportCacheDir { get; private set; }
        /// <summary>
        /// Null when the element names no vertica server; otherwise it is the entry of that name in
        /// VerticaServers.
        /// </summary>
        public IVerticaServer VerticaServer { get; private set; }
        public IStatisticsConfig Config { get; private set; }
        /// <summary>
        /// These setters are internal because Load sets them after construction, keeping them
        /// writable only within this assembly.
        /// </summary>
        public bool ReadOnly { get; internal set; }
        public String DatabaseLocation { get; internal set; }
        public String DatabaseName { get; internal set; }
        public String DatabaseUsername { get; internal set; }
        public String DatabasePassword { get; internal set; }
        #endregion // Properties

        #region Constructor(s)
        internal Server(IStatisticsConfig config, String name, String address, uint port, int httpPort,
            int tcpPort, bool usingIIS, String reportCacheDir, IVerticaServer verticaServer)
        {
            this.Config = config;
            this.Name = name;
            this.Address = address;
            this.Port = port;
            this.HttpPort = httpPort;
            this.TcpPort = tcpPort;
            this.UsingIIS = usingIIS;
            this.ReportCacheDir = reportCacheDir;
            this.VerticaServer = verticaServer;
        }
        #endregion // Constructor(s)
    } // Server
} // LORVIVIO.Statistics.Common.Config namespace
