using System;

namespace LORVIVIO.Configuration.Studio
{
    /// <summary>
    /// Studio perforce server. This class represents a Perforce server that we can connect to/query
    /// data from.
    /// </summary>
    public class StudioPerforceServer
    {
        #region Member Data
        private StudioServerType _serverType;
        private String _alias;
        private String _server;
        private String _swarmServer;
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Alias and server are required and rejected when null; swarmServer may be null, since the
        /// swarm server is optional.
        /// </summary>
        public StudioPerforceServer(StudioServerType type, String alias, String server, String swarmServer)
        {
            // Checks run before any field is set, so a rejected call leaves no partly built object
            // behind.
            if (null == alias) { throw new ArgumentNullException(nameof(alias)); }
            if (null == server) { throw new ArgumentNullException(nameof(server)); }

            _alias = alias;
            _server = server;
            // Stored as given without a null check; readers of SwarmServer must handle null.
            _swarmServer = swarmServer;
            _serverType = type;
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Studios that a user can use
        /// </summary>
        public StudioServerType ServerType
        {
            get { return _serverType; }
        }
        
        /// <summary>
        /// Alias of the Perforce server (configured on client in P4CONFIG)
        /// </summary>
        public String Alias
        {
            get { return _alias; }
        }

        /// <summary>
        /// Perforce server:port.
        /// </summary>
        public String Server
        {
            get { return _server; }
        }

        /// <summary>
        /// Perforce swarm server:port; Optional for non-production servers.
        /// </summary>
        public String SwarmServer
        {
            get { return _swarmServer; }
        }

        #endregion // Properties
    }
}
