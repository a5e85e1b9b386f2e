using System;
using System.Net;
using LORVIVIO.Platform;

namespace LORVIVIO.Services.GameConnection.Contracts.DataContracts
{
    /// <summary>
    /// A game instance connected to a RAG proxy.
    /// </summary>
    public interface IGameConnection
    {
        #region Properties
        /// <summary>
        /// Address of the machine the game runs on.
        /// </summary>
        IPAddress GameIP { get; }

        /// <summary>
        /// Platform the game runs on.
        /// </summary>
        LORVIVIO.Platform.Platform Platform { get; }

        /// <summary>
        /// Address of the RAG proxy the game is connected to.
        /// </summary>
        IPAddress RagProxyIP { get; }

        /// <summary>
        /// Name of the game's executable.
        /// </summary>
        String ExecutableName { get; }

        /// <summary>
        /// Build configuration of the game's executable.
        /// </summary>
        GameBuildType BuildConfig { get; }

        /// <summary>
        /// When the game connected to the proxy.
        /// </summary>
        DateTime ConnectedAt { get; }
        #endregion // Properties
    } // IGameConnection
} // LORVIVIO.Services.GameConnection.Contracts.DataContracts namespace
