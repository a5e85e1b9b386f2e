using System;

namespace LORVIVIO.Configuration.Implementation
{
    /// <summary>
    /// Class that represents a studio perforce server that can be accessed by the
    /// setup environment.
    /// </summary>
    internal class StudioPerforceServer : IStudioPerforceServer
    {
        #region Fields

        /// <summary>
        /// The type of the server.
        /// </summary>
        private StudioServerType _serverType;

        /// <summary>
        /// The short, human readable alias for the server.
        /// </summary>
        private string _alias;

        /// <summary>
        /// P4 connection string for the server.
        /// </summary>
        private string _server;

        /// <summary>
        /// Perforce swarm url or null if this server doesn't have one.
        /// </summary>
        private string _swarmServer;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="StudioPerforceServer"/> class based
        /// on the data provided
        /// </summary>
        /// <param name="type">the type of the server</param>
        /// <param name="alias">the short name for this server (i.e. Title or ATX)</param>
        /// <param name="server">the full server address (i.e. hostname:port)</param>
        /// <param name="swarmServer">the full URL of the perforce swarm web interface server (i.e. http://hostname)</param>
        public StudioPerforceServer(StudioServerType type, string alias, string server, string swarmServer)
        {
            // Alias and server are required, but the swarm server may be null when none exists.
            if (alias == null)
            {
                throw new ArgumentNullException("alias");
            }

            if (server == null)
            {
                throw new ArgumentNullException("server");
            }

            _alias = alias;
            _server = server;
            _swarmServer = swarmServer;
            // All fields are set only here, so an instance never changes after it is built.
            _serverType = type;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The type of the server.
        /// </summary>
        public StudioServerType ServerType
        {
            get { return _serverType; }
        }

        /// <summary>
        /// Alias for the server (i.e. Title or ATX).
        /// </summary>
        public string Alias
        {
            get { return _alias; }
        }

        /// <summary>
        /// Full server connection string (i.e. hostname:port).
        /// </summary>
        public string Server
        {
            get { return _server; }
        }

        /// <summary>
        /// Perforce swarm url (i.e. http://hostname) or null.
        /// </summary>
        public string SwarmServer
        {
            get { return _swarmServer; }
        }
        #endregion
    } // StudioPerforce
}
