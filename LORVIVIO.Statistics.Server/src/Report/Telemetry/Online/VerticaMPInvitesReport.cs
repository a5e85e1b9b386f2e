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
    /// Stats report for historical multiplayer invites.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class VerticaMPInvitesReport : VerticaTelemetryReportBase<HistoricalInviteStats>
    {
        #region Constants

        /// <summary>
        /// The name of this report.
        /// </summary>
        private const string c_name = "VerticaMPInvites";

        #endregion // Constants

        #region Properties

        /// <summary>
        /// Parsed by GroupMode, and unknown values fall back to Month.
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
                // Case-insensitive. Numeric strings are accepted as enum values, and null or
                // unknown input becomes Month.
                if (!Enum.TryParse<DateTimeGroupMode>(Grouping, true, out groupMode))
                {
                    groupMode = DateTimeGroupMode.Month;
                }
                return groupMode;
            }
        }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Constructor. Defines the name of this report.
        /// </summary>
        public VerticaMPInvitesReport()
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
        protected override HistoricalInviteStats Generate(IRepositoryLocator locator, LORVIVIO.Base.Logging.ILog log, IServer server)
        {
            // The invites report needs only the time grouping on top of the default parameters.
            HistoricalTelemetryParams parameters = new HistoricalTelemetryParams();

            // Set additional report params
            parameters.GroupMode = GroupMode;

            // Defaults are applied after GroupMode, so a default with the same name would replace
            // it.
            SetDefaultParams(locator, parameters);

            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // Throws InvalidCastException if the report does not return HistoricalInviteStats.
                // The client is disposed either way.
                return (HistoricalInviteStats)client.RunReport(ReportNames.MPInvitesReport, parameters);
            }
        }

        #endregion // VerticaTelemetryReportBase Methods
    }
} // LORVIVIO.Statistics.Server.Report.Telemetry.Online
