/*
 * Runs the per-user website visits query on the Vertica server and swaps each website hash in the
 * result for the website's asset name. Generate fills a PerUserTelemetryParams from the inherited
 * defaults and sends it under the per-user website visits report name. It then builds a
 * hash-to-name lookup from the website asset repository. Every MediaStat inside every per-user
 * entry is matched by its Hash: a hit sets Name in place, and a miss is logged as a warning and
 * left unnamed. The list that came back from the query is the one returned, changed in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Model.VerticaData;
using LORVIVIO.Statistics.Common.Model.Telemetry.PerUser;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Common.Vertica.Report.ReportDto;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Statistics.Client.Vertica.Client;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.PerUser
{
    /// <summary>
    /// Website visit report on a per-user basis.
    /// </summary>
    [Export(typeof(IStatsReport))]
    class VerticaPerUserWebsiteVisitsReport : VerticaPerUserTelemetryReportBase<List<PerUserWebsiteVisitStats>>
    {
        #region Constants
        /// <summary>
        /// Name handed to the base constructor to identify this report. It is separate from
        /// ReportNames.PerUserWebsiteVisitsReport, which picks the query that Generate runs.
        /// </summary>
        private const string c_name = "VerticaPerUserWebsiteVisits";
        #endregion

        #region Constructors
        /// <summary>
        /// 
        /// </summary>
        public VerticaPerUserWebsiteVisitsReport()
            : base(c_name)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Generates the report.
        /// </summary>
        /// <param name="locator"></param>
        /// <param name="log"></param>
        /// <param name="server"></param>
        /// <returns></returns>
        protected override List<PerUserWebsiteVisitStats> Generate(IRepositoryLocator locator, ILog log,
            IServer server)
        {
            // Setup the parameters for the report
            PerUserTelemetryParams parameters = new PerUserTelemetryParams();
            // The parameters must be filled before RunReport, because they are sent as they stand
            // at that call.
            SetDefaultParams(locator, parameters);

            // Run the report
            List<PerUserWebsiteVisitStats> results;
            // The using block disposes the client as soon as the query returns, so the client is
            // not kept open while the repository lookups run.
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                results = client.RunReport<List<PerUserWebsiteVisitStats>>(
                    ReportNames.PerUserWebsiteVisitsReport, parameters);
            }

            // Get the website names
            IGameAssetRepository<WebSite> websiteRepo =
                locator.GetRepository<WebSite>() as IGameAssetRepository<WebSite>;
            IDictionary<uint, String> websiteLookup = websiteRepo.CreateAssetNameLookup();

            // Replace the website names
            String name;
            // Each per-user entry carries its own Data list of MediaStat rows, and each row is
            // resolved on its own. A user with three rows gets three separate lookups.
            foreach (PerUserWebsiteVisitStats stat in results)
            {
                foreach (MediaStat webpageStat in stat.Data)
                {
                    if (websiteLookup.TryGetValue(webpageStat.Hash, out name))
                    {
                        webpageStat.Name = name;
                    }
                    else
                    {
                        // A miss does not stop the loop. That row keeps whatever Name the query
                        // gave it, and the remaining rows are still resolved.
                        log.Warning("Unknown website hash encountered in data returned from Vertica. Hash: {0}",
                            webpageStat.Hash);
                    }
                }
            }

            return results;
        }
        #endregion
    } // VerticaPerUserWebsiteVisitsReport
} // LORVIVIO.Statistics.Server.Report.Telemetry.PerUser
