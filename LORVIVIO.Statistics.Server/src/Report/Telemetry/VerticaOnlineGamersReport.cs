/*
 * Runs the online gamers query on the Vertica server and returns its list of Gamer entries as
 * received. Generate fills a TelemetryParams from the inherited defaults and sends it under the
 * online gamers report name. No asset lookup or renaming follows, so whatever RunReport returns,
 * including null, is passed straight back.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Model.VerticaData;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Common.Vertica.Report.ReportDto;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Statistics.Client.Vertica.Client;

namespace LORVIVIO.Statistics.Server.Report.Telemetry
{
    /// <summary>
    /// 
    /// </summary>
    [Export(typeof(IStatsReport))]
    class VerticaOnlineGamersReport : VerticaTelemetryReportBase<List<Gamer>>
    {
        #region Constants
        /// <summary>
        /// Name passed to the base constructor. The query is chosen by
        /// ReportNames.OnlineGamersReport.
        /// </summary>
        private const string c_name = "VerticaOnlineGamers";
        #endregion

        #region Constructors
        /// <summary>
        /// 
        /// </summary>
        public VerticaOnlineGamersReport()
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
        protected override List<Gamer> Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            // Setup the parameters for the report
            TelemetryParams parameters = new TelemetryParams();
            SetDefaultParams(locator, parameters);

            // Run the report
            List<Gamer> results;
            // The using block disposes the client as soon as the list is returned.
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                results = client.RunReport<List<Gamer>>(
                    ReportNames.OnlineGamersReport, parameters);
            }

            // The list is not checked for null or altered before being handed back.
            return results;
        }
        #endregion
    } // VerticaOnlineGamersReport
} // LORVIVIO.Statistics.Server.Report.Telemetry   
