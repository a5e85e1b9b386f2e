/*
 * Runs the per-rank query on the Vertica server with only the base default parameters and returns
 * the resulting list of PerRankStat rows unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Config;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Online
{
    using Telemetry = LORVIVIO.Statistics.Common.Model.Telemetry;

    [Export(typeof(Common.Report.IStatsReport))]
    internal class PerRankReport : VerticaTelemetryReportBase<List<Telemetry.Online.PerRankStat>>
    {
        #region Constants

        /// <summary>
        /// Constant string containing the name of this statistics report.
        /// </summary>
        private const String c_name = "PerRankInfo";

        #endregion // Constants

        #region Constructor

        /// <summary>
        /// Default constructor used by MEF to instantiate an instance of this class.
        /// </summary>
        public PerRankReport()
            : base(c_name)
        {
        }

        #endregion // Constructor

        #region Base Method Overrides

        protected override List<Telemetry.Online.PerRankStat> Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            TelemetryParams param = new TelemetryParams();
            // SetDefaultParams is the only setup applied, so no report-specific filter reaches the
            // query.
            SetDefaultParams(locator, param);

            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // The client is disposed when the return leaves the using block. The cast throws
                // InvalidCastException if the query yields anything other than a list of
                // PerRankStat.
                return (List<Telemetry.Online.PerRankStat>)client.RunReport(ReportNames.PerRankReport, param);
            }
        }

        #endregion // Base Method Overrides
    } // PerRankReport
} // LORVIVIO.Statistics.Server.Report.Telemetry.Online
