using System;
using System.Collections.Generic;

namespace LORVIVIO.Services.Configuration
{

    /// <summary>
    /// A services configuration: the servers read from a services configuration file, and the
    /// bindings and behaviours their endpoints use.
    /// </summary>
    public interface IServicesConfig<T> : IWcfConfigProvider where T : IServer
    {
        #region Properties
        /// <summary>
        /// Default server.
        /// </summary>
        T DefaultServer { get; }

        /// <summary>
        /// All servers.
        /// </summary>
        IEnumerable<T> Servers { get; }
        #endregion // Properties

        #region Methods
        /// <summary>
        /// Whether a server of that name is configured.
        /// </summary>
        bool ContainsServer(String name);

        /// <summary>
        /// Return a server by name (null when not configured).
        /// </summary>
        T GetServerByName(String name);
        #endregion // Methods
    }

} // LORVIVIO.Services.Configuration namespace
