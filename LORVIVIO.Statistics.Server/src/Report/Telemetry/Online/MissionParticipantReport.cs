/*
 * Runs the mission participant query on the Vertica server with only the base default parameters.
 * It returns the single MissionParticipantStats object the query produces, without any
 * post-processing.
 */
using System;
using System.ComponentModel.Composition;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Config;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Online
{
    using Telemetry = LORVIVIO.Statistics.Common.Model.Telemetry;

    /// <summary>
    /// Mission participants report.
    /// </summary>
    [Export(typeof(Common.Report.IStatsReport))]
    internal class MissionParticipantReport : VerticaTelemetryReportBase<Telemetry.Online.MissionParticipantStats>
    {
        #region Constants

        /// <summary>
        /// Constant string containing the name of this statistics report.
        /// </summary>
        private const String c_name = "MPMissionParticipants";

        #endregion // Constants

        #region Constructor

        /// <summary>
        /// Default constructor used by MEF to instantiate an instance of this class.
        /// </summary>
        public MissionParticipantReport()
            : base(c_name)
        {
        }

        #endregion // Constructor

        #region Base Method Overrides

        protected override Telemetry.Online.MissionParticipantStats Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            TelemetryParams param = new TelemetryParams();
            // No values specific to this report are set, so the query depends entirely on what
            // SetDefaultParams places in param.
            SetDefaultParams(locator, param);

            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // The result is cast to one stats object rather than a list. If the query returns
                // a different type, the cast throws InvalidCastException; the client is disposed
                // whether the call returns or throws.
                return (Telemetry.Online.MissionParticipantStats)client.RunReport(ReportNames.MissionParticipantReport, param);   
            }
        }

        #endregion // Base Method Overrides
    }
}
