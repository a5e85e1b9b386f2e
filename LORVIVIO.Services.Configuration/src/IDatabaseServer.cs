using System;

namespace LORVIVIO.Services.Configuration
{

    /// <summary>
    /// A server whose services store their data in a database.
    /// </summary>
    public interface IDatabaseServer : IServer
    {
        /// <summary>
        /// Database query command execution timeout.
        /// </summary>
        uint CommandTimeout { get; }

        /// <summary>
        /// Database connection string.
        /// </summary>
        String ConnectionString { get; }

        /// <summary>
        /// Debug mode.
        /// </summary>
        bool DebugMode { get; }

        /// <summary>
        /// Read only flag.
        /// </summary>
        bool ReadOnly { get; }
    }

} // LORVIVIO.Services.Configuration namespace
