using System;

namespace LORVIVIO.Statistics.Common.Config
{
    /// <summary>
    /// A Vertica statistics service of the statistics configuration, and the database behind it.
    /// </summary>
    public interface IVerticaServer
    {
        #region Properties
        /// <summary>
        /// Name of the server in the configuration.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Host name or address of the service.
        /// </summary>
        String Address { get; }

        /// <summary>
        /// Port of the service.
        /// </summary>
        int Port { get; }

        /// <summary>
        /// Path of the service on the server.
        /// </summary>
        String Service { get; }

        /// <summary>
        /// Host of the database.
        /// </summary>
        String DatabaseLocation { get; }

        String DatabaseName { get; }

        String DatabaseUsername { get; }

        String DatabasePassword { get; }
        #endregion // Properties
    } // IVerticaServer
} // LORVIVIO.Statistics.Common.Config namespace
