using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Server.Repository;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Online
{
    /// <summary>
    /// Stats report for finding a list of top ranked gamers.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class VerticaMPTopRankedGamersReport : VerticaTelemetryReportBase<List<TopRankedGamer>>
    {
        #region Constants

        /// <summary>
        /// The name of this report.
        /// </summary>
        private const string c_name = "VerticaMPTopRankedGamers";

        #endregion // Constants

        #region Properties

        /// <summary>
        /// Page size for the ranking. Zero is not rejected here.
        /// </summary>
        [ReportParameter(Required = true)]
        public UInt32 Count
        {
            get;
            set;
        }

        /// <summary>
        /// Number of top players skipped before the page starts. Used together with Count for
        /// paging.
        /// </summary>
        [ReportParameter(Required = true)]
        public UInt32 Offset
        {
            get;
            set;
        }

        /// <summary>
        /// XP ceiling passed to the query. How it bounds the ranking is decided by the Vertica
        /// report.
        /// </summary>
        [ReportParameter(Required = true)]
        public UInt32 UpperXPLimit
        {
            get;
            set;
        }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Constructor. Defines the name of this report.
        /// </summary>
        public VerticaMPTopRankedGamersReport()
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
        protected override List<TopRankedGamer> Generate(IRepositoryLocator locator, LORVIVIO.Base.Logging.ILog log, IServer server)
        {
            MPTopRankedGamerParams parameters = new MPTopRankedGamerParams();
            parameters.Count = Count;
            parameters.Offset = Offset;
            parameters.UpperXPLimit = UpperXPLimit;
            // Defaults come last and override any same-named paging values.
            SetDefaultParams(locator, parameters);

            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // The cast fails at runtime if the result is not a List of TopRankedGamer.
                return (List<TopRankedGamer>)client.RunReport(ReportNames.MPTopRankedGamersReport, parameters);
            }
        }

        #endregion // VerticaTelemetryReportBase Methods
    }
} // LORVIVIO.Statistics.Server.Report.Telemetry.Online
