using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Server.Repository;
using System;
using System.ComponentModel.Composition;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Online
{
    /// <summary>
    /// Stats report for freemode transactions over a user selectable interval.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class VerticaMPTransactionHistoryReport : VerticaTelemetryReportBase<HistoricalTransactionStats>
    {
        #region Constants

        /// <summary>
        /// The name of this report.
        /// </summary>
        private const string c_name = "VerticaMPTransactionHistory";

        #endregion // Constants

        #region IStatsReport Interface Properties

        /// <summary>
        /// Interval name for bucketing transactions. It is interpreted by GroupMode.
        /// </summary>
        [ReportParameter(Required = true)]
        public string Grouping
        {
            get;
            set;
        }

        public DateTimeGroupMode GroupMode
        {
            get
            {
                DateTimeGroupMode groupMode;
                // Case-insensitive parse. Anything unparseable, including null, silently groups by
                // Month.
                if (!Enum.TryParse<DateTimeGroupMode>(Grouping, true, out groupMode))
                {
                    groupMode = DateTimeGroupMode.Month;
                }
                return groupMode;
            }
        }

        #endregion // IStatsReport Interface Properties

        #region Constructor(s)

        /// <summary>
        /// Constructor. Defines the name of this report.
        /// </summary>
        public VerticaMPTransactionHistoryReport()
            : base(c_name)
        {
        }

        #endregion // Constructor(s)

        #region VerticaTelemetryReportBase Methods

        /// <summary>
        /// Runs this report.
        /// </summary>
        /// <param name="locator">
        /// Repository locator.
        /// </param>
        /// <param name="log">
        /// Log object used to log any errors.
        /// </param>
        /// <param name="server">
        /// Report server instance guaranteed to be a Vertica server.
        /// </param>
        /// <returns>
        /// The report results.
        /// </returns>
        protected override HistoricalTransactionStats Generate(IRepositoryLocator locator, LORVIVIO.Base.Logging.ILog log, IServer server)
        {
            HistoricalTelemetryParams parameters = new HistoricalTelemetryParams();
            parameters.GroupMode = GroupMode;
            // Applied after GroupMode, so defaults override it if they set the same member.
            SetDefaultParams(locator, parameters);

            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // Disposed even on failure. A non-matching result type throws
                // InvalidCastException.
                return (HistoricalTransactionStats)client.RunReport(ReportNames.MPTransactionHistoryReport, parameters);
            }
        }

        #endregion // VerticaTelemetryReportBase Methods
    }
} // LORVIVIO.Statistics.Server.Report.Telemetry.Online
