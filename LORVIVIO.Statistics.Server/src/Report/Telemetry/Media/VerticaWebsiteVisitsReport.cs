/*
 * Builds the website visits report by running the website visits query on the Vertica server and
 * then filling in each returned stat's Name from the website asset names. A stat whose hash has no
 * matching website keeps the Name the query gave it and is logged as a warning. The result
 * therefore has the same rows as the query returned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Statistics.Client.Vertica.Client;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Media
{
    using Telemetry = LORVIVIO.Statistics.Common.Model.Telemetry;

    /// <summary>
    /// Website Visits report.
    /// </summary>
    [Export(typeof(Common.Report.IStatsReport))]
    internal class VerticaWebsiteVisitsReport : VerticaTelemetryReportBase<List<Telemetry.MediaStat>>
    {
        #region Constants

        /// <summary>
        /// Constant string containing the name of this statistics report.
        /// </summary>
        private const String c_name = "VerticaWebsiteVisits";

        #endregion // Constants

        #region Constructor

        /// <summary>
        /// Default constructor used by MEF to instantiate an instance of this class.
        /// </summary>
        public VerticaWebsiteVisitsReport()
            : base(c_name)
        {
        }

        #endregion // Constructor

        #region Base Method Overrides

        protected override List<Telemetry.MediaStat> Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            TelemetryParams param = new TelemetryParams();
            SetDefaultParams(locator, param);

            List<Telemetry.MediaStat> results;
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // The cast throws InvalidCastException if the website visits query returns
                // anything other than a list of MediaStat.
                results = (List<Telemetry.MediaStat>)client.RunReport(ReportNames.WebsiteVisitsReport, param);
            }

            IGameAssetRepository<WebSite> websiteRepo = (IGameAssetRepository<WebSite>)locator.GetRepository<WebSite>();
            // Only names are needed here, so the lookup maps each hash straight to a name rather
            // than to a full website asset.
            IDictionary<uint, String> lookup = websiteRepo.CreateAssetNameLookup();

            // The variable is declared once outside the loop and reused as the out target of every
            // TryGetValue call.
            String name;
            foreach (Telemetry.MediaStat stat in results)
            {
                if (lookup.TryGetValue(stat.Hash, out name))
                {
                    stat.Name = name;
                }
                else
                {
                    log.Warning("Unknown website hash encountered in data returned from Vertica. Hash: {0}", stat.Hash);
                }
            }

            // The list returned by the client is handed back as is, with names edited in place.
            return results;
        }

        #endregion // Base Method Overrides
    }
}
