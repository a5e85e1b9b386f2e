using System;
using System.Net;
using System.Runtime.Serialization;

namespace LORVIVIO.Rag.Contracts.Data
{
    /// <summary>
    /// One running game instance as the RAG proxy lists it: where the game is, which proxy it is
    /// connected through and the port on that proxy where its own services (widgets, console,
    /// input) are hosted.
    /// </summary>
    [DataContract]
    public class GameConnection
    {
        #region Fields
        /// <summary>
        /// The addresses travel as text, which every serialiser reads the same way.
        /// </summary>
        [DataMember(Name = "GameIP")]
        private String _gameIP;

        [DataMember(Name = "RagProxyIP")]
        private String _ragProxyIP;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Address of the machine (or console) the game runs on.
        /// </summary>
        public IPAddress GameIP
        {
            get { return (_gameIP == null ? null : IPAddress.Parse(_gameIP)); }
            set { _gameIP = (value == null ? null : value.ToString()); }
        }

        /// <summary>
        /// Address of the RAG proxy the game is connected through.
        /// </summary>
        public IPAddress RagProxyIP
        {
            get { return (_ragProxyIP == null ? null : IPAddress.Parse(_ragProxyIP)); }
            set { _ragProxyIP = (value == null ? null : value.ToString()); }
        }

        /// <summary>
        /// Port on the proxy where this game's services are hosted.
        /// </summary>
        [DataMember]
        public Int32 ServicesPort { get; set; }

        /// <summary>
        /// The game's platform as the game names it (e.g. "Win64", "PS4").
        /// </summary>
        [DataMember]
        public String Platform { get; set; }

        /// <summary>
        /// Name of the game's executable.
        /// </summary>
        [DataMember]
        public String ExecutableName { get; set; }

        /// <summary>
        /// Build configuration of the game (e.g. "Beta", "Release").
        /// </summary>
        [DataMember]
        public String BuildConfig { get; set; }

        /// <summary>
        /// When the game connected to the proxy.
        /// </summary>
        [DataMember]
        public DateTime ConnectedAt { get; set; }

        /// <summary>
        /// Whether this is the proxy's default connection.
        /// </summary>
        [DataMember]
        public Boolean DefaultConnection { get; set; }
        #endregion // Properties

        #region Object Overrides
        /// <summary>
        /// Two descriptions are of the same connection when they name the same game, proxy and
        /// services port; a connection is sent anew with every call and every event.
        /// </summary>
        public override Boolean Equals(Object obj)
        {
            GameConnection other = obj as GameConnection;
            return (other != null && String.Equals(_gameIP, other._gameIP) &&
                String.Equals(_ragProxyIP, other._ragProxyIP) && ServicesPort == other.ServicesPort);
        }

        public override Int32 GetHashCode()
        {
            return ((_gameIP ?? String.Empty).GetHashCode() ^ (_ragProxyIP ?? String.Empty).GetHashCode() ^ ServicesPort);
        }

        public override String ToString()
        {
            return (String.Format("{0} ({1}, {2}) via {3}:{4}", ExecutableName, Platform, GameIP, RagProxyIP, ServicesPort));
        }
        #endregion // Object Overrides
    } // GameConnection

} // LORVIVIO.Rag.Contracts.Data namespace
