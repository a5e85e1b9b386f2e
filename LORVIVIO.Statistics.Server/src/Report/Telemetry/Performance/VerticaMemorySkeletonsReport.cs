namespace LORVIVIO.Statistics.Server.Report.Telemetry.Performance
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using NHibernate.Criterion;
    using LORVIVIO.Statistics.Client.Vertica.Client;
    using LORVIVIO.Statistics.Common.Config;
    using LORVIVIO.Statistics.Common.Model.Telemetry.Performance;
    using LORVIVIO.Statistics.Common.Report;
    using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
    using LORVIVIO.Statistics.Common.Vertica.Report;
    using LORVIVIO.Statistics.Domain.Entities.GameAssets;
    using LORVIVIO.Statistics.Server.Repository;
    using CommonPlatform = LORVIVIO.Platform;

    /// <summary>
    /// The Vertica Memory Skeletons Report.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class VerticaMemorySkeletonsReport :
        VerticaPerformanceReportBase<List<MemorySkeletonStat>>
    {
        #region Fields
        /// <summary>
        /// The name for this report.
        /// </summary>
        private const string c_name = "VerticaMemorySkeletons";
        #endregion Fields

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="VerticaMemorySkeletonsReport"/> class.
        /// </summary>
        public VerticaMemorySkeletonsReport()
            : base(c_name)
        {
        }
        #endregion Constructor(s)

        #region Overridden Methods
        /// <summary>
        /// Generates the view model.
        /// </summary>
        /// <param name="locator">
        /// The repository locator used to get repositories to query.
        /// </param>
        /// <param name="log">
        /// The log used to capture any information, warnings or errors that occur during the generation of
        /// the view model.
        /// </param>
        /// <param name="server">
        /// The server that the stats data should be pulled from.
        /// </param>
        /// <returns>
        /// The view model that has been generated using the current parameters specified.
        /// </returns>
        protected override List<MemorySkeletonStat> Generate(
            IRepositoryLocator locator,
            LORVIVIO.Base.Logging.ILog log,
            IServer server)
        {
            // Only build, platform and build config are sent; this report takes no level or time
            // filters.
            PerformanceParams reportParams = new PerformanceParams();
            reportParams.Build = ConvertBuildIdentifierToVersion(this.BuildIdentifier);
            reportParams.Platform = ConvertPlatformToTELLAVOPlatform(this.Platform);
            reportParams.BuildConfig = this.BuildConfig;

            List<MemorySkeletonStat> result = null;
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // The cast assumes the server returns a list of MemorySkeletonStat for this report
                // name.
                result =
                    (List<MemorySkeletonStat>)client.RunReport(ReportNames.MemorySkeletonsReport, reportParams);
            }

            // A null result skips the mission lookup and is returned unchanged.
            if (result != null)
            {
                DetachedCriteria missionCriteria = DetachedCriteria.For<Mission>();
                IList<Mission> missionEntities = locator.FindAll<Mission>(missionCriteria);
                // Missions may share an Identifier, so grouping keeps only the first of each;
                // which one is first follows the order FindAll returns.
                IDictionary<string, string> mainHashNames =
                        missionEntities.GroupBy(item => item.Identifier).Select(item => item.First()).
                        ToDictionary(item => item.Identifier, item => item.Name);
                // The alternate map is built the same way; a null AltIdentifier would make
                // ToDictionary throw, so every mission needs one.
                IDictionary<string, string> altHashNames =
                        missionEntities.GroupBy(item => item.AltIdentifier).Select(item => item.First()).
                        ToDictionary(item => item.AltIdentifier, item => item.Name);

                foreach (MemorySkeletonStat skeleton in result)
                {
                    // The main identifier is tried before the alternate one, so if a hash appears
                    // in both maps the main mission's name wins.
                    if (mainHashNames.ContainsKey(skeleton.MissionName) == true)
                    {
                        skeleton.MissionName = mainHashNames[skeleton.MissionName];
                    }
                    else if (altHashNames.ContainsKey(skeleton.MissionName) == true)
                    {
                        skeleton.MissionName = altHashNames[skeleton.MissionName];
                    }
                    else
                    {
                        // A hash found in neither map keeps its raw value and logs one warning per
                        // row.
                        log.Warning(
                            "Unknown mission name encountered in data returned from Vertica. Hash: {0}",
                            skeleton.MissionName);
                    }
                }
            }

            return result;
        }
        #endregion Overridden Methods
    } // LORVIVIO.Statistics.Server.Report.Telemetry.Performance.VerticaMemorySkeletonsReport {Class}
} // LORVIVIO.Statistics.Server.Report.Telemetry.Performance {Namespace}
