using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using TELLAVO = LORVIVIO.TELLAVO;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Security.Cryptography;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Online
{

    /// <summary>
    /// Exported through MEF. Returns free-mode match stats, filtered by mission category, creation
    /// date, published state, creator handles and creator groups. Mini-game variants get their
    /// names and start positions filled in.
    /// </summary>
    [Export(typeof(Common.Report.IStatsReport))]
    internal class VerticaFreemodeMatchReport : VerticaTelemetryReportBase<List<FreemodeMatchTypeStat>>, IUGCMissionReport
    {
        #region Constants

        /// <summary>
        /// Constant string containing the name of this statistics report.
        /// </summary>
        private const String c_name = "VerticaFreemodeMatches";

        #endregion // Constants
        
        #region Properties

        /// <summary>
        /// Passed straight to the report parameters, with no range check here.
        /// </summary>
        [ReportParameter(Required = true)]
        public UInt32 MaxVariants { get; set; }

        /// <summary>
        /// Gets or sets the list of mission category names to filter the returned
        /// stats by.
        /// </summary>
        [ReportParameter]
        public List<String> MissionCategoryNames
        {
            get;
            set;
        }

        /// <summary>
        /// The mission categories to filter the returned statistics by.
        /// </summary>
        public IList<FreemodeMissionCategory> MissionCategories
        {
            get
            {
                IList<FreemodeMissionCategory> categories = new List<FreemodeMissionCategory>();
                FreemodeMissionCategory category;
                // Names that do not parse are skipped silently, and the parse is case-sensitive. A
                // null list throws.
                foreach (String name in MissionCategoryNames)
                {
                    if (Enum.TryParse(name, out category))
                    {
                        categories.Add(category);
                    }
                }
                return categories;
            }
        }
        
        /// <summary>
        /// Gets or sets the optional start of the mission create timestamp range to restrict
        /// the returned stats by.
        /// </summary>
        [ReportParameter]
        public DateTime? MissionCreatedStart { get; set; }

        /// <summary>
        /// Gets or sets the optional end of the mission create timestamp range to restrict
        /// the returned stats by.
        /// </summary>
        [ReportParameter]
        public DateTime? MissionCreatedEnd { get; set; }

        /// <summary>
        /// R-Card handles for the creators of missions to limit the report to.
        /// Lack of handles imply no restrictions.
        /// </summary>
        [ReportParameter]
        public List<Tuple<String, String>> MissionCreatorGamerHandlePlatformPairs
        {
            get;
            set;
        }

        /// <summary>
        /// This list contains the ids of the social clubs to select which contain the gamers
        /// we want to filter the data by. Lack of ids imply no restrictions.
        /// </summary>
        [ReportParameter]
        public List<String> MissionCreatorGamerGroups
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets a flag indicating whether the results from the query should be limited
        /// to only published missions.
        /// </summary>
        [ReportParameter]
        public Boolean? MissionPublishedOnly { get; set; }

        /// <summary>
        /// Gets or sets the list of race content id's that is used for tutorials.
        /// </summary>
        [ReportParameter(Required = true)]
        public List<String> TutorialRaceRootContentIds { get; set; }

        /// <summary>
        /// Gets or sets the list of race content id's for the mission tutorials.
        /// </summary>
        [ReportParameter(Required = true)]
        public List<String> TutorialMissionRootContentIds { get; set; }

        /// <summary>
        /// Gets or sets the list of race content id's for the LTS (showdown) mission tutorials.
        /// </summary>
        [ReportParameter(Required = true)]
        public List<String> TutorialLTSMissionRootContentIds { get; set; }
        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Default constructor used by MEF to instantiate an instance of this class.
        /// </summary>
        public VerticaFreemodeMatchReport()
            : base(c_name)
        {
        }

        #endregion // Constructor

        #region Private Methods

        protected override List<FreemodeMatchTypeStat> Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            FreemodeMatchParams param = new FreemodeMatchParams();
            param.MaxVariants = MaxVariants;
            param.MissionCategories = MissionCategories;
            param.MissionCreatedStart = MissionCreatedStart;
            param.MissionCreatedEnd = MissionCreatedEnd;
            param.MissionPublishedOnly = MissionPublishedOnly;
            param.TutorialRaceRootContentIds = TutorialRaceRootContentIds;
            param.TutorialMissionRootContentIds = TutorialMissionRootContentIds;
            param.TutorialLTSMissionRootContentIds = TutorialLTSMissionRootContentIds;

            // Convert the player restrictions into a series of gamer/platform pairs
            ISet<Tuple<String, TELLAVO::TELLAVOPlatform>> pairs = new HashSet<Tuple<String, TELLAVO::TELLAVOPlatform>>();
            // The creator handle and group lists must not be null, because Any() throws on null.
            // An empty list adds no restriction.
            if (MissionCreatorGamerHandlePlatformPairs.Any())
            {
                // The set drops duplicates, so a creator named directly and also through a group
                // is sent only once.
                pairs.AddRange(ConvertGamerPlatformTuples(MissionCreatorGamerHandlePlatformPairs));
            }

            if (MissionCreatorGamerGroups.Any())
            {
                pairs.AddRange(ConvertGamerGroups(locator, MissionCreatorGamerGroups));
            }
            // An empty pair list means no creator restriction.
            param.MissionCreatorGamerHandlePlatformPairs = pairs.ToList();

            // The defaults are applied after the filters, so they must not write over the fields
            // set above.
            SetDefaultParams(locator, param);

            List<FreemodeMatchTypeStat> results;
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                results = (List<FreemodeMatchTypeStat>)client.RunReport(ReportNames.FreemodeMatchesReport, param);
            }

            // Names are filled in after the client is disposed. The Vertica data is already loaded
            // at this point.
            ResolveMiniGameData(locator, log, results);
            return results;
        }

        private void ResolveMiniGameData(IRepositoryLocator locator, ILog log, List<FreemodeMatchTypeStat> results)
        {
            // The asset lookup is built only when at least one mini-game row exists. The Where
            // query is deferred and is evaluated again by the foreach.
            IEnumerable<FreemodeMatchTypeStat> miniGameStats = results.Where(item => MatchTypeUtils.IsMiniGame(item.MatchType));
            if (miniGameStats.Any())
            {
                IGameAssetRepository<MiniGameVariant> repository = (IGameAssetRepository<MiniGameVariant>)locator.GetRepository<MiniGameVariant>();
                IDictionary<UInt32, MiniGameVariant> lookup = repository.CreateAssetLookup();

                UInt32 hash;
                MiniGameVariant variant;
                // Only variants that really are FreemodeMiniGameStat get names. Other variant
                // types are skipped.
                foreach (FreemodeMiniGameStat stat in miniGameStats.SelectMany(item => item.Variants).OfType<FreemodeMiniGameStat>())
                {
                    // Assets are keyed by the one-at-a-time hash of the identifier string, so the
                    // identifier is hashed the same way before the lookup.
                    hash = OneAtATime.ComputeHash(stat.Identifier);
                    if (lookup.TryGetValue(hash, out variant))
                    {
                        stat.Name = variant.FriendlyName;
                        stat.StartCoordinates = new LORVIVIO.Base.Math.Vector3f(variant.X, variant.Y, variant.Z);
                    }
                    else
                    {
                        // The variant keeps no name and no start position.
                        log.Warning("Unknown mini-game encountered in data returned from Vertica. Idnetifier: {0}", stat.Identifier);
                    }
                }
            }
        }
        #endregion // Private Methods
    } // VerticaFreemodeMatchReport
} // LORVIVIO.Statistics.Server.Report.Telemetry.Online
