using System;
using System.Collections.Generic;

namespace LORVIVIO.Services.Configuration
{

    /// <summary>
    /// A server read from a services configuration file: its host, its environment and the
    /// services (with their endpoints) that it hosts.
    /// </summary>
    public interface IServer
    {
        #region Properties
        /// <summary>
        /// The environment for this server including the server host and implicit substitutions.
        /// </summary>
        LORVIVIO.Base.IEnvironment Environment { get; }

        /// <summary>
        /// Server host name to communicate with.
        /// </summary>
        String Host { get; }

        /// <summary>
        /// Server name.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Server services.
        /// </summary>
        IEnumerable<IService> Services { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Return the service for a contract type (or for the first contract it derives from).
        /// </summary>
        IService GetService<T>();

        /// <summary>
        /// Return the service for a contract type (or for the first contract it derives from).
        /// </summary>
        IService GetService(Type contractType);
        #endregion // Methods
    }

} // LORVIVIO.Services.Configuration namespace
