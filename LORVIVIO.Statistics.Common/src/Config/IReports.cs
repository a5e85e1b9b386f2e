using System;

namespace LORVIVIO.Statistics.Common.Config
{
    /// <summary>
    /// Reports section of the statistics configuration.
    /// </summary>
    public interface IReports
    {
        #region Properties
        /// <summary>
        /// Parent statistics configuration.
        /// </summary>
        IStatisticsConfig Config { get; }

        /// <summary>
        /// Report stylesheets directory.
        /// </summary>
        String StylesheetsDirectory { get; }

        /// <summary>
        /// Report cache directory.
        /// </summary>
        String CacheDirectory { get; }
        #endregion // Properties
    } // IReports
} // LORVIVIO.Statistics.Common.Config namespace
