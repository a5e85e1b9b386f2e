namespace LORVIVIO.Statistics.Server.Report.Telemetry.Performance
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using NHibernate.Criterion;
    using LORVIVIO.Base.Logging;
    using LORVIVIO.Statistics.Common.Config;
    using LORVIVIO.Statistics.Common.Model.Telemetry.Performance;
    using LORVIVIO.Statistics.Common.Report;
    using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
    using LORVIVIO.Statistics.Common.Vertica.Report;
    using LORVIVIO.Statistics.Domain.Entities.GameAssets;
    using LORVIVIO.Statistics.Domain.Entities.Memory;
    using LORVIVIO.Statistics.Server.Repository;

    /// <summary>
    /// Runs the &quot;Memory Usage&quot; report off the vertica database.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class VerticaMemoryUsageReport : VerticaPerformanceReportBase<List<MemoryUsageStat>>
    {
        #region Constants

        /// <summary>
        /// The friendly name for this report.
        /// </summary>
        private const string c_name = "VerticaMemoryUsage";

        #endregion Constants

        #region Constructor

        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="VerticaMemoryUsageReport"/> class.
        /// </summary>
        public VerticaMemoryUsageReport()
            : base(VerticaMemoryUsageReport.c_name)
        {
        }

        #endregion Constructor

        /// <summary>
        /// The main method of the report. This generates the reports.
        /// </summary>
        /// <param name="locator">
        /// A repository locator object that can be used to get a connection
        /// to the data store.
        /// </param>
        /// <param name="log">
        /// A valid (non-null) object which implements the <see cref="ILog"/>
        /// interface.
        /// </param>
        /// <param name="server">
        /// The server that should be used to create the connection to vertica.
        /// </param>
        /// <returns>
        /// A collection newly created report object.
        /// </returns>
        protected override List<MemoryUsageStat> Generate(
            IRepositoryLocator locator, ILog log, IServer server)
        {
            // The parameters are built the same way as in the memory stores report, from the
            // selected build, platform and configuration.
            PerformanceParams args = new PerformanceParams();
            args.Build = VerticaMemoryUsageReport.ConvertBuildIdentifierToVersion(BuildIdentifier);
            args.Platform = VerticaMemoryUsageReport.ConvertPlatformToTELLAVOPlatform(Platform);
            args.BuildConfig = this.BuildConfig;
            List<MemoryUsageStat> results;
            using (LORVIVIO.Statistics.Client.Vertica.Client.ReportClient client = new LORVIVIO.Statistics.Client.Vertica.Client.ReportClient(server.VerticaServer))
            {
                results = (List<MemoryUsageStat>)client.RunReport(ReportNames.MemoryUsageReport, args);
            }

            // When Vertica returns null, the heap and mission tables are never loaded.
            if (results != null)
            {
                DetachedCriteria memoryHeapCriteria = DetachedCriteria.For<MemoryHeap>();
                DetachedCriteria missionCriteria = DetachedCriteria.For<Mission>();
                IList<MemoryHeap> heaps = locator.FindAll<MemoryHeap>(memoryHeapCriteria);
                IList<Mission> missions = locator.FindAll<Mission>(missionCriteria);
                // Heap identifiers must be unique, or ToDictionary throws.
                IDictionary<string, string> heapLookup = heaps.ToDictionary(item => item.Identifier, item => item.Name);
                // Grouping first keeps only the first mission for each identifier, so duplicate
                // identifiers do not make ToDictionary throw.
                IDictionary<string, string> missionNameLookup = missions
                    .GroupBy(item => item.Identifier)
                    .Select(item => item.First())
                    .ToDictionary(item => item.Identifier, item => item.Name);
                // Missions are also indexed by their alternative identifier, because the usage
                // data may carry either form.
                IDictionary<string, string> missionAltLookup = missions
                    .GroupBy(item => item.AltIdentifier)
                    .Select(item => item.First())
                    .ToDictionary(item => item.AltIdentifier, item => item.Name);
                foreach (MemoryUsageStat result in results)
                {
                    // Heap and mission names are resolved separately, so a miss on one still lets
                    // the other be replaced.
                    if (heapLookup.ContainsKey(result.ResourceName))
                    {
                        result.ResourceName = heapLookup[result.ResourceName];
                    }
                    else
                    {
                        log.Warning("Unknown memory heap hash encountered in data returned from Vertica. Hash: {0}", result.ResourceName);
                    }

                    // The primary identifier is tried before the alternative one; a value found in
                    // both maps takes the primary name.
                    if (missionNameLookup.ContainsKey(result.MissionName))
                    {
                        result.MissionName = missionNameLookup[result.MissionName];
                    }
                    else if (missionAltLookup.ContainsKey(result.MissionName))
                    {
                        result.MissionName = missionAltLookup[result.MissionName];
                    }
                    else
                    {
                        // A miss leaves the hashed value in place, and only a warning is logged.
                        log.Warning("Unknown mission name encountered in data returned from Vertica. Hash: {0}", result.MissionName);
                    }
                }
            }

            return results;
        }
    } // LORVIVIO.Statistics.Server.Report.Telemetry.Performance.VerticaMemoryUsageReport {Class}
} // LORVIVIO.Statistics.Server.Report.Telemetry.Performance {Namespace}
