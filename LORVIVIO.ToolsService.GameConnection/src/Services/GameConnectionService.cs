/*
 * Answers game connection queries by asking the RAG client factory for its current game
 * connections and converting each one into the service contract's GameConnection type. The build
 * configuration text is parsed into a GameBuildType and the game platform is mapped to a Platform.
 * Addresses, executable name and connection time are copied across unchanged.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Platform;
using LORVIVIO.Rag.Clients;
using LORVIVIO.Services.Configuration;
using LORVIVIO.Services.Configuration.GameConnection;
using LORVIVIO.Services.GameConnection.Contracts.DataContracts;
using LORVIVIO.Services.GameConnection.Contracts.ServiceContracts;

namespace LORVIVIO.ToolsService.GameConnection.Services
{
    /// <summary>
    /// One instance serves all clients and handles calls one at a time, so GetGameConnections never
    /// runs concurrently on this object.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Single)]
    class GameConnectionService : IGameConnectionService
    {
        #region Private Member Data
        private IUniversalLog _log;
        private GameConnectionConfig _config;
        private IServer _server;
        #endregion // Private Member Data

        #region Constructor(s)
        public GameConnectionService(IUniversalLog log, GameConnectionConfig config, IServer server)
        {
            _log = log;
            _config = config;
            _server = server;
        }
        #endregion // Constructor(s)

        #region IGameConnectionService Implementation
        public System.Collections.Generic.IEnumerable<IGameConnection> GetGameConnections()
        {
            List<LORVIVIO.Services.GameConnection.Contracts.DataContracts.GameConnection> connections =
                new List<LORVIVIO.Services.GameConnection.Contracts.DataContracts.GameConnection>();

            IEnumerable<LORVIVIO.Rag.Contracts.Data.GameConnection> gameConnections = RagClientFactory.GetGameConnections();
            foreach (LORVIVIO.Rag.Contracts.Data.GameConnection connection in gameConnections)
            {
                GameBuildType buildType = new GameBuildType();
                // When BuildConfig is null or names no GameBuildType member, TryParse sets
                // buildType to the enum's zero value, so an unknown build still produces a
                // connection entry. The default match is case-sensitive, so "release" would not
                // match a member named "Release".
                Enum.TryParse<GameBuildType>(connection.BuildConfig, out buildType);
                
                // The RAG connection carries its own platform type, which PlatformUtils converts
                // to the Platform value the contract's GameConnection expects.
                LORVIVIO.Platform.Platform platform = PlatformUtils.GamePlatformToPlatform(connection.Platform);
                LORVIVIO.Services.GameConnection.Contracts.DataContracts.GameConnection gameConnection =
                    new LORVIVIO.Services.GameConnection.Contracts.DataContracts.GameConnection(connection.GameIP, platform,
                    connection.RagProxyIP, connection.ExecutableName, buildType,
                    connection.ConnectedAt);
                connections.Add(gameConnection);
            }

            // A new list is built on every call; when the factory reports no connections, it is
            // returned empty.
            return connections;
        }
        #endregion // IGameConnectionService Implementation
    }

} // LORVIVIO.ToolsService.GameConnection.Services namespace
