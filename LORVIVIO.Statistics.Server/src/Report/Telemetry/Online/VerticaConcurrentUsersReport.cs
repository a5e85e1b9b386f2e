using System;
using System.ComponentModel.Composition;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common.Config;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Online
{
    using Telemetry = LORVIVIO.Statistics.Common.Model.Telemetry;

    /// <summary>
    /// Exported through MEF. Returns concurrent user counts over time, grouped by the requested
    /// date-time grouping.
    /// </summary>
    [Export(typeof(Common.Report.IStatsReport))]
    internal class VerticaConcurrentUsersReport : VerticaTelemetryReportBase<Telemetry.HistoricalConcurrentUserStats>
    {
        #region Constants

        /// <summary>
        /// Constant string containing the name of this statistics report.
        /// </summary>
        private const String c_name = "VerticaConcurrentUsers";

        #endregion // Constants

        #region Properties

        /// <summary>
        /// Gets or sets the grouping that should be used for the report.
        /// </summary>
        [ReportParameter(Required = true)]
        public String Grouping
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the grouping that has been requested of this report.
        /// </summary>
        public DateTimeGroupMode GroupMode
        {
            get
            {
                DateTimeGroupMode mode;
                // The match ignores case, and an unrecognised value falls back to Day. For example
                // "hour" and "Hour" give the same mode, while "hours" gives Day.
                if (!Enum.TryParse(Grouping, true, out mode))
                {
                    mode = DateTimeGroupMode.Day;
                }
                return mode;
            }
        }

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Default constructor used by MEF to instantiate an instance of this class.
        /// </summary>
        public VerticaConcurrentUsersReport()
            : base(c_name)
        {
        }

        #endregion // Constructor

        #region Private Methods

        /// <summary>
        /// Runs the report and returns a result object containing the data.
        /// </summary>
        /// <returns>The results of this telemetry stats report.</returns>
        protected override Telemetry.HistoricalConcurrentUserStats Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            HistoricalTelemetryParams param = new HistoricalTelemetryParams();
            // GroupMode is set before SetDefaultParams. The defaults must leave GroupMode alone,
            // or this value would be overwritten.
            param.GroupMode = GroupMode;
            SetDefaultParams(locator, param);
            
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                return (Telemetry.HistoricalConcurrentUserStats)client.RunReport(ReportNames.ConcurrentUsersReport, param);
            }
        }

        #endregion // Private Methods
    } // VerticaConcurrentUsersReport
} // LORVIVIO.Statistics.Server.Report.Telemetry.Online
