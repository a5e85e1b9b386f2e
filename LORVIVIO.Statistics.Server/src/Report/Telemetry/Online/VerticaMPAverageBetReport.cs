using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Repository;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Online
{
    /// <summary>
    /// Stats report for average freemode mission bets.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class VerticaMPAverageBetReport : VerticaTelemetryReportBase<List<AverageBetStat>>
    {
        #region Constants

        /// <summary>
        /// The name of this report.
        /// </summary>
        private const string c_name = "VerticaMPAverageBets";

        #endregion // Constants

        #region Properties

        /// <summary>
        /// Bucket width handed to the average bet query as given. Required, so the framework is
        /// expected to reject a run that leaves it unset.
        /// </summary>
        [ReportParameter(Required = true)]
        public double BucketSize
        {
            get;
            set;
        }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Constructor. Defines the name of this report.
        /// </summary>
        public VerticaMPAverageBetReport()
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
        protected override List<AverageBetStat> Generate(IRepositoryLocator locator, LORVIVIO.Base.Logging.ILog log, IServer server)
        {
            // Report parameters are set before SetDefaultParams. If the defaults assign the same
            // members, they run last here and take precedence.
            MPAverageBetCountParams parameters = new MPAverageBetCountParams();
            parameters.BucketSize = BucketSize;
            SetDefaultParams(locator, parameters);
            // The client is disposed when the using block ends, including when RunReport throws.
            // The result is still returned after disposal.
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // RunReport returns an untyped object. The cast throws InvalidCastException if the
                // Vertica report sends back anything but a List of AverageBetStat.
                return (List<AverageBetStat>)client.RunReport(ReportNames.MPAverageBetCountReport, parameters);
            }
        }

        #endregion // VerticaTelemetryReportBase Methods
    }
} // LORVIVIO.Statistics.Server.Report.Telemetry.Online
