using System;
using System.Collections.Generic;

namespace LORVIVIO.Statistics.Common.Config
{
    /// <summary>
    /// Statistics configuration.
    /// </summary>
    public interface IStatisticsConfig
    {
        #region Properties
        /// <summary>
        /// Reports section.
        /// </summary>
        IReports Reports { get; }

        /// <summary>
        /// The statistics servers, by name.
        /// </summary>
        IDictionary<String, IServer> Servers { get; }

        /// <summary>
        /// The server that clients use unless told otherwise.
        /// </summary>
        IServer DefaultServer { get; }

        /// <summary>
        /// The Vertica servers, by name.
        /// </summary>
        IDictionary<String, IVerticaServer> VerticaServers { get; }
        #endregion // Properties
    } // IStatisticsConfig
} // LORVIVIO.Statistics.Common.Config namespace
