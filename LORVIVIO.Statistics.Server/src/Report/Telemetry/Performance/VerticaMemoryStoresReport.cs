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
    /// Runs the &quot;Memory Stores&quot; report off the vertica database.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class VerticaMemoryStoresReport : VerticaPerformanceReportBase<List<MemoryStoreStat>>
    {
        #region Constants

        /// <summary>
        /// The friendly name for this report.
        /// </summary>
        private const string c_name = "VerticaMemoryStores";

        #endregion Constants

        #region Constructor

        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="VerticaMemoryStoresReport"/> class.
        /// </summary>
        public VerticaMemoryStoresReport()
            : base(VerticaMemoryStoresReport.c_name)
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
        protected override List<MemoryStoreStat> Generate(
            IRepositoryLocator locator, ILog log, IServer server)
        {
            // The parameters are built from the base class's build, platform and configuration, so
            // the report runs for exactly the build the caller selected.
            PerformanceParams args = new PerformanceParams();
            args.Build = VerticaMemoryStoresReport.ConvertBuildIdentifierToVersion(BuildIdentifier);
            args.Platform = VerticaMemoryStoresReport.ConvertPlatformToTELLAVOPlatform(Platform);
            args.BuildConfig = this.BuildConfig;
            List<MemoryStoreStat> results;
            // The client is disposed as soon as the report returns, so the Vertica connection is
            // not held open while names are resolved against the asset database.
            using (LORVIVIO.Statistics.Client.Vertica.Client.ReportClient client = new LORVIVIO.Statistics.Client.Vertica.Client.ReportClient(server.VerticaServer))
            {
                // The result is cast to a list of stats; a different result type from the client
                // would throw here.
                results = (List<MemoryStoreStat>)client.RunReport(ReportNames.MemoryStoresReport, args);
            }

            // A null result is passed back unchanged, and the asset database is not queried in
            // that case.
            if (results != null)
            {
                DetachedCriteria memoryStoreCriteria = DetachedCriteria.For<MemoryStore>();
                IList<MemoryStore> stores = locator.FindAll<MemoryStore>(memoryStoreCriteria);
                // ToDictionary throws if two stores share an identifier, unlike the mission
                // lookups in the other reports, which keep the first of each duplicate.
                IDictionary<string, string> storeLookup = stores.ToDictionary(item => item.Identifier, item => item.Name);
                foreach (MemoryStoreStat result in results)
                {
                    // A hash with no matching store keeps its hashed value and is logged, so one
                    // unknown store never fails the whole report.
                    if (storeLookup.ContainsKey(result.StoreName))
                    {
                        result.StoreName = storeLookup[result.StoreName];
                    }
                    else
                    {
                        log.Warning("Unknown memory store hash encountered in data returned from Vertica. Hash: {0}", result.StoreName);
                    }
                }
            }

            return results;
        }
    } // VerticaMemoryStoresReport
} // LORVIVIO.Statistics.Server.Report.Telemetry.Performance
