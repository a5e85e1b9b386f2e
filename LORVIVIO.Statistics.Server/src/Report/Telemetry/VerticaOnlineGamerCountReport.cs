/*
 * Runs the online gamer count query on the Vertica server and returns the count it produces.
 * Generate fills a TelemetryParams from the inherited defaults and sends it under the online gamer
 * count report name. The value is returned unchanged, with no asset lookups.
 */
using System.ComponentModel.Composition;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Model.VerticaData;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Common.Vertica.Report.ReportDto;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Statistics.Client.Vertica.Client;

namespace LORVIVIO.Statistics.Server.Report.Telemetry
{
    /// <summary>
    /// 
    /// </summary>
    [Export(typeof(IStatsReport))]
    class VerticaOnlineGamerCountReport : VerticaTelemetryReportBase<long>
    {
        #region Constants
        /// <summary>
        /// Name handed to the base constructor. ReportNames.OnlineGamerCountReport selects the
        /// query.
        /// </summary>
        private const string c_name = "VerticaOnlineGamerCount";
        #endregion

        #region Constructors
        /// <summary>
        /// 
        /// </summary>
        public VerticaOnlineGamerCountReport()
            : base(c_name)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Generates the report.
        /// </summary>
        /// <param name="locator"></param>
        /// <returns></returns>
        protected override long Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            // Setup the parameters for the report
           TelemetryParams parameters = new TelemetryParams();
            SetDefaultParams(locator, parameters);

            // Run the report
            long results;
            // The client is disposed when the using block ends, right after the single query.
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // The result is read as one long value rather than a list, so there are no rows to
                // resolve and no null check is made.
                results = client.RunReport<long>(
                    ReportNames.OnlineGamerCountReport, parameters);
            }

            return results;
        }
        #endregion
    } // VerticaOnlineGamerCountReport
} // LORVIVIO.Statistics.Server.Report.Telemetry   
