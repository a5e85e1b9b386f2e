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
    using LORVIVIO.Statistics.Server.Repository;

    /// <summary>
    /// Runs the &quot;Mission Performance&quot; report off the vertica database.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class VerticaMissionPerformanceReport : VerticaPerformanceReportBase<List<MissionPerformance>>
    {
        #region Constants

        /// <summary>
        /// The friendly name for this report.
        /// </summary>
        private const string c_name = "VerticaMissionPerformance";

        #endregion Constants

        #region Properties

        /// <summary>
        /// Gets or sets the lower percentile used to specify which missions
        /// to include (expressed 0 - 100).
        /// </summary>
        [ReportParameter(Required = true)]
        public uint LowerPercentileClamp { get; set; }

        /// <summary>
        /// Gets or sets the upper percentile used to specify which missions
        /// to include (expressed 0 - 100).
        /// </summary>
        [ReportParameter(Required = true)]
        public uint UpperPercentileClamp { get; set; }

        /// <summary>
        /// Gets or sets the start hour used to specify the time range of sessions
        /// that should be included.
        /// </summary>
        [ReportParameter(Required = true)]
        public uint StartHour { get; set; }

        /// <summary>
        /// Gets or sets the end hour used to specify the time range of sessions
        /// that should be included
        /// </summary>
        [ReportParameter(Required = true)]
        public uint EndHour { get; set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="VerticaMissionPerformanceReport"/> class.
        /// </summary>
        public VerticaMissionPerformanceReport()
            : base(VerticaMissionPerformanceReport.c_name)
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
        protected override List<MissionPerformance> Generate(
            IRepositoryLocator locator, ILog log, IServer server)
        {
            // Besides build, platform and configuration, this report passes percentile clamps and
            // an hour range for Vertica to filter on.
            MissionPerformanceParams args = new MissionPerformanceParams();
            args.Build = VerticaMissionPerformanceReport.ConvertBuildIdentifierToVersion(BuildIdentifier);
            args.Platform = VerticaMissionPerformanceReport.ConvertPlatformToTELLAVOPlatform(Platform);
            args.BuildConfig = this.BuildConfig;
            args.LowerPercentileClamp = this.LowerPercentileClamp;
            args.UpperPercentileClamp = this.UpperPercentileClamp;
            args.StartHour = this.StartHour;
            args.EndHour = this.EndHour;
            List<MissionPerformance> results;
            using (LORVIVIO.Statistics.Client.Vertica.Client.ReportClient client = new LORVIVIO.Statistics.Client.Vertica.Client.ReportClient(server.VerticaServer))
            {
                results = (List<MissionPerformance>)client.RunReport(ReportNames.MissionPerformanceReport, args);
            }

            if (results != null)
            {
                // Only missions flagged InBugstar are loaded, so results for other missions stay
                // unnamed.
                DetachedCriteria criteria = DetachedCriteria.For<Mission>()
                    .Add(Restrictions.Eq("InBugstar", true));
                IList<Mission> missions = locator.FindAll<Mission>(criteria);
                IDictionary<string, string> missionNameLookup = missions
                    .GroupBy(item => item.Identifier)
                    .Select(item => item.First())
                    .ToDictionary(item => item.Identifier, item => item.Name);
                IDictionary<string, string> missionAltLookup = missions
                    .GroupBy(item => item.AltIdentifier)
                    .Select(item => item.First())
                    .ToDictionary(item => item.AltIdentifier, item => item.Name);
                // The id map is used only to resolve each checkpoint's owning mission to a name.
                IDictionary<long, string> missionIdLookup = missions
                    .GroupBy(item => item.Id)
                    .Select(item => item.First())
                    .ToDictionary(item => item.Id, item => item.Name);

                // Checkpoints are keyed by resolved mission name plus index, because the Vertica
                // data identifies a checkpoint only by its index within a mission.
                IDictionary<Tuple<string, uint?>, string> checkpointNames =
                    new Dictionary<Tuple<string, uint?>, string>();
                DetachedCriteria checkpointCriteria = DetachedCriteria.For<MissionCheckpoint>()
                    .Add(Restrictions.Eq("InBugstar", true));
                IEnumerable<MissionCheckpoint> checkpoints =
                    locator.FindAll<MissionCheckpoint>(checkpointCriteria);
                foreach (MissionCheckpoint checkpoint in checkpoints)
                {
                    // A checkpoint whose mission is not among the InBugstar missions is skipped
                    // with a warning.
                    if (missionIdLookup.ContainsKey(checkpoint.Mission.Id))
                    {
                        string missionName = missionIdLookup[checkpoint.Mission.Id];
                        Tuple<string, uint?> key =
                            new Tuple<string, uint?>(missionName, checkpoint.Index);
                        // On a duplicate mission name and index, the first checkpoint name stays
                        // and the later one is logged, so the order of rows decides which name
                        // wins.
                        if (checkpointNames.ContainsKey(key))
                        {
                            log.Warning("Checkpoint name lookup key already exists. It cannot be added. Key = (missionName = {0} cp index = {1}) (existing cp name = {2} new cp name = {3})", key.Item1, key.Item2, checkpointNames[key], checkpoint.Name);
                        }
                        else
                        {
                            checkpointNames.Add(key, checkpoint.Name);
                        }
                    }
                    else
                    {
                        log.Warning("Unknown mission referenced by a checkpoint in data returned from Vertica. Checkpoint Name: {0} Mission Name: {1} Id: {2}", checkpoint.Name, checkpoint.Mission.Name, checkpoint.Mission.Id);
                    }
                }

                foreach (MissionPerformance result in results)
                {
                    // Vertica returns missions by name here, so the name is hashed with a zero
                    // seed into the same string form as the stored identifiers before lookup.
                    string hash = LORVIVIO.ManagedRage.StringHashUtil.atStringHash(result.MissionName, 0).ToString();
                    if (missionNameLookup.ContainsKey(hash))
                    {
                        result.MissionName = missionNameLookup[hash];
                    }
                    else if (missionAltLookup.ContainsKey(hash))
                    {
                        result.MissionName = missionAltLookup[hash];
                    }
                    else
                    {
                        log.Warning("Unknown mission name encountered in data returned from Vertica. Name: {0}", result.MissionName);
                    }

                    // Checkpoint lookup uses the mission name after replacement; if the mission
                    // was unknown, the hashed-from text is used and no checkpoint key will match.
                    foreach (MissionCheckpointPerformance performance in result.CheckpointPerformances)
                    {
                        uint index;
                        // Checkpoint names arrive as index numbers in text; anything that is not a
                        // uint is logged and left as it is.
                        if (uint.TryParse(performance.CheckpointName, out index))
                        {
                            Tuple<string, uint?> key =
                                new Tuple<string, uint?>(result.MissionName, index);
                            if (checkpointNames.ContainsKey(key))
                            {
                                performance.CheckpointName = checkpointNames[key];
                            }
                            else
                            {
                                log.Warning("Unknown mission checkpoint name encountered in data returned from Vertica. Name: {0} in mission {1}", performance.CheckpointName, result.MissionName);
                            }
                        }
                        else
                        {
                            log.Warning("Checkpoint returned by Vertica should be an unsigned integer : {0}", performance.CheckpointName);
                        }
                    }
                }
            }

            return results;
        }
    } // LORVIVIO.Statistics.Server.Report.Telemetry.Performance.VerticaMissionPerformanceReport {Class}
} // LORVIVIO.Statistics.Server.Report.Telemetry.Performance namespace
