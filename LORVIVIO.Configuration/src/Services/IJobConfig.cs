namespace LORVIVIO.Configuration.Services
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Job database service configuration: the servers that host it, by name.
    /// </summary>
    public interface IJobConfig
    {
        /// <summary>
        /// Job database servers, keyed by name.
        /// </summary>
        IDictionary<String, IServer> Servers { get; }
    } // IJobConfig
} // LORVIVIO.Configuration.Services
