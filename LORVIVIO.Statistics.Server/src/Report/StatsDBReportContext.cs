using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common.Report;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Report
{
    /// <summary>
    /// What a server report is generated from: the repositories of the running database
    /// transaction, the service's log and the server.
    /// </summary>
    internal class StatsDBReportContext : IReportContext
    {
        #region Properties
        /// <summary>
        /// Repository locator of the transaction the report runs in.
        /// </summary>
        public IRepositoryLocator Locator { get; set; }

        /// <summary>
        /// Log of the service running the report.
        /// </summary>
        public ILog Log { get; set; }

        /// <summary>
        /// Server the report runs on.
        /// </summary>
        public IServer Server { get; set; }
        #endregion // Properties
    } // StatsDBReportContext
} // LORVIVIO.Statistics.Server.Report
