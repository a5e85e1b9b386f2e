/*
 * Fetches per-user mini-game medal statistics from Vertica. Generate first fills the shared user
 * and date parameters through SetDefaultParams. It then reads PlaythroughUser rows that have both
 * a gamer handle and a leaderboard version, and keeps the highest version for each handle. Each
 * requested handle/platform pair with a known version gets that version attached. The report runs
 * through a ReportClient that is disposed once it returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NHibernate.Criterion;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.Leaderboard;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Domain.Entities.Playthrough;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Server.Report.Leaderboard
{
    [Export(typeof(IStatsReport))]
    class VerticaPerUserMiniGameMedalReport : VerticaPerUserReportBase<List<PerUserMiniGameMedalStats>>
    {
        #region Private Fields
        private const string c_name = "VerticaPerUserMiniGameMedals";
        #endregion

        #region Constructor(s)
        public VerticaPerUserMiniGameMedalReport()
            : base(c_name)
        {
        }
        #endregion

        #region StatsReportBase Method Overrides
        protected override List<PerUserMiniGameMedalStats> Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            PerUserLeaderboardParams parameters = new PerUserLeaderboardParams();
            // Must come first, because the loop below reads the GamerHandlePlatformPairs this call
            // fills in. It throws when neither handles nor groups were given.
            this.SetDefaultParams(locator, parameters);

            // Pull out the playthrough table 
            IList<PlaythroughUser> entries = locator.CreateCriteria<PlaythroughUser>(null)
                .Add(Restrictions.IsNotNull("GamerHandle"))
                .Add(Restrictions.IsNotNull("LeaderboardVersion"))
                .List<PlaythroughUser>();
            // Keyed on the gamer handle alone; a handle that has more than one playthrough row
            // takes the highest version recorded for it.
            IDictionary<String, uint?> leaderboardVersions = entries
                .GroupBy(item => item.GamerHandle)
                .ToDictionary(group => group.Key, group => group.Max(item => item.LeaderboardVersion));

            // Create a new dictionary based off this by detecting the platform from the parameters
            parameters.GamerHandleLeaderboardVersions = new Dictionary<Tuple<String, TELLAVOPlatform>, uint>();
            uint? version;
            // The same handle on two platforms gets the same version. For example, rows for "bob"
            // with versions 2 and 3 give both ("bob", one platform) and ("bob", another platform)
            // the value 3.
            foreach (Tuple<String, TELLAVOPlatform> pair in parameters.GamerHandlePlatformPairs)
            {
                // Pairs whose handle has no playthrough row are left out of the version map but
                // stay in GamerHandlePlatformPairs.
                if (leaderboardVersions.TryGetValue(pair.Item1, out version) && version.HasValue)
                {
                    parameters.GamerHandleLeaderboardVersions[pair] = version.Value;
                }
            }

            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                return (List<PerUserMiniGameMedalStats>)client.RunReport(ReportNames.PerUserMiniGameMedalsReport, parameters);
            }
        }
        #endregion

    } // VerticaPerUserMiniGameMedalReport
} // LORVIVIO.Statistics.Server.Report.Leaderboard
