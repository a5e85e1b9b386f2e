/*
 * Runs the memory pools report on the Vertica server for one build, platform and build config,
 * then swaps the hash values in each returned row for readable names held in the repository.
 * Generate fills a PerformanceParams from the BuildIdentifier, Platform and BuildConfig values of
 * the base class and has a ReportClient fetch the rows. When rows come back, it loads every
 * MemoryPool and Mission entity and builds lookup dictionaries from them. A row whose hash matches
 * no entity keeps the hash and causes a log warning.
 */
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
    using LORVIVIO.Statistics.Domain.Entities.Memory;
    using LORVIVIO.Statistics.Server.Repository;
    using CommonPlatform = LORVIVIO.Platform;

    /// <summary>
    /// The Vertica Memory Pools Report.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class VerticaMemoryPoolsReport :
        VerticaPerformanceReportBase<List<MemoryPoolStat>>
    {
        #region Fields
        /// <summary>
        /// The name for this report.
        /// </summary>
        private const string c_name = "VerticaMemoryPools";
        #endregion Fields

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="VerticaMemoryPoolsReport"/> class.
        /// </summary>
        public VerticaMemoryPoolsReport()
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
        protected override List<MemoryPoolStat> Generate(
            IRepositoryLocator locator,
            LORVIVIO.Base.Logging.ILog log,
            IServer server)
        {
            // Only build, platform and build config go into the query, so the rows cover every
            // level and resolution of that build.
            PerformanceParams reportParams = new PerformanceParams();
            reportParams.Build = ConvertBuildIdentifierToVersion(this.BuildIdentifier);
            reportParams.Platform = ConvertPlatformToTELLAVOPlatform(this.Platform);
            reportParams.BuildConfig = this.BuildConfig;

            List<MemoryPoolStat> result = null;
            // The using block disposes the client as soon as the report returns, before any
            // repository lookups start.
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // The cast expects RunReport to give back a List<MemoryPoolStat> for this report
                // name; any other runtime type throws InvalidCastException here.
                result = (List<MemoryPoolStat>)client.RunReport(ReportNames.MemoryPoolsReport, reportParams);
            }

            // A null result skips all name lookups and is returned as null.
            if (result != null)
            {
                DetachedCriteria memoryPoolCriteria = DetachedCriteria.For<MemoryPool>();
                DetachedCriteria missionCriteria = DetachedCriteria.For<Mission>();
                IList<MemoryPool> memoryPoolEntities = locator.FindAll<MemoryPool>(memoryPoolCriteria);
                IList<Mission> missionEntities = locator.FindAll<Mission>(missionCriteria);
                // Pool identifiers go straight into ToDictionary, so two MemoryPool entities with
                // the same Identifier make it throw an ArgumentException.
                IDictionary<string, string> memoryPoolHashNames =
                    memoryPoolEntities.ToDictionary(item => item.Identifier, item => item.Name);
                // GroupBy followed by First keeps one mission per Identifier, which stops
                // duplicates from throwing in ToDictionary. For example, two missions with
                // Identifier "X" named "A" then "B" map "X" to "A".
                IDictionary<string, string> mainHashNames =
                        missionEntities.GroupBy(item => item.Identifier).Select(item => item.First()).
                        ToDictionary(item => item.Identifier, item => item.Name);
                // The same deduplication is applied to AltIdentifier, giving a second lookup for
                // hashes reported under the alternate identifier.
                IDictionary<string, string> altHashNames =
                        missionEntities.GroupBy(item => item.AltIdentifier).Select(item => item.First()).
                        ToDictionary(item => item.AltIdentifier, item => item.Name);

                foreach (MemoryPoolStat pool in result)
                {
                    if (memoryPoolHashNames.ContainsKey(pool.PoolName))
                    {
                        pool.PoolName = memoryPoolHashNames[pool.PoolName];
                    }
                    else
                    {
                        log.Warning(
                            "Unknown memory pool hash encountered in data returned from Vertica. Hash: {0}",
                            pool.PoolName);
                    }

                    // The main identifier is checked first, so a hash that equals one mission's
                    // Identifier and another's AltIdentifier takes the main mission's name.
                    if (mainHashNames.ContainsKey(pool.MissionName) == true)
                    {
                        pool.MissionName = mainHashNames[pool.MissionName];
                    }
                    else if (altHashNames.ContainsKey(pool.MissionName) == true)
                    {
                        pool.MissionName = altHashNames[pool.MissionName];
                    }
                    else
                    {
                        // The row keeps its hash. Each unmatched row logs its own warning, so a
                        // hash that repeats across rows is logged once per row.
                        log.Warning(
                            "Unknown mission name encountered in data returned from Vertica. Hash: {0}",
                            pool.MissionName);
                    }
                }
            }

            // The same list instance is returned, with its names rewritten in place.
            return result;
        }
        #endregion Overridden Methods
    } // LORVIVIO.Statistics.Server.Report.Telemetry.Performance.VerticaMemoryPoolsReport {Class}
} // LORVIVIO.Statistics.Server.Report.Telemetry.Performance {Namespace}
