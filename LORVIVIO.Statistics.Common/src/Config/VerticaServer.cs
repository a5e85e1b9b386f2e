/*
 * Holds the connection details of one Vertica service as read from the statistics configuration:
 * host, port, service, and the database location, name and credentials. All values are set once by
 * the internal constructor and exposed read-only through IVerticaServer, since every setter is
 * private.
 */
using System;

namespace LORVIVIO.Statistics.Common.Config
{
    /// <summary>
    /// A Vertica statistics service read from the statistics configuration.
    /// </summary>
    internal class VerticaServer : IVerticaServer
    {
        #region Properties
        public String Name { get; private set; }
        public String Address { get; private set; }
        public int Port { get; private set; }
        public String Service { get; private set; }
        public String DatabaseLocation { get; private set; }
        public String DatabaseName { get; private set; }
        public String DatabaseUsername { get; private set; }
        public String DatabasePassword { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Stores each argument as given, with no checks, so empty or null values pass straight
        /// through to users of the interface.
        /// </summary>
        internal VerticaServer(String name, String address, int port, String service,
            String databaseLocation, String databaseName, String databaseUsername, String databasePassword)
        {
            this.Name = name;
            this.Address = address;
            this.Port = port;
            this.Service = service;
            this.DatabaseLocation = databaseLocation;
            this.DatabaseName = databaseName;
            this.DatabaseUsername = databaseUsername;
            this.DatabasePassword = databasePassword;
        }
        #endregion // Constructor(s)
    } // VerticaServer
} // LORVIVIO.Statistics.Common.Config namespace
