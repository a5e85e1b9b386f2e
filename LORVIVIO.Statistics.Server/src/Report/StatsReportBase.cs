using System;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common.Report;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Report
{
    /// <summary>
    /// Base class of the server's reports: holds the name, raises progress and hands the
    /// database context on to a typed Generate.
    /// </summary>
    /// <typeparam name="TResult">Result type that the deriving report produces.</typeparam>
    internal abstract class StatsReportBase<TResult> : IStatsReport
    {
        #region Events
        /// <summary>
        /// Raised when the progress of the report changes.
        /// </summary>
        public event ReportProgressEventHandler ProgressChanged;
        #endregion // Events

        #region Properties
        /// <summary>
        /// Name of the report; the report service looks reports up by it.
        /// </summary>
        public String Name
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new report with the specified name.
        /// </summary>
        protected StatsReportBase(String name)
        {
            this.Name = name;
        }
        #endregion // Constructor(s)

        #region IStatsReport Implementation
        /// <summary>
        /// Generates this report against the database session, log and server of a
        /// <see cref="StatsDBReportContext"/>.
        /// </summary>
        public Object Generate(IReportContext context)
        {
            StatsDBReportContext dbContext = (context as StatsDBReportContext);
            if (dbContext == null)
            {
                throw new ArgumentException("Context isn't a StatsDBReportContext object.");
            }

            return Generate(dbContext.Locator, dbContext.Log, dbContext.Server);
        }
        #endregion // IStatsReport Implementation

        #region Protected Methods
        /// <summary>
        /// Generates the report from the current parameter property values.
        /// </summary>
        /// <param name="locator">Repository locator of the running database transaction.</param>
        /// <param name="log">Log to report information, warnings and errors to.</param>
        /// <param name="server">Server the report is run on (for instance its Vertica server).</param>
        protected abstract TResult Generate(IRepositoryLocator locator, ILog log, IServer server);

        /// <summary>
        /// Raises <see cref="ProgressChanged"/>.
        /// </summary>
        protected void OnProgressChanged(float progress, String message)
        {
            ReportProgressEventHandler handler = this.ProgressChanged;
            if (handler != null)
            {
                handler(this, new ReportProgressEventArgs(progress, message));
            }
        }
        #endregion // Protected Methods
    } // StatsReportBase<TResult>
} // LORVIVIO.Statistics.Server.Report
