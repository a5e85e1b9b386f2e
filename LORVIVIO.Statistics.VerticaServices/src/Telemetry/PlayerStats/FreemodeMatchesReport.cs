/*
 * Builds a freemode match statistics report from Vertica by composing SQL text and reading each
 * result row by column position. Generate first fetches one aggregate row per match type, then
 * attaches the most-played variants of each type, then adds type-specific breakdowns for race,
 * deathmatch, survival and mission, but only for types the aggregate returned. Every query unions
 * per-platform schemas for the platforms that pass ShouldQueryPlatform and applies filters from
 * the base class. Many queries also join the newest metadata version of each content id, chosen
 * with ROW_NUMBER over UpdatedDate descending. All methods share one open connection, and each
 * reader is read to its end and closed before the next command is created.
 */
namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Data;
    using System.Linq;
    using System.Text;
    using LORVIVIO.Base.Extensions;
    using LORVIVIO.Base.Math;
    using LORVIVIO.TELLAVO;
    using LORVIVIO.Statistics.Common;
    using LORVIVIO.Statistics.Common.Model.Telemetry;
    using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
    using LORVIVIO.Statistics.Common.Vertica.Report;
    using LORVIVIO.Statistics.VerticaServices.Util;
    using Vertica.Data.VerticaClient;

    /// <summary>
    /// Exported through MEF as an IVerticaReport, so a composition container can discover and
    /// create this report without a direct reference to the class.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class FreemodeMatchesReport :
        PlayerStatsReportBase<List<FreemodeMatchTypeStat>, FreemodeMatchParams>
    {
        #region Constants

        private const UInt32 c_ugcIdentifierLength = 22;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FreemodeMatchesReport"/> class.
        /// Sets the report name.
        /// </summary>
        public FreemodeMatchesReport()
            : base(ReportNames.FreemodeMatchesReport)
        {
        }

        /// <summary>
        /// Runs the queries in a fixed order on one connection. The per-match-type aggregate must
        /// come first, because AddVariants and every breakdown method attach their rows to the
        /// FreemodeMatchTypeStat objects it creates. A breakdown query runs only when the aggregate
        /// returned a row for its type. With an empty aggregate, no breakdown query runs, and
        /// AddVariants still runs its query but drops every row.
        /// </summary>
        protected override List<FreemodeMatchTypeStat> Generate(
            VerticaConnection conn, FreemodeMatchParams parameters)
        {
            // Produces one entry per match type found in telemetry. The list order follows the
            // rows returned by the grouped query, which has no ORDER BY.
            List<FreemodeMatchTypeStat> results = RetrieveMatchAggregatedData(conn, parameters);
            // Must follow the aggregate call: variant rows are routed into the Variants list of
            // the matching entry, and variants whose match type has no entry are discarded.
            AddVariants(conn, parameters, results);

            // Required additional processing per match type
            FreemodeMatchTypeStat raceData = results.FirstOrDefault(item => item.MatchType == MatchType.Race);
            if (null != raceData)
            {
                // Race gets two breakdowns. Mission, further down, reuses the same sub-type query
                // with a different match type and name converter.
                AddRaceGroupingData(conn, parameters, raceData);
            }

            FreemodeMatchTypeStat deathmatchData =
                results.FirstOrDefault(item => item.MatchType == MatchType.Deathmatch);
            if (null != deathmatchData)
            {
                AddDeathmatchGroupingData(conn, parameters, deathmatchData);
            }

            FreemodeMatchTypeStat survivalData =
                results.FirstOrDefault(item => item.MatchType == MatchType.Survival);
            if (null != survivalData)
            {
                AddSurvivalGroupingData(conn, parameters, survivalData);
            }

            FreemodeMatchTypeStat missionData =
                results.FirstOrDefault(item => item.MatchType == MatchType.Mission);
            if (null != missionData)
            {
                AddMissionGroupingData(conn, parameters, missionData);
            }

            return results;
        }

        #region Core Data Methods

        /// <summary>
        /// Runs the query from CreateMatchAggregatedDataQuery and maps each row by position, so the
        /// reads below must stay in step with the outer SELECT order: MatchType, TimeSpentPlaying,
        /// TimesPlayed, UniquePlayers, TotalPlayers, TotalXP. Rows are read eagerly into a list,
        /// and the reader and command are closed before returning, so the connection is free for
        /// the next query.
        /// </summary>
        private List<FreemodeMatchTypeStat> RetrieveMatchAggregatedData(
            VerticaConnection conn, FreemodeMatchParams parameters)
        {
            // Create the command to retrieve the match data
            VerticaCommand command = conn.CreateCommand();
            command.CommandText = CreateMatchAggregatedDataQuery(parameters);
            command.Connection = conn;

            List<FreemodeMatchTypeStat> results = new List<FreemodeMatchTypeStat>();
            VerticaDataReader dr = command.ExecuteReader();
            while (dr.Read())
            {
                FreemodeMatchTypeStat stat = new FreemodeMatchTypeStat();
                // ConvertToMatchType turns the stored integer into the enum value that AddVariants
                // and the lookups in Generate use as the key.
                stat.MatchType = MatchTypeUtils.ConvertToMatchType(dr.GetInt32(0));
                
                // Only TimeSpentPlaying is null-checked; when it is NULL the stat keeps its
                // default value.
                if (dr[1] != DBNull.Value)
                {
                    stat.TimeSpentPlaying = dr.GetUInt64(1);
                }

                // The count columns are sums of per-platform COUNT results and are read without
                // null checks.
                stat.TimesPlayed = dr.GetUInt64(2);
                stat.UniqueGamers = dr.GetUInt64(3);
                stat.TotalGamers = dr.GetUInt64(4);
                stat.TotalXP = dr.GetDecimal(5);
                results.Add(stat);
            }

            dr.Close();
            command.Dispose();
            return results;
        }

        /// <summary>
        /// Builds a two-level query. The inner level is repeated for each queried platform, joined
        /// with UNION ALL, and groups that platform's job telemetry by match type. The outer level
        /// sums those per-platform rows by match type. Because counts are summed across platforms,
        /// an account seen on two platforms counts once per platform in UniquePlayers: 3 distinct
        /// accounts on one platform and 4 on another give 7.
        /// </summary>
        private string CreateMatchAggregatedDataQuery(FreemodeMatchParams parameters)
        {
            // Get a list of all tutorial playlists
            IEnumerable<String> tutorialContentIds =
                parameters.TutorialRaceRootContentIds.Union(parameters.TutorialMissionRootContentIds)
                .Union(parameters.TutorialLTSMissionRootContentIds)
                .Select(id => EscapeSqlLiteral(id));

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("MatchType, ");
            sb.Append("SUM(TimeSpentPlaying) AS TimeSpentPlaying, ");
            sb.Append("SUM(TimesPlayed) AS TimesPlayed, ");
            sb.Append("SUM(UniquePlayers) AS UniquePlayers, ");
            sb.Append("SUM(TotalPlayers) AS TotalPlayers, ");
            sb.Append("SUM(TotalXP) AS TotalXP ");

            // Union all the platforms together to get the entire telemetry set.
            sb.Append("FROM (");
            // Tracks whether UNION ALL is needed. It is written before every platform block except
            // the first, so two platforms give SELECT ... UNION ALL SELECT ....
            bool firstPlatform = true;
            foreach (TELLAVOPlatform platform in
                parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!firstPlatform)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    firstPlatform = false;
                }

                // Each platform has its own schema holding job and header tables of the same
                // names; only the schema name differs between union branches.
                String platformSchemaName = Conversion.PlatformToSchema(platform);

                sb.Append("SELECT ");
                sb.Append("MatchEnded.MatchType, ");
                sb.Append("SUM(MatchEnded.TimeSpentPlaying) AS TimeSpentPlaying, ");
                // TimesPlayed counts distinct match ids from the header, while TotalPlayers counts
                // every joined row. With one match of 4 players and another of 2, the type gets
                // TimesPlayed 2, TotalPlayers 6 and UniquePlayers of at most 6.
                sb.Append("COUNT(DISTINCT(MatchEnded.MatchId)) AS TimesPlayed, ");
                sb.Append("COUNT(DISTINCT(MatchEnded.AccountId)) AS UniquePlayers, ");
                sb.Append("COUNT(MatchEnded.AccountId) AS TotalPlayers, ");
                sb.Append("SUM(XP) AS TotalXP ");

                // Add the inner query to get the required data from this platform.
                sb.Append("FROM ( ");
                sb.Append("SELECT ");
                sb.Append("job.MatchType AS MatchType, ");
                // A NULL MatchDuration counts as 0 before the division by 1000, so rows without a
                // duration still count as plays but add no time; a duration of 120000 contributes
                // 120.
                sb.Append("IFNULL(job.MatchDuration, 0)/1000 AS TimeSpentPlaying, ");
                sb.Append("job.PublicContentId AS UGCId, ");
                sb.Append("job.XP AS XP, ");
                sb.Append("h.AccountId AS AccountId, ");
                sb.Append("h.mid AS MatchId ");
                // The schema name is formatted into both table names. The header row joined on
                // SubmissionId supplies the match id and account id for each job row.
                sb.AppendFormat("FROM {0}.Telemetry_Gta5_JOB job ", platformSchemaName);
                sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ", platformSchemaName);
                sb.Append("on h.SubmissionId=job.SubmissionId ");
                // Left join to the newest metadata row per content id. ROW_NUMBER ordered by
                // UpdatedDate descending gives 1 to exactly one row per PublicContentId, so the
                // join adds at most one row per job.
                sb.Append("LEFT JOIN ( ");
                sb.Append("SELECT PublicContentId, RootContentId, ");
                sb.Append("ROW_NUMBER() OVER(PARTITION BY PublicContentId ORDER BY UpdatedDate DESC) AS HistoryIndex ");
                sb.Append("FROM ugc.gta5mission_metadata ");
                sb.Append(") AS ugcm ON ugcm.HistoryIndex=1 AND ugcm.PublicContentId=job.PublicContentId ");
                // Passes extra filters to the base AddRestrictions: only match types below 100,
                // content not rooted in a tutorial, and a non-null content id. The explicit
                // RootContentId IS NULL test keeps jobs without metadata, because NULL NOT IN
                // (...) is never true and would otherwise drop them.
                this.AddRestrictions(sb, platform, parameters, "job", "job.MatchType < 100", 
                    string.Format("(ugcm.RootContentId IS NULL OR ugcm.RootContentId NOT IN ('{0}'))",
                        String.Join("', '", tutorialContentIds)),
                    "job.PublicContentId IS NOT NULL");
                sb.Append(") AS MatchEnded ");

                // The UGC join is added only when some mission filter is set. It is a left join
                // with an IS NULL escape, so matches whose content has no row in the UGC info
                // subquery are still counted, and only content that is found must meet every
                // mission filter. When this branch runs, GetUGCRestrictions yields at least one
                // condition, because each property tested by RequiresUGCJoin produces one, so the
                // parentheses are never empty.
                if (RequiresUGCJoin(parameters))
                {
                    sb.Append("LEFT JOIN ( ");
                    AddUGCInfoQuery(sb, parameters);
                    sb.Append(") AS UGCInfo ON MatchEnded.UGCId=UGCInfo.UGCIdentifier ");

                    sb.AppendFormat("WHERE UGCInfo.UGCIdentifier IS NULL OR ({0})", String.Join(" AND ", GetUGCRestrictions(parameters)));
                }

                // Grouping happens per platform inside the union, before the outer SUM merges
                // platforms.
                sb.Append("GROUP BY MatchEnded.MatchType ");
            }
            // The outer level merges the per-platform rows into one row per match type.
            sb.Append(") AS AllMatchTelemetry ");

            sb.Append("GROUP BY MatchType;");

            return sb.ToString();
        }

        /// <summary>
        /// True when any mission-metadata filter is set: categories, either creation bound, creator
        /// handles or the published flag. Query builders use it to decide whether to join UGC
        /// metadata and creator account data. It covers the same properties for which
        /// GetUGCRestrictions yields a condition.
        /// </summary>
        private bool RequiresUGCJoin(FreemodeMatchParams parameters)
        {
            if (parameters.MissionCategories.Any()
                || parameters.MissionCreatedStart.HasValue
                || parameters.MissionCreatedEnd.HasValue
                || parameters.MissionCreatorGamerHandlePlatformPairs.Any()
                || parameters.MissionPublishedOnly.HasValue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the variant query and appends each row to the Variants list of the stat with the
        /// same match type. ToDictionary throws if stats holds the same MatchType twice.
        /// </summary>
        private void AddVariants(
            VerticaConnection conn, FreemodeMatchParams parameters, List<FreemodeMatchTypeStat> stats)
        {
            IDictionary<MatchType, FreemodeMatchTypeStat> matchTypeMap = stats.ToDictionary(item => item.MatchType);

            // Create the command to retrieve the telemetry data for the variants
            VerticaCommand command = conn.CreateCommand();
            command.CommandText = CreateVariantDataQuery(parameters);
            command.Connection = conn;

            // Column positions follow the CreateVariantDataQuery SELECT: 0 MatchType, 1
            // UGCIdentifier, 2 to 7 the time and count columns, 8 to 19 the UGCInfo.* columns in
            // AddUGCInfoQuery order, 20 RatingAverage, 21 TotalXP and 22 the rank. Positions 8,
            // the joined identifier, and 19, ContentId, are not read.
            VerticaDataReader dr = command.ExecuteReader();
            while (dr.Read())
            {
                MatchType matchType = MatchTypeUtils.ConvertToMatchType(dr.GetInt32(0));
                // Rows whose match type is missing from the aggregate are skipped rather than
                // creating new entries.
                if (!matchTypeMap.ContainsKey(matchType))
                {
                    continue;
                }

                FreemodeMatchStatBase statBase;
                // Mini-game variants keep only an identifier and a fixed creator string. Every
                // other match type becomes a full summary built from the joined UGC metadata, in
                // which each metadata column is set only when non-null, so missing metadata leaves
                // the defaults.
                if (MatchTypeUtils.IsMiniGame(matchType))
                {
                    FreemodeMiniGameStat miniGameStat = new FreemodeMiniGameStat();
                    miniGameStat.Creator = "Example Studio";
                    miniGameStat.Identifier = dr.GetString(1);
                    statBase = miniGameStat;
                }
                else
                {
                    FreemodeMatchVariantSummary variantStat = new FreemodeMatchVariantSummary();
                    if (dr[1] != DBNull.Value)
                    {
                        variantStat.UGCIdentifier = dr.GetString(1);
                    }

                    if (dr[9] != DBNull.Value)
                    {
                        variantStat.Name = dr.GetString(9);
                    }

                    if (dr[10] != DBNull.Value)
                    {
                        variantStat.Description = dr.GetString(10);
                    }

                    if (dr[11] != DBNull.Value)
                    {
                        variantStat.Creator = dr.GetString(11);
                    }

                    if (dr[12] != DBNull.Value)
                    {
                        variantStat.CreatorPlatform = TELLAVOPlatformUtils.TELLAVOPlatformFromId(dr.GetInt32(12));
                    }

                    if (dr[13] != DBNull.Value)
                    {
                        variantStat.CreatedDate = dr.GetDateTime(13);
                    }

                    if (dr[14] != DBNull.Value)
                    {
                        variantStat.StartCoordinates.X = dr.GetFloat(14);
                    }

                    if (dr[15] != DBNull.Value)
                    {
                        variantStat.StartCoordinates.Y = dr.GetFloat(15);
                    }

                    if (dr[16] != DBNull.Value)
                    {
                        variantStat.StartCoordinates.Z = dr.GetFloat(16);
                    }

                    if (dr[17] != DBNull.Value)
                    {
                        variantStat.Category = (FreemodeMissionCategory)dr.GetInt32(17);
                    }

                    // Published means a PublishedDate exists, so a variant with no metadata row
                    // reads as unpublished.
                    variantStat.IsPublished = (dr[18] != DBNull.Value);
                    if (dr[20] != DBNull.Value)
                    {
                        variantStat.AverageRating = dr.GetFloat(20);
                    }

                    statBase = variantStat;
                }

                // Counters shared by both kinds of variant are filled after the branch; only the
                // two time columns are null-checked.
                if (dr[2] != DBNull.Value)
                {
                    statBase.TimeSpentPlaying = dr.GetUInt64(2);
                }

                if (dr[3] != DBNull.Value)
                {
                    statBase.TimeSpentPlayingToCompletion = dr.GetUInt64(3);
                }

                statBase.TimesPlayed = dr.GetUInt64(4);
                statBase.TimesPlayedToCompletion = dr.GetUInt64(5);
                statBase.UniqueGamers = dr.GetUInt64(6);
                statBase.TotalGamers = dr.GetUInt64(7);
                // TotalXP sits at position 21 because the SELECT lists UGCInfo.* and RatingAverage
                // before it.
                statBase.TotalXP = dr.GetDecimal(21);

                matchTypeMap[matchType].Variants.Add(statBase);
            }

            dr.Close();
            command.Dispose();
        }

        /// <summary>
        /// Ranks variants within each match type by TimesPlayed, highest first, and keeps ranks
        /// below MaxVariants. ROW_NUMBER starts at 1, so a MaxVariants of 10 keeps ranks 1 to 9,
        /// giving at most nine variants per type. Rows with equal TimesPlayed are ranked in no
        /// defined order.
        /// </summary>
        private string CreateVariantDataQuery(FreemodeMatchParams parameters)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT * ");
            sb.Append("FROM (");
            sb.Append("SELECT VariantInfo.MatchType, VariantInfo.UGCIdentifier, VariantInfo.TimeSpentPlaying, VariantInfo.TimeSpentPlayingToCompletion, ");
            sb.Append("VariantInfo.TimesPlayed, VariantInfo.TimesPlayedToCompletion, VariantInfo.UniquePlayers, VariantInfo.TotalPlayers, UGCInfo.*, ");
            sb.Append("RatingInfo.RatingAverage, VariantInfo.TotalXP, ");
            // Partitioned by MatchType, so the cap applies to each match type separately rather
            // than to the whole result.
            sb.Append("ROW_NUMBER() OVER(PARTITION BY MatchType ORDER BY TimesPlayed DESC) AS MatchTypeIndex ");

            sb.Append("FROM ( ");
            AddFreemodeMatchInfoQuery(sb, parameters);
            sb.Append(") AS VariantInfo ");

            // Metadata is left-joined, so variants without a UGC info row are still listed, with
            // NULL metadata columns.
            sb.Append("LEFT JOIN ( ");
            AddUGCInfoQuery(sb, parameters);
            sb.Append(") AS UGCInfo ON VariantInfo.UGCIdentifier=UGCInfo.UGCIdentifier ");

            // Attaches the newest rating row per ContentId using the same ROW_NUMBER pattern. The
            // join goes through UGCInfo.ContentId, so variants without metadata get no rating.
            sb.Append("LEFT JOIN ( ");
            sb.Append("SELECT RatingAverage, ContentId, ");
            sb.Append("ROW_NUMBER() OVER(PARTITION BY ContentId ORDER BY UpdatedDate DESC) AS HistoryIndex ");
            sb.Append("FROM ugc.gta5mission_StatsByContentId rating ");
            sb.Append(") AS RatingInfo ON RatingInfo.HistoryIndex=1 AND RatingInfo.ContentId=UGCInfo.ContentId ");

            // Mission filters are applied to the joined UGCInfo columns after the left join.
            // Category, creation-date and creator conditions are never true on NULL, so they drop
            // variants lacking metadata, while the unpublished condition, PublishedDate IS NULL,
            // keeps them.
            AddUGCRestrictions(sb, parameters, new String[0]);
            // Closes the derived table and applies the per-type limit. The rank filter must sit
            // outside because a window result cannot be filtered in the WHERE of the SELECT that
            // computes it.
            sb.Append(string.Format(") AllResults WHERE MatchTypeIndex < {0};", parameters.MaxVariants));
            return sb.ToString();
        }

        /// <summary>
        /// Appends a subquery giving one row per content id and match type, with times, play counts
        /// and XP summed across platforms. Each platform branch groups its own job rows and the
        /// outer GROUP BY merges the branches, so a content id played on two platforms ends up as
        /// one row whose distinct counts are the sum of each platform's distinct counts.
        /// </summary>
        private void AddFreemodeMatchInfoQuery(StringBuilder sb, FreemodeMatchParams parameters)
        {
            // Get a list of all tutorial playlists
            IEnumerable<String> tutorialContentIds = 
                parameters.TutorialRaceRootContentIds.Union(parameters.TutorialMissionRootContentIds)
                .Union(parameters.TutorialLTSMissionRootContentIds)
                .Select(id => EscapeSqlLiteral(id));

            sb.Append("SELECT ");
            sb.Append("UGCIdentifier, ");
            sb.Append("MatchType, ");
            sb.Append("SUM(TimeSpentPlaying) AS TimeSpentPlaying, ");
            sb.Append("SUM(TimeSpentPlayingToCompletion) AS TimeSpentPlayingToCompletion, ");
            sb.Append("SUM(TimesPlayed) AS TimesPlayed, ");
            sb.Append("SUM(TimesPlayedToCompletion) AS TimesPlayedToCompletion, ");
            sb.Append("SUM(UniquePlayers) AS UniquePlayers, ");
            sb.Append("SUM(TotalPlayers) AS TotalPlayers, ");
            sb.Append("SUM(XP) AS TotalXP ");
            sb.Append("FROM (");

            bool firstPlatform = true;
            foreach (TELLAVOPlatform platform in
                parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!firstPlatform)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    firstPlatform = false;
                }

                String platformSchemaName = Conversion.PlatformToSchema(platform);

                sb.Append("SELECT ");
                sb.Append("job.PublicContentId AS UGCIdentifier, ");
                sb.Append("job.MatchType AS MatchType, ");
                // Here durations are summed first and then divided, while the aggregate query
                // divides each row before summing.
                sb.Append("SUM(IFNULL(job.MatchDuration, 0))/1000 AS TimeSpentPlaying, ");
                // A NULL LeftInProgress counts as false, so only rows explicitly flagged as left
                // in progress are left out of completed time.
                sb.Append("SUM(CASE WHEN IFNULL(job.LeftInProgress, FALSE)=FALSE THEN IFNULL(job.MatchDuration, 0)/1000 ELSE 0 END) AS TimeSpentPlayingToCompletion, ");
                sb.Append("COUNT(DISTINCT(h.mid)) AS TimesPlayed, ");
                // NULLIF turns TRUE into NULL and COUNT skips NULLs, so this counts job rows whose
                // LeftInProgress is false or NULL: rows true, false and NULL give 2. It counts
                // rows, not distinct matches as TimesPlayed does.
                sb.Append("COUNT(NULLIF(IFNULL(job.LeftInProgress, FALSE), TRUE)) AS TimesPlayedToCompletion, ");
                sb.Append("COUNT(DISTINCT(h.AccountId)) AS UniquePlayers, ");
                sb.Append("COUNT(h.AccountId) AS TotalPlayers, ");
                sb.Append("SUM(job.XP) AS XP ");
                sb.AppendFormat("FROM {0}.Telemetry_Gta5_JOB job ", platformSchemaName);
                sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ", platformSchemaName);
                sb.Append("on h.SubmissionId=job.SubmissionId ");
                sb.Append("LEFT JOIN ( ");
                sb.Append("SELECT PublicContentId, RootContentId, ");
                sb.Append("ROW_NUMBER() OVER(PARTITION BY PublicContentId ORDER BY UpdatedDate DESC) AS HistoryIndex ");
                sb.Append("FROM ugc.gta5mission_metadata ");
                sb.Append(") AS ugcm ON ugcm.HistoryIndex=1 AND ugcm.PublicContentId=job.PublicContentId ");
                this.AddRestrictions(sb, platform, parameters, "job", "job.MatchType < 100", 
                    string.Format("(ugcm.RootContentId IS NULL OR ugcm.RootContentId NOT IN ('{0}'))",
                        String.Join("', '", tutorialContentIds)),
                    "job.PublicContentId IS NOT NULL");
                // Grouping by content id and match type means one content id used under two match
                // types yields two variant rows.
                sb.Append("GROUP BY job.PublicContentId, job.MatchType ");
            }
            sb.Append(") AS AllVariants ");
            sb.Append("GROUP BY AllVariants.UGCIdentifier, AllVariants.MatchType ");
        }

        /// <summary>
        /// Appends a subquery describing the newest metadata version of each content id, with its
        /// creator's user name. Column order is a contract: CreateVariantDataQuery selects
        /// UGCInfo.* and AddVariants reads columns 8 to 19 by position, so adding, removing or
        /// reordering columns here shifts those reads. The inner join drops content whose creator
        /// has no account row. The account side keeps its newest row per AccountId and PlatformId,
        /// ordered by LastUpdatedDate or, when that is null, CreatedDate.
        /// </summary>
        private void AddUGCInfoQuery(StringBuilder sb, FreemodeMatchParams parameters)
        {
            sb.AppendFormat("SELECT ");
            sb.AppendFormat("AllUGC.PublicContentId AS UGCIdentifier, ");
            sb.AppendFormat("AllUGC.ContentName AS UGCName, ");
            sb.AppendFormat("AllUGC.Description AS Description, ");
            // CreatorName is the column that GetUGCRestrictions matches against creator handles.
            sb.AppendFormat("AllPlayerAccounts.UserName AS CreatorName, ");
            sb.AppendFormat("AllUGC.PlatformId AS CreatorPlatform, ");
            sb.AppendFormat("AllUGC.CreatedDate AS CreatedDate, ");
            sb.AppendFormat("AllUGC.Data_Gen_StartX AS StartX, ");
            sb.AppendFormat("AllUGC.Data_Gen_StartY AS StartY, ");
            sb.AppendFormat("AllUGC.Data_Gen_StartZ AS StartZ, ");
            sb.AppendFormat("AllUGC.CategoryId AS Category, ");
            sb.AppendFormat("AllUGC.PublishedDate AS PublishedDate, ");
            sb.AppendFormat("AllUGC.ContentId ");

            sb.AppendFormat("FROM ( ");
            sb.AppendFormat("SELECT *, ROW_NUMBER() OVER(PARTITION BY PublicContentId ORDER BY UpdatedDate DESC) AS HistoryIndex ");
            sb.AppendFormat("FROM ugc.gta5mission_metadata ");
            sb.AppendFormat(") AS AllUGC ");

            sb.AppendFormat("INNER JOIN ");
            sb.AppendFormat("( ");
            sb.AppendFormat("SELECT UserId, UserName, ");
            sb.AppendFormat("ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY ISNULL(LastUpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
            sb.AppendFormat("FROM {0}.PlayerAccount ", Conversion.SocialClubSchema());
            sb.AppendFormat(") AllPlayerAccounts ON AllUGC.HistoryIndex=1 AND AllPlayerAccounts.HistoryIndex=1 AND AllUGC.UserId=AllPlayerAccounts.UserId ");
        }

        /// <summary>
        /// Writes one WHERE clause that joins the mission-filter conditions and the caller's extra
        /// conditions with AND. When both are empty nothing is written and the caller's next clause
        /// follows directly. The conditions name UGCInfo, so the caller must have that alias in
        /// scope.
        /// </summary>
        private void AddUGCRestrictions(StringBuilder sb, FreemodeMatchParams parameters, IEnumerable<String> additionalRestrictions)
        {
            IList<String> restrictionList = new List<String>();
            restrictionList.AddRange(GetUGCRestrictions(parameters));
            restrictionList.AddRange(additionalRestrictions);

            if (restrictionList.Any())
            {
                sb.Append(string.Format("WHERE {0} ", string.Join(" AND ", restrictionList)));
            }
        }

        /// <summary>
        /// Yields SQL conditions on the UGCInfo alias, one for each mission filter that is set, and
        /// nothing when none is set. As an iterator, it reads the parameters each time it is
        /// enumerated rather than when it is called.
        /// </summary>
        private IEnumerable<String> GetUGCRestrictions(FreemodeMatchParams parameters)
        {
            // Add different mission restrictions
            if (parameters.MissionCategories.Any())
            {
                yield return string.Format("UGCInfo.Category IN ({0})",
                    String.Join(", ", parameters.MissionCategories.Select(item => (int)item)));
            }

            // Both bounds give an inclusive BETWEEN and a single bound gives >= or <=. The "u"
            // format writes each value as yyyy-MM-dd HH:mm:ssZ inside the quotes.
            if (parameters.MissionCreatedStart.HasValue && parameters.MissionCreatedEnd.HasValue)
            {
                yield return string.Format("UGCInfo.CreatedDate BETWEEN '{0}' AND '{1}'",
                    parameters.MissionCreatedStart.Value.ToString("u"),
                    parameters.MissionCreatedEnd.Value.ToString("u"));
            }
            else if (parameters.MissionCreatedStart.HasValue)
            {
                yield return string.Format("UGCInfo.CreatedDate >= '{0}'",
                    parameters.MissionCreatedStart.Value.ToString("u"));
            }
            else if (parameters.MissionCreatedEnd.HasValue)
            {
                yield return string.Format("UGCInfo.CreatedDate <= '{0}'",
                    parameters.MissionCreatedEnd.Value.ToString("u"));
            }

            if (parameters.MissionPublishedOnly.HasValue)
            {
                // A true flag keeps only published content and false keeps only unpublished
                // content; a null flag adds nothing.
                yield return string.Format("UGCInfo.PublishedDate {0}",
                    parameters.MissionPublishedOnly.Value ? "IS NOT NULL" : "IS NULL");
            }

            if (parameters.MissionCreatorGamerHandlePlatformPairs.Any())
            {
                // Only the handle, Item1, of each creator pair is matched here. The platform part
                // of the pair is used only by the per-platform account branches in the deathmatch
                // and race-type queries.
                yield return string.Format("UGCInfo.CreatorName IN ('{0}')",
                    String.Join("', '", parameters.MissionCreatorGamerHandlePlatformPairs.Select(item => EscapeSqlLiteral(item.Item1))));
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can be placed inside a quoted SQL literal.
        /// </summary>
        private static String EscapeSqlLiteral(String value)
        {
            // Doubling quotes turns it's into it''s, which SQL reads back as it's inside a quoted
            // literal. A null value stays null.
            return (value == null ? null : value.Replace("'", "''"));
        }

        #endregion

        #region Race Specific

        /// <summary>
        /// Adds two breakdowns to the race entry in this order: by vehicle sub type through the
        /// shared race and mission query, then by race mode and rally flag.
        /// </summary>
        private void AddRaceGroupingData(VerticaConnection conn, FreemodeMatchParams parameters,
            FreemodeMatchTypeStat raceData)
        {
            // Build Race Type Breakdown (Sub Type)
            FreemodeMatchTypeBreakdown subTypeBreakdown = new FreemodeMatchTypeBreakdown();
            subTypeBreakdown.BreakdownName = "Vehicle Type";
            subTypeBreakdown.Items.AddRange(RetrieveRaceSubTypeAggregatedData(
                conn, parameters, MatchType.Race, Conversion.ConvertToRaceSubType));
            raceData.Breakdowns.Add(subTypeBreakdown);

            // Build Race Type Breakdown (Race Type, e.g Sprint, Point2Point, LapRoad, Duck etc)
            FreemodeMatchTypeBreakdown raceTypeBreakdown = new FreemodeMatchTypeBreakdown();
            raceTypeBreakdown.BreakdownName = "Race Type";
            raceTypeBreakdown.Items.AddRange(RetrieveRaceTypeAggregatedData(conn, parameters));
            raceData.Breakdowns.Add(raceTypeBreakdown);
        }

        #endregion

        #region Deathmatch Specific

        /// <summary>
        /// Adds the type breakdown first and the vehicle-type breakdown second; each query runs
        /// when AddRange enumerates its result.
        /// </summary>
        private void AddDeathmatchGroupingData(VerticaConnection conn, FreemodeMatchParams parameters,
            FreemodeMatchTypeStat deathmatchData)
        {
            // Build Deathmatch Type Breakdown (Sub Type)
            FreemodeMatchTypeBreakdown subTypeBreakdown = new FreemodeMatchTypeBreakdown();
            subTypeBreakdown.BreakdownName = "Type";
            subTypeBreakdown.Items.AddRange(RetrieveDeathmatchSubTypeAggregatedData(conn, parameters));
            deathmatchData.Breakdowns.Add(subTypeBreakdown);

            // Build Deathmatch Type Breakdown (Deathmatch Type, e.g. Vehicle Types like Land, Water, Air)
            FreemodeMatchTypeBreakdown deathmatchVehicleTypeBreakdown = new FreemodeMatchTypeBreakdown();
            deathmatchVehicleTypeBreakdown.BreakdownName = "Vehicle Type";
            deathmatchVehicleTypeBreakdown.Items.AddRange(RetrieveDeathmatchVehicleTypeAggregatedData(conn, parameters));
            deathmatchData.Breakdowns.Add(deathmatchVehicleTypeBreakdown);
        }

        #endregion

        #region Survival Specific

        /// <summary>
        /// Adds a single breakdown that counts how often each wave was the highest one reached.
        /// </summary>
        private void AddSurvivalGroupingData(VerticaConnection conn, FreemodeMatchParams parameters,
            FreemodeMatchTypeStat survivalData)
        {
            // Build Survival Wave Breakdown (Wave number reached, e.g Wave 10, Wave 5 etc)
            FreemodeMatchTypeBreakdown waveBreakdown = new FreemodeMatchTypeBreakdown();
            waveBreakdown.BreakdownName = "Max Wave Reached";
            waveBreakdown.Items.AddRange(RetrieveSurvivalWaveData(conn, parameters));
            survivalData.Breakdowns.Add(waveBreakdown);
        }

        #endregion

        #region Missions Specific

        /// <summary>
        /// Reuses the race sub-type query with MatchType.Mission and the mission converter, so
        /// mission sub types come from the same Data_Gen_SubType metadata column as race vehicle
        /// types.
        /// </summary>
        private void AddMissionGroupingData(VerticaConnection conn, FreemodeMatchParams parameters,
            FreemodeMatchTypeStat missionData)
        {
            // Build Mission Type Breakdown (Sub Type, e.g Deathmatch, Team Deathmatch, Race, Vehicle Deathmatch etc)
            FreemodeMatchTypeBreakdown subTypeBreakdown = new FreemodeMatchTypeBreakdown();
            subTypeBreakdown.BreakdownName = "Mission Type";
            subTypeBreakdown.Items.AddRange(RetrieveRaceSubTypeAggregatedData(
                conn, parameters, MatchType.Mission, Conversion.ConvertToMissionSubType));
            missionData.Breakdowns.Add(subTypeBreakdown);
        }

        #endregion

        #region Shared Race / Mission Methods

        /// <summary>
        /// Lazy iterator: the command is created and executed only when the caller enumerates, and
        /// the reader is closed only after the last row has been yielded. AddRange enumerates to
        /// the end, so the reader is closed before the next breakdown query starts. Column 0 is the
        /// raw sub type, turned into a display name by the supplied converter.
        /// </summary>
        private IEnumerable<FreemodeMatchTypeBreakdownItem> RetrieveRaceSubTypeAggregatedData(
            VerticaConnection conn, FreemodeMatchParams parameters, 
            MatchType matchType, Func<int, String> enumConversionFunc)
        {
            // Create the command to retrieve the data
            VerticaCommand command = conn.CreateCommand();
            command.CommandText = CreateMatchSubTypeAggregatedDataQuery(parameters, matchType);
            command.Connection = conn;

            VerticaDataReader dr = command.ExecuteReader();
            while (dr.Read())
            {
                FreemodeMatchTypeBreakdownItem stat = new FreemodeMatchTypeBreakdownItem();
                stat.Name = enumConversionFunc(dr.GetInt32(0));

                if (dr[1] != DBNull.Value)
                {
                    stat.TimeSpentPlaying = dr.GetUInt64(1);
                }

                stat.TimesPlayed = dr.GetUInt64(2);
                stat.UniqueGamers = dr.GetUInt64(3);
                stat.TotalGamers = dr.GetUInt64(4);
                yield return stat;
            }

            dr.Close();
            command.Dispose();
        }

        /// <summary>
        /// Sums the telemetry of one match type per metadata sub type. Unlike the aggregate query,
        /// telemetry is inner-joined to metadata, so plays of content without a metadata row of
        /// this type are not counted. Distinct counts here are taken over the combined rows of all
        /// platforms rather than summed per platform.
        /// </summary>
        private string CreateMatchSubTypeAggregatedDataQuery(FreemodeMatchParams parameters, MatchType matchType)
        {
            // Get a list of all tutorial playlists
            IEnumerable<String> tutorialContentIds = 
                parameters.TutorialRaceRootContentIds.Union(parameters.TutorialMissionRootContentIds)
                .Union(parameters.TutorialLTSMissionRootContentIds)
                .Select(id => EscapeSqlLiteral(id));

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("UGCInfo.MatchSubType, ");
            sb.Append("SUM(AllMatchTelemetry.Duration) AS TimeSpentPlaying, ");
            sb.Append("COUNT(DISTINCT(AllMatchTelemetry.UniqueMatchId)) AS TimesPlayed, ");
            sb.Append("COUNT(DISTINCT(AllMatchTelemetry.AccountId)) AS UniquePlayers, ");
            sb.Append("COUNT(AllMatchTelemetry.AccountId) AS TotalPlayers ");

            // Union all the platforms together to get the entire telemetry set.
            sb.Append("FROM (");
            bool firstPlatform = true;
            foreach (TELLAVOPlatform platform in
                parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!firstPlatform)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    firstPlatform = false;
                }

                String platformSchemaName = Conversion.PlatformToSchema(platform);
                sb.Append("SELECT ");
                sb.Append("job.PublicContentId AS UGCIdentifier, ");
                sb.Append("IFNULL(job.MatchDuration, 0)/1000 AS Duration, ");
                sb.Append("h.mid AS UniqueMatchId, ");
                sb.Append("h.AccountId AS AccountId ");
                sb.AppendFormat("FROM {0}.Telemetry_Gta5_JOB job ", platformSchemaName);
                sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ", platformSchemaName);
                sb.Append("on h.SubmissionId=job.SubmissionId ");
                sb.Append("LEFT JOIN ( ");
                sb.Append("SELECT PublicContentId, RootContentId, ");
                sb.Append("ROW_NUMBER() OVER(PARTITION BY PublicContentId ORDER BY UpdatedDate DESC) AS HistoryIndex ");
                sb.Append("FROM ugc.gta5mission_metadata ");
                sb.Append(") AS ugcm ON ugcm.HistoryIndex=1 AND ugcm.PublicContentId=job.PublicContentId ");
                AddRestrictions(sb, platform, parameters, "job", string.Format("job.MatchType={0}", (int)matchType),
                    string.Format("(ugcm.RootContentId IS NULL OR ugcm.RootContentId NOT IN ('{0}'))",
                        String.Join("', '", tutorialContentIds)),
                    "job.PublicContentId IS NOT NULL");
            }
            sb.Append(") AS AllMatchTelemetry ");

            sb.Append("INNER JOIN ( ");
            sb.Append("SELECT ");
            sb.Append("AllUGC.PublicContentId AS UGCIdentifier, ");
            sb.Append("AllUGC.Data_Gen_SubType AS MatchSubType, ");

            // CreatorName is selected only together with the account join. GetUGCRestrictions
            // yields a CreatorName condition only when creator pairs exist, which also makes
            // RequiresUGCJoin true, so the column exists whenever a condition refers to it.
            if (RequiresUGCJoin(parameters))
            {
                sb.Append("AllPlayerAccounts.UserName AS CreatorName, ");
            }
            sb.Append("AllUGC.CreatedDate AS CreatedDate, ");
            sb.Append("AllUGC.CategoryId AS Category, ");
            sb.Append("AllUGC.PublishedDate AS PublishedDate ");

            sb.Append("FROM ( ");
            sb.Append("SELECT *, ROW_NUMBER() OVER(PARTITION BY PublicContentId ORDER BY UpdatedDate DESC) AS HistoryIndex ");
            sb.Append("FROM ugc.gta5mission_metadata ");
            // The type filter runs before ROW_NUMBER, so HistoryIndex 1 marks the newest version
            // among rows of this type, not the newest version overall.
            sb.Append(string.Format("WHERE Data_Gen_Type={0}", (int)matchType));
            sb.Append(") AS AllUGC ");

            // With the account join, the newest-version filter sits in its ON clause; without it,
            // a WHERE keeps only HistoryIndex 1.
            if (RequiresUGCJoin(parameters))
            {
                sb.AppendFormat("INNER JOIN ");
                sb.AppendFormat("( ");
                sb.AppendFormat("SELECT UserId, UserName, ");
                sb.AppendFormat("ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY ISNULL(LastUpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
                sb.AppendFormat("FROM {0}.PlayerAccount ", Conversion.SocialClubSchema());
                sb.AppendFormat(") AllPlayerAccounts ON AllUGC.HistoryIndex=1 AND AllPlayerAccounts.HistoryIndex=1 AND AllUGC.UserId=AllPlayerAccounts.UserId ");
            }
            else
            {
                sb.Append("WHERE AllUGC.HistoryIndex=1 ");
            }

            sb.Append(") AS UGCInfo ");
            sb.Append("ON AllMatchTelemetry.UGCIdentifier = UGCInfo.UGCIdentifier ");
            // Mission filters apply to the joined metadata columns before rows are grouped by sub
            // type.
            AddUGCRestrictions(sb, parameters, new String[0]);
            sb.Append("GROUP BY UGCInfo.MatchSubType;");

            return sb.ToString();
        }

        #endregion

        #region Deathmatch Specific

        /// <summary>
        /// Lazy iterator like the race sub-type reader. Column 0 is the computed Type value passed
        /// to ConvertToDeathmatchSubType.
        /// </summary>
        private IEnumerable<FreemodeMatchTypeBreakdownItem> RetrieveDeathmatchSubTypeAggregatedData(
            VerticaConnection conn, FreemodeMatchParams parameters)
        {
            // Create the command to retrieve the data
            VerticaCommand command = conn.CreateCommand();
            command.CommandText = CreateDeathmatchSubTypeAggregatedDataQuery(parameters);
            command.Connection = conn;

            VerticaDataReader dr = command.ExecuteReader();
            while (dr.Read())
            {
                FreemodeMatchTypeBreakdownItem stat = new FreemodeMatchTypeBreakdownItem();
                stat.Name = Conversion.ConvertToDeathmatchSubType(dr.GetInt32(0));

                if (dr[1] != DBNull.Value)
                {
                    stat.TimeSpentPlaying = dr.GetUInt64(1);
                }

                stat.TimesPlayed = dr.GetUInt64(2);
                stat.UniqueGamers = dr.GetUInt64(3);
                stat.TotalGamers = dr.GetUInt64(4);
                yield return stat;
            }

            dr.Close();
            command.Dispose();
        }

        /// <summary>
        /// Groups deathmatch telemetry by a derived type: a metadata sub type of 2 maps to 2, and
        /// any other row maps to its IsTeamDeathmatch flag as an integer, so false gives 0 and true
        /// gives 1. The same CASE expression appears in the SELECT and in the GROUP BY, and both
        /// must change together. This query joins no tutorial metadata, so tutorial content is not
        /// excluded.
        /// </summary>
        private string CreateDeathmatchSubTypeAggregatedDataQuery(FreemodeMatchParams parameters)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");

            sb.Append("CASE WHEN UGCInfo.MatchSubType=2 THEN 2 ELSE CAST(AllMatchTelemetry.IsTeamDeathmatch AS INTEGER) END AS Type, ");
            sb.Append("SUM(AllMatchTelemetry.Duration) AS TimeSpentPlaying, ");
            sb.Append("COUNT(DISTINCT(AllMatchTelemetry.UniqueMatchId)) AS TimesPlayed, ");
            sb.Append("COUNT(DISTINCT(AllMatchTelemetry.AccountId)) AS UniquePlayers, ");
            sb.Append("COUNT(AllMatchTelemetry.AccountId) AS TotalPlayers ");

            // Union all the platforms together to get the entire telemetry set.
            sb.Append("FROM (");
            bool firstPlatform = true;
            foreach (TELLAVOPlatform platform in
                parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!firstPlatform)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    firstPlatform = false;
                }

                String platformSchemaName = Conversion.PlatformToSchema(platform);
                sb.Append("SELECT ");
                sb.Append("job.PublicContentId AS UGCIdentifier, ");
                sb.Append("h.mid AS UniqueMatchId, ");
                sb.Append("h.AccountId AS AccountId, ");
                sb.Append("IFNULL(job.MatchDuration, 0)/1000 AS Duration, ");
                sb.Append("job.IsTeamDeathmatch ");
                sb.Append(string.Format("FROM {0}.Telemetry_Gta5_JOB job ", platformSchemaName));
                sb.Append(string.Format("INNER JOIN {0}.Telemetry_Gta5_header h ", platformSchemaName));
                sb.Append("on h.SubmissionId=job.SubmissionId ");
                AddRestrictions(sb, platform, parameters, "job",
                    string.Format("job.MatchType={0}", (int)MatchType.Deathmatch), "job.PublicContentId IS NOT NULL");
            }
            sb.Append(") AS AllMatchTelemetry ");

            sb.Append("INNER JOIN ( ");
            sb.Append("SELECT ");
            sb.Append("AllUGC.PublicContentId AS UGCIdentifier, ");
            sb.Append("AllUGC.Data_Gen_SubType AS MatchSubType, ");

            if (RequiresUGCJoin(parameters))
            {
                sb.Append("AllPlayerAccounts.UserName AS CreatorName, ");
            }
            sb.Append("AllUGC.CreatedDate AS CreatedDate, ");
            sb.Append("AllUGC.CategoryId AS Category, ");
            sb.Append("AllUGC.PublishedDate AS PublishedDate ");

            sb.Append("FROM ( ");
            sb.Append("SELECT *, ROW_NUMBER() OVER(PARTITION BY PublicContentId ORDER BY UpdatedDate DESC) AS HistoryIndex ");
            sb.Append("FROM ugc.gta5mission_metadata ");
            sb.Append(string.Format("WHERE Data_Gen_Type={0}", (int)MatchType.Deathmatch));
            sb.Append(") AS AllUGC ");

            // If we are adding the username restriction join to the player accounts
            if (RequiresUGCJoin(parameters))
            {
                // One branch per hard-coded TELLAVOPlatform value. Accounts on any other platform are
                // absent, so while this join is active, content whose creator has only such
                // accounts drops out. A branch gets a UserName filter only when some creator pair
                // names its platform. GROUP BY removes repeated UserId, UserName pairs within a
                // branch.
                sb.Append("INNER JOIN (");
                sb.Append("SELECT UserId, UserName FROM SocialClub.PlayerAccount ");
                sb.AppendFormat("WHERE PlatformId = {0} ", (int)TELLAVOPlatform.X360);
                if (parameters.MissionCreatorGamerHandlePlatformPairs.Any(item => item.Item2 == TELLAVOPlatform.X360))
                {
                    sb.Append(string.Format("AND UserName IN ('{0}')",
                        String.Join(
                        "', '", 
                        parameters.MissionCreatorGamerHandlePlatformPairs.Where(item => item.Item2 == TELLAVOPlatform.X360)
                            .Select(item => EscapeSqlLiteral(item.Item1)))));
                }
                sb.Append("GROUP BY UserId, UserName ");
                sb.Append("UNION ALL ");
                sb.Append("SELECT UserId, UserName FROM SocialClub.PlayerAccount ");
                sb.AppendFormat("WHERE PlatformId = {0} ", (int)TELLAVOPlatform.PS3);
                if (parameters.MissionCreatorGamerHandlePlatformPairs.Any(item => item.Item2 == TELLAVOPlatform.PS3))
                {
                    sb.Append(string.Format("AND UserName IN ('{0}')",
                        String.Join(
                        "', '", 
                        parameters.MissionCreatorGamerHandlePlatformPairs.Where(item => item.Item2 == TELLAVOPlatform.PS3)
                            .Select(item => EscapeSqlLiteral(item.Item1)))));
                }
                sb.Append("GROUP BY UserId, UserName ");
                sb.Append("UNION ALL ");
                sb.Append("SELECT UserId, UserName FROM SocialClub.PlayerAccount ");
                sb.AppendFormat("WHERE PlatformId = {0} ", (int)TELLAVOPlatform.PS4);
                if (parameters.MissionCreatorGamerHandlePlatformPairs.Any(item => item.Item2 == TELLAVOPlatform.PS4))
                {
                    sb.Append(string.Format("AND UserName IN ('{0}')",
                        String.Join(
                        "', '", 
                        parameters.MissionCreatorGamerHandlePlatformPairs.Where(item => item.Item2 == TELLAVOPlatform.PS4)
                            .Select(item => EscapeSqlLiteral(item.Item1)))));
                }
                sb.Append("GROUP BY UserId, UserName ");
                sb.Append(") AllPlayerAccounts ");
                // Only the content side carries a HistoryIndex condition here; the account
                // branches are not ranked by version.
                sb.Append("ON AllUGC.HistoryIndex=1 AND AllUGC.UserId=AllPlayerAccounts.UserId ");
            }
            else
            {
                sb.Append("WHERE AllUGC.HistoryIndex=1 ");
            }

            sb.Append(") AS UGCInfo ");
            sb.Append("ON AllMatchTelemetry.UGCIdentifier = UGCInfo.UGCIdentifier ");
            AddUGCRestrictions(sb, parameters, new String[0]);
            sb.Append("GROUP BY CASE WHEN UGCInfo.MatchSubType=2 THEN 2 ELSE CAST(AllMatchTelemetry.IsTeamDeathmatch AS INTEGER) END;");

            return sb.ToString();
        }

        /// <summary>
        /// Builds the join and WHERE part for queries that filter telemetry by one exact match
        /// type; the survival wave query uses it in place of AddRestrictions. The player account
        /// join is added for any player filter, including gamer handle pairs, and
        /// AddSolvitraAccountJoin only for age, country or social club name filters.
        /// GetRestrictions supplies the player filters. The match type, a non-zero match id and a
        /// non-null content id are always appended, so a WHERE is always written.
        /// </summary>
        private void AddMatchTypeRestrictions(StringBuilder sb, TELLAVOPlatform platform, FreemodeMatchParams parameters, 
            MatchType matchType, string tableAlias)
        {
            if (parameters.AgeMin.HasValue 
                || parameters.AgeMax.HasValue 
                || parameters.CountryCodes.Any()
                || parameters.SocialClubUsernames.Any()
                || parameters.GamerHandlePlatformPairs.Any())
            {
                AddPlayerAccountJoin(sb, platform, "h.AccountId");
            }
            
            if (parameters.AgeMin.HasValue
                || parameters.AgeMax.HasValue
                || parameters.CountryCodes.Any()
                || parameters.SocialClubUsernames.Any())
            {
                AddSolvitraAccountJoin(sb);
            }

            IList<String> filters = GetRestrictions(parameters, tableAlias, platform).ToList();
            filters.Add(string.Format("{0}.MatchType={1}", tableAlias, (int)matchType));
            filters.Add("h.mid != 0");
            filters.Add(string.Format("{0}.PublicContentId IS NOT NULL", tableAlias));
            if (filters.Any())
            {
                sb.AppendFormat("WHERE {0} ", string.Join(" AND ", filters));
            }
        }

        #endregion

        #region Race Type Specific

        /// <summary>
        /// Lazy iterator over race mode and team flag rows. Column 1 is read as a boolean and adds
        /// a Rally prefix, so a team row with a defined mode M is named "Rally M".
        /// </summary>
        private IEnumerable<FreemodeMatchTypeBreakdownItem> RetrieveRaceTypeAggregatedData(
            VerticaConnection conn, FreemodeMatchParams parameters)
        {
            // Create the command to retrieve the data
            VerticaCommand command = conn.CreateCommand();
            command.CommandText = CreateRaceTypeAggregatedDataQuery(parameters);
            command.Connection = conn;

            VerticaDataReader dr = command.ExecuteReader();
            while (dr.Read())
            {
                FreemodeMatchTypeBreakdownItem stat = new FreemodeMatchTypeBreakdownItem();
                RaceType raceType = ConvertToRaceType(dr.GetInt32(0));
                bool teamDM = dr.GetBoolean(1);
                stat.Name = (teamDM ? "Rally " : "") + raceType.ToString();

                if (dr[2] != DBNull.Value)
                {
                    stat.TimeSpentPlaying = dr.GetUInt64(2);
                }

                stat.TimesPlayed = dr.GetUInt64(3);
                stat.UniqueGamers = dr.GetUInt64(4);
                stat.TotalGamers = dr.GetUInt64(5);
                yield return stat;
            }

            dr.Close();
            command.Dispose();
        }

        /// <summary>
        /// Works like the sub-type query but groups by race mode and the team deathmatch rule flag,
        /// and considers only metadata rows with a non-null race mode.
        /// </summary>
        private string CreateRaceTypeAggregatedDataQuery(FreemodeMatchParams parameters)
        {
            // Get a list of all tutorial playlists
            IEnumerable<String> tutorialContentIds = 
                parameters.TutorialRaceRootContentIds.Union(parameters.TutorialMissionRootContentIds)
                .Union(parameters.TutorialLTSMissionRootContentIds)
                .Select(id => EscapeSqlLiteral(id));

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("UGCInfo.RaceMode, ");
            sb.Append("UGCInfo.TeamDeathmatch, ");
            sb.Append("SUM(AllMatchTelemetry.Duration) AS TimeSpentPlaying, ");
            sb.Append("COUNT(DISTINCT(AllMatchTelemetry.UniqueMatchId)) AS TimesPlayed, ");
            sb.Append("COUNT(DISTINCT(AllMatchTelemetry.AccountId)) AS UniquePlayers, ");
            sb.Append("COUNT(AllMatchTelemetry.AccountId) AS TotalPlayers ");

            // Union all the platforms together to get the entire telemetry set.
            sb.Append("FROM (");
            bool firstPlatform = true;
            foreach (TELLAVOPlatform platform in
                parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!firstPlatform)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    firstPlatform = false;
                }

                String platformSchemaName = Conversion.PlatformToSchema(platform);
                sb.Append("SELECT ");
                sb.Append("job.PublicContentId AS UGCIdentifier, ");
                sb.Append("h.mid AS UniqueMatchId, ");
                sb.Append("h.AccountId AS AccountId, ");
                sb.Append("IFNULL(job.MatchDuration, 0)/1000 AS Duration ");
                sb.AppendFormat("FROM {0}.Telemetry_Gta5_JOB job ", platformSchemaName);
                sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ", platformSchemaName);
                sb.Append("on h.SubmissionId=job.SubmissionId ");
                sb.Append("LEFT JOIN ( ");
                sb.Append("SELECT PublicContentId, RootContentId, ");
                sb.Append("ROW_NUMBER() OVER(PARTITION BY PublicContentId ORDER BY UpdatedDate DESC) AS HistoryIndex ");
                sb.Append("FROM ugc.gta5mission_metadata ");
                sb.Append(") AS ugcm ON ugcm.HistoryIndex=1 AND ugcm.PublicContentId=job.PublicContentId ");
                AddRestrictions(sb, platform, parameters, "job", string.Format("job.MatchType={0}", (int)MatchType.Race), 
                    string.Format("(ugcm.RootContentId IS NULL OR ugcm.RootContentId NOT IN ('{0}'))",
                        String.Join("', '", tutorialContentIds)), 
                    "job.PublicContentId IS NOT NULL");
            }
            sb.Append(") AS AllMatchTelemetry ");

            sb.Append("INNER JOIN ( ");
            sb.Append("SELECT ");
            sb.Append("AllUGC.PublicContentId AS UGCIdentifier, ");
            sb.Append("AllUGC.Data_Race_RaceMode AS RaceMode, ");
            sb.Append("AllUGC.Data_Rule_TeamDeathmatch AS TeamDeathmatch, ");

            if (RequiresUGCJoin(parameters))
            {
                sb.Append("AllPlayerAccounts.UserName AS CreatorName, ");
            }
            sb.Append("AllUGC.CreatedDate AS CreatedDate, ");
            sb.Append("AllUGC.CategoryId AS Category, ");
            sb.Append("AllUGC.PublishedDate AS PublishedDate ");

            sb.Append("FROM ( ");
            sb.Append("SELECT *, ROW_NUMBER() OVER(PARTITION BY PublicContentId ORDER BY UpdatedDate DESC) AS HistoryIndex ");
            sb.Append("FROM ugc.gta5mission_metadata ");
            // Requiring a non-null RaceMode before ranking means the newest version that has a
            // race mode is used, and races whose metadata never has one drop out of this
            // breakdown.
            sb.Append(string.Format("WHERE Data_Gen_Type={0} AND Data_Race_RaceMode IS NOT NULL ", (int)MatchType.Race));
            sb.Append(") AS AllUGC ");

            // If we are adding the username restriction join to the player accounts
            if (RequiresUGCJoin(parameters))
            {
                // Same per-platform account branches as the deathmatch type query: one per
                // hard-coded platform value, each narrowed to the requested creator handles for
                // that platform when any are given.
                sb.Append("INNER JOIN (");
                sb.Append("SELECT UserId, UserName FROM SocialClub.PlayerAccount ");
                sb.AppendFormat("WHERE PlatformId = {0} ", (int)TELLAVOPlatform.X360);
                if (parameters.MissionCreatorGamerHandlePlatformPairs.Any(item => item.Item2 == TELLAVOPlatform.X360))
                {
                    sb.Append(string.Format("AND UserName IN ('{0}')",
                        String.Join(
                        "', '", 
                        parameters.MissionCreatorGamerHandlePlatformPairs.Where(item => item.Item2 == TELLAVOPlatform.X360)
                            .Select(item => EscapeSqlLiteral(item.Item1)))));
                }
                sb.Append("GROUP BY UserId, UserName ");
                sb.Append("UNION ALL ");
                sb.Append("SELECT UserId, UserName FROM SocialClub.PlayerAccount ");
                sb.AppendFormat("WHERE PlatformId = {0} ", (int)TELLAVOPlatform.PS3);
                if (parameters.MissionCreatorGamerHandlePlatformPairs.Any(item => item.Item2 == TELLAVOPlatform.PS3))
                {
                    sb.Append(string.Format("AND UserName IN ('{0}')",
                        String.Join(
                        "', '", 
                        parameters.MissionCreatorGamerHandlePlatformPairs.Where(item => item.Item2 == TELLAVOPlatform.PS3)
                            .Select(item => EscapeSqlLiteral(item.Item1)))));
                }
                sb.Append("GROUP BY UserId, UserName ");
                sb.Append("UNION ALL ");
                sb.Append("SELECT UserId, UserName FROM SocialClub.PlayerAccount ");
                sb.AppendFormat("WHERE PlatformId = {0} ", (int)TELLAVOPlatform.PS4);
                if (parameters.MissionCreatorGamerHandlePlatformPairs.Any(item => item.Item2 == TELLAVOPlatform.PS4))
                {
                    sb.Append(string.Format("AND UserName IN ('{0}')",
                        String.Join(
                        "', '", 
                        parameters.MissionCreatorGamerHandlePlatformPairs.Where(item => item.Item2 == TELLAVOPlatform.PS4)
                            .Select(item => EscapeSqlLiteral(item.Item1)))));
                }
                sb.Append("GROUP BY UserId, UserName ");
                sb.Append(") AllPlayerAccounts ");
                sb.Append("ON AllUGC.HistoryIndex=1 AND AllUGC.UserId=AllPlayerAccounts.UserId ");
            }
            else
            {
                sb.Append("WHERE AllUGC.HistoryIndex=1 ");
            }

            sb.Append(") AS UGCInfo ");
            sb.Append("ON AllMatchTelemetry.UGCIdentifier = UGCInfo.UGCIdentifier ");
            AddUGCRestrictions(sb, parameters, new String[0]);
            // Two groups can share a displayed name: race mode values not defined in RaceType all
            // convert to Unknown but stay separate rows.
            sb.Append("GROUP BY UGCInfo.RaceMode, UGCInfo.TeamDeathmatch;");

            return sb.ToString();
        }

        /// <summary>
        /// Maps the stored integer to RaceType when Enum.IsDefined accepts it and to
        /// RaceType.Unknown otherwise, so only declared values keep their own name.
        /// </summary>
        private RaceType ConvertToRaceType(int value)
        {
            if (Enum.IsDefined(typeof(RaceType), value))
            {
                return (RaceType)value;
            }

            return RaceType.Unknown;
        }

        #endregion

        #region Deathmatch Specific

        /// <summary>
        /// Lazy iterator whose column 0 is the raw vehicle model value, converted through
        /// DeathmatchVehicleTypeUtils and shown by its friendly name.
        /// </summary>
        private IEnumerable<FreemodeMatchTypeBreakdownItem> RetrieveDeathmatchVehicleTypeAggregatedData(
            VerticaConnection conn, FreemodeMatchParams parameters)
        {
            // Create the command to retrieve the data
            VerticaCommand command = conn.CreateCommand();
            command.CommandText = CreateDeathmatchVehicleTypeAggregatedDataQuery(parameters);
            command.Connection = conn;

            VerticaDataReader dr = command.ExecuteReader();
            while (dr.Read())
            {
                FreemodeMatchTypeBreakdownItem stat = new FreemodeMatchTypeBreakdownItem();
                stat.Name = ((DeathmatchVehicleType)DeathmatchVehicleTypeUtils.ConvertToDeathmatchVehicleType(dr.GetInt32(0))).GetFriendlyNameValue();

                if (dr[1] != DBNull.Value)
                {
                    stat.TimeSpentPlaying = dr.GetUInt64(1);
                }

                stat.TimesPlayed = dr.GetUInt64(2);
                stat.UniqueGamers = dr.GetUInt64(3);
                stat.TotalGamers = dr.GetUInt64(4);
                yield return stat;
            }

            dr.Close();
            command.Dispose();
        }

        /// <summary>
        /// Groups deathmatch telemetry by the vehicle models value in the metadata, with the same
        /// joins as the deathmatch type query, so tutorial content is not excluded here either.
        /// </summary>
        private string CreateDeathmatchVehicleTypeAggregatedDataQuery(FreemodeMatchParams parameters)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");

            sb.Append("UGCInfo.VehicleModel, ");
            sb.Append("SUM(AllMatchTelemetry.Duration) AS TimeSpentPlaying, ");
            sb.Append("COUNT(DISTINCT(AllMatchTelemetry.UniqueMatchId)) AS TimesPlayed, ");
            sb.Append("COUNT(DISTINCT(AllMatchTelemetry.AccountId)) AS UniquePlayers, ");
            sb.Append("COUNT(AllMatchTelemetry.AccountId) AS TotalPlayers ");

            // Union all the platforms together to get the entire telemetry set.
            sb.Append("FROM (");
            bool firstPlatform = true;
            foreach (TELLAVOPlatform platform in
                parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!firstPlatform)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    firstPlatform = false;
                }

                String platformSchemaName = Conversion.PlatformToSchema(platform);
                sb.Append("SELECT ");
                sb.Append("job.PublicContentId AS UGCIdentifier, ");
                sb.Append("h.mid AS UniqueMatchId, ");
                sb.Append("h.AccountId AS AccountId, ");
                sb.Append("IFNULL(job.MatchDuration, 0)/1000 AS Duration ");
                sb.Append(string.Format("FROM {0}.Telemetry_Gta5_JOB job ", platformSchemaName));
                sb.Append(string.Format("INNER JOIN {0}.Telemetry_Gta5_header h ", platformSchemaName));
                sb.Append("on h.SubmissionId=job.SubmissionId ");
                AddRestrictions(sb, platform, parameters, "job",
                    string.Format("job.MatchType={0}", (int)MatchType.Deathmatch), "job.PublicContentId IS NOT NULL");
            }
            sb.Append(") AS AllMatchTelemetry ");

            sb.Append("INNER JOIN ( ");
            sb.Append("SELECT ");
            sb.Append("AllUGC.PublicContentId AS UGCIdentifier, ");
            sb.Append("AllUGC.Data_Gen_VehicleModels AS VehicleModel, ");

            if (RequiresUGCJoin(parameters))
            {
                sb.Append("AllPlayerAccounts.UserName AS CreatorName, ");
            }
            sb.Append("AllUGC.CreatedDate AS CreatedDate, ");
            sb.Append("AllUGC.CategoryId AS Category, ");
            sb.Append("AllUGC.PublishedDate AS PublishedDate ");

            sb.Append("FROM ( ");
            sb.Append("SELECT *, ROW_NUMBER() OVER(PARTITION BY PublicContentId ORDER BY UpdatedDate DESC) AS HistoryIndex ");
            sb.Append("FROM ugc.gta5mission_metadata ");
            sb.Append(string.Format("WHERE Data_Gen_Type={0}", (int)MatchType.Deathmatch));
            sb.Append(") AS AllUGC ");

            // If we are adding the username restriction join to the player accounts
            if (RequiresUGCJoin(parameters))
            {
                // Same per-platform account branches as the deathmatch type query, filtered by
                // creator handles for each platform when any are given.
                sb.Append("INNER JOIN (");
                sb.Append("SELECT UserId, UserName FROM SocialClub.PlayerAccount ");
                sb.AppendFormat("WHERE PlatformId = {0} ", (int)TELLAVOPlatform.X360);
                if (parameters.MissionCreatorGamerHandlePlatformPairs.Any(item => item.Item2 == TELLAVOPlatform.X360))
                {
                    sb.Append(string.Format("AND UserName IN ('{0}')",
                        String.Join(
                        "', '", 
                        parameters.MissionCreatorGamerHandlePlatformPairs.Where(item => item.Item2 == TELLAVOPlatform.X360)
                            .Select(item => EscapeSqlLiteral(item.Item1)))));
                }
                sb.Append("GROUP BY UserId, UserName ");
                sb.Append("UNION ALL ");
                sb.Append("SELECT UserId, UserName FROM SocialClub.PlayerAccount ");
                sb.AppendFormat("WHERE PlatformId = {0} ", (int)TELLAVOPlatform.PS3);
                if (parameters.MissionCreatorGamerHandlePlatformPairs.Any(item => item.Item2 == TELLAVOPlatform.PS3))
                {
                    sb.Append(string.Format("AND UserName IN ('{0}')",
                        String.Join(
                        "', '", 
                        parameters.MissionCreatorGamerHandlePlatformPairs.Where(item => item.Item2 == TELLAVOPlatform.PS3)
                            .Select(item => EscapeSqlLiteral(item.Item1)))));
                }
                sb.Append("GROUP BY UserId, UserName ");
                sb.Append("UNION ALL ");
                sb.Append("SELECT UserId, UserName FROM SocialClub.PlayerAccount ");
                sb.AppendFormat("WHERE PlatformId = {0} ", (int)TELLAVOPlatform.PS4);
                if (parameters.MissionCreatorGamerHandlePlatformPairs.Any(item => item.Item2 == TELLAVOPlatform.PS4))
                {
                    sb.Append(string.Format("AND UserName IN ('{0}')",
                        String.Join(
                        "', '", 
                        parameters.MissionCreatorGamerHandlePlatformPairs.Where(item => item.Item2 == TELLAVOPlatform.PS4)
                            .Select(item => EscapeSqlLiteral(item.Item1)))));
                }
                sb.Append("GROUP BY UserId, UserName ");
                sb.Append(") AllPlayerAccounts ");
                sb.Append("ON AllUGC.HistoryIndex=1 AND AllUGC.UserId=AllPlayerAccounts.UserId ");
            }
            else
            {
                sb.Append("WHERE AllUGC.HistoryIndex=1 ");
            }

            sb.Append(") AS UGCInfo ");
            sb.Append("ON AllMatchTelemetry.UGCIdentifier = UGCInfo.UGCIdentifier ");
            // The extra condition drops content with no vehicle model. Because a condition is
            // always supplied, a WHERE clause is always written.
            AddUGCRestrictions(sb, parameters, new String[] { "UGCInfo.VehicleModel IS NOT NULL" });
            sb.Append("GROUP BY UGCInfo.VehicleModel;");

            return sb.ToString();
        }

        #endregion

        #region Survival Specific

        /// <summary>
        /// Lazy iterator. A NULL wave is shown as Wave 0, the same value the query substitutes with
        /// IFNULL. Column 1 is the count of rows and column 2 the summed distinct accounts.
        /// </summary>
        private IEnumerable<FreemodeMatchTypeWaveBreakdownItem> RetrieveSurvivalWaveData(
            VerticaConnection conn, FreemodeMatchParams parameters)
        {
            // Create the command to retrieve the data
            VerticaCommand command = conn.CreateCommand();
            command.CommandText = CreateSurvivalWaveDataQuery(parameters);
            command.Connection = conn;

            VerticaDataReader dr = command.ExecuteReader();
            while (dr.Read())
            {
                FreemodeMatchTypeWaveBreakdownItem stat = new FreemodeMatchTypeWaveBreakdownItem();

                Int32 waveNumber = 0;
                if (dr[0] != DBNull.Value)
                {
                    waveNumber = dr.GetInt32(0);
                }
                stat.Name = string.Format("Wave {0}", waveNumber);

                stat.TimesReached = dr.GetUInt64(1);
                stat.UniqueGamers = dr.GetUInt64(2);
                yield return stat;
            }

            dr.Close();
            command.Dispose();
        }

        /// <summary>
        /// Counts, per platform, how many job rows ended at each maximum wave and how many distinct
        /// accounts did so, then sums each wave across platforms. Each row counts only toward its
        /// own maximum: rows with maximum 3, 3 and 5 give Wave 3 reached twice and Wave 5 once.
        /// Unique players are summed per platform, not deduplicated across platforms.
        /// </summary>
        private string CreateSurvivalWaveDataQuery(FreemodeMatchParams parameters)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("MaxSurvivalWave, SUM(TimesReached) AS TimesReached, SUM(UniquePlayers) AS UniquePlayers ");
            sb.Append("FROM (");
            bool firstPlatform = true;
            foreach (TELLAVOPlatform platform in
                parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!firstPlatform)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    firstPlatform = false;
                }

                String platformSchemaName = Conversion.PlatformToSchema(platform);
                sb.AppendFormat("SELECT IFNULL(job.MaxSurvivalWave, 0) AS MaxSurvivalWave, COUNT(*) AS TimesReached, COUNT(DISTINCT(h.AccountId)) AS UniquePlayers ");
                sb.AppendFormat("FROM {0}.Telemetry_Gta5_JOB job ", platformSchemaName);
                sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ", platformSchemaName);
                sb.Append("on h.SubmissionId=job.SubmissionId ");
                // Uses the exact-match-type restriction helper rather than AddRestrictions. This
                // query therefore also requires a non-zero match id and has no tutorial exclusion.
                AddMatchTypeRestrictions(sb, platform, parameters, MatchType.Survival, "job");
                // The GROUP BY repeats the IFNULL expression, so NULL waves merge with wave 0.
                sb.AppendFormat("GROUP BY IFNULL(job.MaxSurvivalWave, 0) ");
            }
            sb.Append(") AS AllMatchTelemetry ");
            sb.Append("GROUP BY MaxSurvivalWave;");

            return sb.ToString();
        }

        #endregion
    }
}
