/*
 * Runs the MP earnings query on the Vertica server and returns its rows unchanged as a list of
 * transaction stats. The only setup is the base class default parameters.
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
    internal class MPEarningsReport : VerticaTelemetryReportBase<List<Telemetry.TransactionStat>>
    {
        #region Constants

        /// <summary>
        /// Constant string containing the name of this statistics report.
        /// </summary>
        private const String c_name = "VerticaMPEarnings";

        #endregion // Constants

        #region Constructor

        /// <summary>
        /// Default constructor used by MEF to instantiate an instance of this class.
        /// </summary>
        public MPEarningsReport()
            : base(c_name)
        {
        }

        #endregion // Constructor

        #region Private Methods

        protected override List<Telemetry.TransactionStat> Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            TelemetryParams param = new TelemetryParams();
            // SetDefaultParams from the base class is the only setup applied, so this report adds
            // no report-specific values.
            SetDefaultParams(locator, param);

            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // Returning inside the using block still disposes the client before the caller
                // receives the list. The cast throws InvalidCastException if the query yields
                // another type.
                return (List<Telemetry.TransactionStat>)client.RunReport(ReportNames.MPEarningsReport, param);
            }
        }

        #endregion // Private Methods
    } // MPEarningsReport
} // LORVIVIO.Statistics.Server.Report.Telemetry.Online
