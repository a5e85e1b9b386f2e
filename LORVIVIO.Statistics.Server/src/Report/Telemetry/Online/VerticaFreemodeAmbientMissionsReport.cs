using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Config;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Online
{

    /// <summary>
    /// Exported through MEF. Returns free-mode ambient mission summaries exactly as the Vertica
    /// report gives them.
    /// </summary>
    [Export(typeof(Common.Report.IStatsReport))]
    internal class VerticaFreemodeAmbientMissionsReport : VerticaTelemetryReportBase<List<FreemodeAmbientMissionSummary>>
    {
        #region Constants

        /// <summary>
        /// Constant string containing the name of this statistics report.
        /// </summary>
        private const String c_name = "VerticaFreemodeAmbientMissions";

        #endregion // Constants

        #region Constructor

        /// <summary>
        /// Default constructor used by MEF to instantiate an instance of this class.
        /// </summary>
        public VerticaFreemodeAmbientMissionsReport()
            : base(c_name)
        {
        }

        #endregion // Constructor

        #region Base Method Overrides

        /// <summary>
        /// Runs the report and returns a result object containing the data.
        /// </summary>
        /// <returns>The results of this telemetry stats report.</returns>
        protected override List<FreemodeAmbientMissionSummary> Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            TelemetryParams param = new TelemetryParams();
            // Only the default telemetry parameters are sent. No name resolution is done on the
            // summaries.
            SetDefaultParams(locator, param);

            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                return (List<FreemodeAmbientMissionSummary>)client.RunReport(ReportNames.FreemodeAmbientMissionsReport, param);
            }
        }

        #endregion // Base Method Overrides
    } // VerticaFreemodeAmbientMissionsReport
} // LORVIVIO.Statistics.Server.Report.Telemetry.Online
