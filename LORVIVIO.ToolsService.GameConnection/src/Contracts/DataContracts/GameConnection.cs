using System;
using System.Net;
using System.Runtime.Serialization;
using LORVIVIO.Platform;

namespace LORVIVIO.Services.GameConnection.Contracts.DataContracts
{
    /// <summary>
    /// A game instance connected to a RAG proxy, as sent by the game connection service.
    /// </summary>
    [DataContract]
    public class GameConnection : IGameConnection
    {
        #region Properties
        /// <summary>
        /// Address of the machine the game runs on.
        /// </summary>
        public IPAddress GameIP
        {
            get { return (null == this.GameIPString ? null : IPAddress.Parse(this.GameIPString)); }
        }

        /// <summary>
        /// Platform the game runs on.
        /// </summary>
        [DataMember]
        public LORVIVIO.Platform.Platform Platform { get; private set; }

        /// <summary>
        /// Address of the RAG proxy the game is connected to.
        /// </summary>
        public IPAddress RagProxyIP
        {
            get { return (null == this.RagProxyIPString ? null : IPAddress.Parse(this.RagProxyIPString)); }
        }

        /// <summary>
        /// Name of the game's executable.
        /// </summary>
        [DataMember]
        public String ExecutableName { get; private set; }

        /// <summary>
        /// Build configuration of the game's executable.
        /// </summary>
        [DataMember]
        public GameBuildType BuildConfig { get; private set; }

        /// <summary>
        /// When the game connected to the proxy.
        /// </summary>
        [DataMember]
        public DateTime ConnectedAt { get; private set; }

        /// <summary>
        /// The game's address in text form (IPAddress is not a data contract).
        /// </summary>
        [DataMember(Name = "GameIP")]
        private String GameIPString { get; set; }

        /// <summary>
        /// The proxy's address in text form.
        /// </summary>
        [DataMember(Name = "RagProxyIP")]
        private String RagProxyIPString { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public GameConnection(IPAddress gameIP, LORVIVIO.Platform.Platform platform, IPAddress ragProxyIP,
            String executableName, GameBuildType buildConfig, DateTime connectedAt)
        {
            this.GameIPString = (null == gameIP ? null : gameIP.ToString());
            this.Platform = platform;
            this.RagProxyIPString = (null == ragProxyIP ? null : ragProxyIP.ToString());
            this.ExecutableName = executableName;
            this.BuildConfig = buildConfig;
            this.ConnectedAt = connectedAt;
        }
        #endregion // Constructor(s)
    } // GameConnection
} // LORVIVIO.Services.GameConnection.Contracts.DataContracts namespace
