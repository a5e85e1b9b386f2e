using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Server.Repository;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Online
{
    /// <summary>
    /// Stats report for player injuries in a deathmatch.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class VerticaMPDeathmatchPlayerInjuryReport : VerticaTelemetryReportBase<List<PlayerInjuryData>>
    {
        #region Constants

        /// <summary>
        /// The name of this report.
        /// </summary>
        private const string c_name = "VerticaDMInjuryHeatmap";

        #endregion // Constants

        #region Properties

        /// <summary>
        /// Identifies the single deathmatch whose injury positions are grouped into the heatmap.
        /// </summary>
        [ReportParameter(Required = true)]
        public string DeathmatchUGCIdentifier
        {
            get;
            set;
        }

        /// <summary>
        /// Grid cell size for the heatmap. The uint type rules out negatives, but zero is not
        /// rejected here.
        /// </summary>
        [ReportParameter(Required = true)]
        public uint BlockSize
        {
            get;
            set;
        }

        /// <summary>
        /// Spawn-time cut-off passed straight to the query. Its meaning is decided by the Vertica
        /// report.
        /// </summary>
        [ReportParameter(Required = true)]
        public float TimeSinceSpawn
        {
            get;
            set;
        }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Constructor. Defines the name of this report.
        /// </summary>
        public VerticaMPDeathmatchPlayerInjuryReport()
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
        protected override List<PlayerInjuryData> Generate(IRepositoryLocator locator, LORVIVIO.Base.Logging.ILog log, IServer server)
        {
            MPDeathmatchInjuryParams parameters = new MPDeathmatchInjuryParams();
            // Defaults are applied before the report values, so the report values take precedence.
            SetDefaultParams(locator, parameters);

            // Set additional params
            parameters.UGCIdentifier = DeathmatchUGCIdentifier;
            parameters.BlockSize = BlockSize;
            parameters.TimeSinceSpawn = TimeSinceSpawn;
            
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // The cast fails at runtime if the returned object is not a List of
                // PlayerInjuryData.
                return (List<PlayerInjuryData>)client.RunReport(ReportNames.MPDeathmatchInjuryReport, parameters);
            }
        }

        #endregion // VerticaTelemetryReportBase Methods
    }
} // LORVIVIO.Statistics.Server.Report.Telemetry.Online
