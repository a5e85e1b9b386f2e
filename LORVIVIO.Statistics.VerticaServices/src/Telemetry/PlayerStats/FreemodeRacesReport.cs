using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Text;
using LORVIVIO.Base.Math;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Model.Economy;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Util;
using LORVIVIO.TELLAVO;
using Vertica.Data.VerticaClient;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    /// <summary>
    /// For each freemode race that received telemetry data the
    /// freemode race report holds the basic metrics about how
    /// the player is playing this type of mission.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class FreemodeRacesReport : PlayerStatsReportBase<List<FreemodeRaceSummary>, FreemodeTelemetryParams>
    {
        #region Private Classes
        /// <summary>
        /// The result of the selection query.
        /// </summary>
        private class VehicleSelectionResult
        {
            /// <summary>
            /// The identifying name of the content.
            /// </summary>
            public string UGCIdentifier { get; set; }

            /// <summary>
            /// The identifying vehicle id number.
            /// </summary>
            public uint VehicleName { get; set; }

            /// <summary>
            /// The number of times the vehicle is selected for this
            /// content.
            /// </summary>
            public ulong TimesUsed { get; set; }
        }

        /// <summary>
        /// The result of the winner query.
        /// </summary>
        private class WinningVehicleResult
        {
            /// <summary>
            /// The identifying name of the content.
            /// </summary>
            public string UGCIdentifier { get; set; }

            /// <summary>
            /// The identifying vehicle id number.
            /// </summary>
            public uint VehicleName { get; set; }

            /// <summary>
            /// The number of times the vehicle won for this
            /// content.
            /// </summary>
            public ulong TimesWon { get; set; }
        }
        #endregion
        /// <summary>
        /// Initialises a new instance of the <see cref="FreemodeRacesReport"/> class.
        /// </summary>
        public FreemodeRacesReport()
            : base(ReportNames.FreemodeRacesReport)
        {
        }

        /// <summary>
        /// Generates the report using the specified database connection.
        /// </summary>
        /// <param name="conn">
        /// The database connection that should be used when getting any required data.
        /// </param>
        /// <param name="parameters">
        /// The parameters that can be used to filter the data.
        /// </param>
        /// <returns>
        /// A collection of objects that represent the report.
        /// </returns>
        protected override List<FreemodeRaceSummary> Generate(VerticaConnection conn, FreemodeTelemetryParams parameters)
        {
            IDictionary<string, FreemodeRaceSummary> raceLookup = new Dictionary<string, FreemodeRaceSummary>();

            foreach (TELLAVOPlatform platform in parameters.Platforms)
            {
                // When gamer handles are given, only platforms that appear in at least one
                // handle/platform pair are queried. With no pairs, every requested platform is
                // queried.
                if (parameters.GamerHandlePlatformPairs.Any())
                {
                    List<Tuple<String, TELLAVOPlatform>> pairs = parameters.GamerHandlePlatformPairs;
                    if (!pairs.Any(item => item.Item2 == platform))
                    {
                        continue;
                    }
                }

                // The three queries for a platform are filled in and attached before merging, so
                // each summary already holds its vehicle lists when MergeResults sees it.
                IList<FreemodeRaceSummary> stats = RetrieveFreemodeRaceData(conn, platform, parameters);
                MergeResults(raceLookup, stats);
            }

            return raceLookup.Values.ToList();
        }

        private IList<FreemodeRaceSummary> RetrieveFreemodeRaceData(
            VerticaConnection conn,
            TELLAVOPlatform platform,
            FreemodeTelemetryParams parameters)
        {
            IList<FreemodeRaceSummary> results = GetGeneralRaceStats(conn, platform, parameters);
            // ToDictionary throws on a duplicate key. This relies on the general query returning
            // one row per PublicContentId, which its GROUP BY gives as long as the mission join
            // matches once per id.
            IDictionary<string, FreemodeRaceSummary> resultsLookup =
                results.ToDictionary(item => item.UGCIdentifier);

            IList<VehicleSelectionResult> selections = GetSelectionStats(conn, platform, parameters);
            foreach (VehicleSelectionResult item in selections)
            {
                FreemodeRaceSummary fserItem;
                // Selection rows for races that are absent from the general results are skipped.
                // This can happen when, for example, the race was dropped by the creator join.
                if (resultsLookup.TryGetValue(item.UGCIdentifier, out fserItem))
                {
                    fserItem.SelectionInfo.Add(
                        new VehicleSelectionInfo(item.VehicleName.ToString(), item.TimesUsed));
                }
            }

            IList<WinningVehicleResult> wins = GetWinnerStats(conn, platform, parameters);
            foreach (WinningVehicleResult item in wins)
            {
                FreemodeRaceSummary fserItem;
                // Winner rows follow the same rule: rows for races missing from the general
                // results are ignored.
                if (resultsLookup.TryGetValue(item.UGCIdentifier, out fserItem))
                {
                    fserItem.WinnerInfo.Add(
                        new WinningVehicleInfo(item.VehicleName.ToString(), item.TimesWon));
                }
            }

            return results;
        }

        /// <summary>
        /// Retrieves the general stats for all races that have recieved telemetry
        /// data.
        /// </summary>
        /// <param name="conn">
        /// The database connection that should be used when getting any required data.
        /// </param>
        /// <param name="platform">
        /// The platform to run the report on.
        /// </param>
        /// <param name="parameters">
        /// The parameters that can be used to filter the data.
        /// </param>
        private IList<FreemodeRaceSummary> GetGeneralRaceStats(
            VerticaConnection conn, 
            TELLAVOPlatform platform, 
            FreemodeTelemetryParams parameters)
        {
            // Generate our reader for pulling back data
            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = CreateGeneralRaceStatsQuery(platform, parameters);
            cmd.Connection = conn;
            VerticaDataReader reader = cmd.ExecuteReader(CommandBehavior.Default);
            IList<FreemodeRaceSummary> stats = new List<FreemodeRaceSummary>();

            while (reader.Read())
            {
                FreemodeRaceSummary jsonResult = new FreemodeRaceSummary();
                jsonResult.UGCIdentifier = reader.GetString(0);
                jsonResult.Name = reader.GetString(1);
                // The description may be null in the database, in which case it is left at its
                // default.
                if (reader[2] != DBNull.Value)
                {
                    jsonResult.Description = reader.GetString(2);
                }
                jsonResult.Creator = reader.GetString(3);
                // The creator's platform is read from its stored numeric id rather than the
                // platform being queried, because content may have been created elsewhere.
                jsonResult.CreatorPlatform = TELLAVOPlatformUtils.TELLAVOPlatformFromId(reader.GetInt32(4));
                jsonResult.CreatedDate = reader.GetDateTime(5);
                jsonResult.StartCoordinates.X = reader.GetFloat(6);
                jsonResult.StartCoordinates.Y = reader.GetFloat(7);
                jsonResult.StartCoordinates.Z = reader.GetFloat(8);
                jsonResult.Category = (FreemodeMissionCategory)reader.GetInt32(9);
                // A race counts as published exactly when it has a published date.
                jsonResult.IsPublished = !(reader[10] == DBNull.Value);
                // The time spent playing is left at its default when the summed duration is null.
                if (reader[11] != DBNull.Value)
                {
                    jsonResult.TimeSpentPlaying = reader.GetUInt64(11);
                }
                jsonResult.TimesPlayed = reader.GetUInt64(12);
                jsonResult.UniqueGamers = reader.GetUInt64(13);
                jsonResult.TotalGamers = reader.GetUInt64(14);

                stats.Add(jsonResult);
            }

            reader.Close();
            cmd.Dispose();
            return stats;
        }

        private string CreateGeneralRaceStatsQuery(TELLAVOPlatform platform, FreemodeTelemetryParams parameters)
        {
            string sqlSchemaName = Conversion.PlatformToSchema(platform);

            // Create the query that will get the data we are interested in for
            // the races.

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("ugcm.PublicContentId, ");
            sb.Append("ugcm.ContentName, ");
            sb.Append("ugcm.Description, ");
            sb.Append("AllPlayerAccounts.UserName, ");
            sb.Append("ugcm.PlatformId, ");
            sb.Append("ugcm.CreatedDate, ");
            sb.Append("ugcm.Data_Gen_StartX, ");
            sb.Append("ugcm.Data_Gen_StartY, ");
            sb.Append("ugcm.Data_Gen_StartZ, ");
            sb.Append("ugcm.CategoryId, ");
            sb.Append("ugcm.PublishedDate, ");
            sb.Append("RaceInfo.TimeSpentPlaying, ");
            sb.Append("RaceInfo.TimesPlayed, ");
            sb.Append("RaceInfo.UniquePlayers, ");
            sb.Append("RaceInfo.TotalPlayers ");
            sb.Append("FROM ( ");
            sb.Append("SELECT ");
            sb.Append("job.PublicContentId, ");
            // MatchDuration is summed and divided by 1000, so TimeSpentPlaying comes out in
            // seconds if durations are stored in milliseconds. For example, 90500 + 30000 gives
            // 120.
            sb.Append("SUM(job.MatchDuration)/1000 AS TimeSpentPlaying, ");
            // TimesPlayed counts distinct match ids, while TotalPlayers counts every participant
            // row. A single match with 8 players therefore adds 1 to TimesPlayed and 8 to
            // TotalPlayers.
            sb.Append("COUNT(DISTINCT h.mid) AS TimesPlayed, ");
            sb.Append("COUNT(DISTINCT h.AccountId) AS UniquePlayers, ");
            sb.Append("COUNT(h.AccountId) AS TotalPlayers ");
            sb.AppendFormat("FROM {0}.Telemetry_Gta5_JOB job ", sqlSchemaName);
            sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=job.SubmissionId ", sqlSchemaName);
            // The inner join limits the aggregate to rows whose content is in the UGC mission
            // table. The root content id it brings in is needed by the tutorial exclusion.
            AddUGCMissionJoin(sb, "job.PublicContentId", "PublicContentId, RootContentId");
            AddRestrictions(sb, platform, parameters, "job",
                "h.mid != 0",
                String.Format("job.MatchType = {0}", (int)MatchType.MATCH_UGC_RACE),
                String.Format("ugcm.RootContentId NOT IN ('{0}')", JoinQuotedIds(parameters.TutorialRaceRootContentIds))
            );
            sb.Append("GROUP BY job.PublicContentId ");
            sb.Append(") AS RaceInfo ");
            // The second mission join supplies the content details for each aggregated race. It
            // must stay keyed on the same PublicContentId as the grouped subquery.
            AddUGCMissionJoin(sb, "RaceInfo.PublicContentId", "*");
            sb.Append("INNER JOIN ( ");
            sb.Append("SELECT UserId, UserName, PlatformId, ");
            // Each account can have several PlayerAccount rows over time. This keeps only the most
            // recent row per account and platform, falling back to CreatedDate when
            // LastUpdatedDate is null, so each race joins to exactly one creator name.
            sb.Append("ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY ISNULL(LastUpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
            sb.Append("FROM SocialClub.PlayerAccount ");
            sb.Append(") AS AllPlayerAccounts ");
            // This is an inner join, so a race whose creator has no PlayerAccount row is dropped
            // from the report, even though it has telemetry.
            sb.Append("ON AllPlayerAccounts.HistoryIndex=1 AND ugcm.UserId=AllPlayerAccounts.UserId AND ugcm.PlatformId=AllPlayerAccounts.PlatformId;");

            return sb.ToString();
        }

        /// <summary>
        /// Retrieves the vehicle selection stats for all races that have recieved telemetry
        /// data.
        /// </summary>
        /// <param name="parameters">
        /// The parameters that can be used to filter the data.
        /// </param>
        private IList<VehicleSelectionResult> GetSelectionStats(
            VerticaConnection conn, 
            TELLAVOPlatform platform, 
            FreemodeTelemetryParams parameters)
        {
            string sqlSchemaName = Conversion.PlatformToSchema(platform);
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("job.PublicContentId AS UGCIdentifier, ");
            sb.Append("job.VehicleId AS Vehicle, ");
            sb.Append("COUNT(*) AS TimesSelected ");
            sb.AppendFormat("FROM {0}.Telemetry_Gta5_JOB job ", sqlSchemaName);
            sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=job.SubmissionId ", sqlSchemaName);
            AddUGCMissionJoin(sb, "job.PublicContentId", "PublicContentId, RootContentId");
            AddRestrictions(sb, platform, parameters, "job",
                "h.mid != 0",
                string.Format("job.MatchType = {0}", (int)MatchType.MATCH_UGC_RACE),
                String.Format("ugcm.RootContentId NOT IN ('{0}')", JoinQuotedIds(parameters.TutorialRaceRootContentIds))
            );
            sb.Append("GROUP BY job.PublicContentId, job.VehicleId;");

            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = sb.ToString();
            cmd.Connection = conn;
            VerticaDataReader reader = cmd.ExecuteReader(CommandBehavior.Default);
            IList<VehicleSelectionResult> stats = new List<VehicleSelectionResult>();
            while (reader.Read())
            {
                VehicleSelectionResult jsonResult = new VehicleSelectionResult();
                jsonResult.UGCIdentifier = reader.GetString(0);
                // Vehicle ids are read as numbers and later turned into strings. Those strings
                // serve as the merge keys across platforms.
                jsonResult.VehicleName = reader.GetUInt32(1);
                jsonResult.TimesUsed = reader.GetUInt64(2);

                stats.Add(jsonResult);
            }

            reader.Close();
            cmd.Dispose();
            return stats;
        }

        /// <summary>
        /// Retrieves the winner stats for all races that have recieved telemetry
        /// data.
        /// </summary>
        /// <param name="parameters">
        /// The parameters that can be used to filter the data.
        /// </param>
        private IList<WinningVehicleResult> GetWinnerStats(
            VerticaConnection conn, 
            TELLAVOPlatform platform, 
            FreemodeTelemetryParams parameters)
        {
            string sqlSchemaName = Conversion.PlatformToSchema(platform);
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("job.PublicContentId AS UGCIdentifier, ");
            sb.Append("job.VehicleId AS Vehicle, ");
            sb.Append("COUNT(*) AS TimesWon ");
            sb.AppendFormat("FROM {0}.Telemetry_Gta5_JOB job ", sqlSchemaName);
            sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=job.SubmissionId ", sqlSchemaName);
            AddUGCMissionJoin(sb, "job.PublicContentId", "PublicContentId, RootContentId");
            AddRestrictions(sb, platform, parameters, "job",
                "h.mid != 0",
                "job.Rank = 1",
                string.Format("job.MatchType = {0}", (int)MatchType.MATCH_UGC_RACE),
                String.Format("ugcm.RootContentId NOT IN ('{0}')", JoinQuotedIds(parameters.TutorialRaceRootContentIds))
            );
            sb.Append("GROUP BY job.PublicContentId, job.VehicleId;");

            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = sb.ToString();
            cmd.Connection = conn;
            VerticaDataReader reader = cmd.ExecuteReader(CommandBehavior.Default);
            IList<WinningVehicleResult> stats = new List<WinningVehicleResult>();
            while (reader.Read())
            {
                WinningVehicleResult jsonResult = new WinningVehicleResult();
                jsonResult.UGCIdentifier = reader.GetString(0);
                jsonResult.VehicleName = reader.GetUInt32(1);
                jsonResult.TimesWon = reader.GetUInt64(2);

                stats.Add(jsonResult);
            }

            reader.Close();
            cmd.Dispose();
            return stats;
        }

        /// <summary>
        /// Joins content ids into a list usable inside a quoted SQL IN clause,
        /// escaping any single quotes they contain.
        /// </summary>
        private static string JoinQuotedIds(IEnumerable<string> ids)
        {
            // Doubling single quotes keeps each id inside its own SQL literal. For example, ids
            // "a'b" and "c" become a''b','c, and the caller wraps the result in outer quotes. A
            // null id becomes an empty literal.
            return String.Join("','", ids.Select(id => (id ?? String.Empty).Replace("'", "''")));
        }

        /// <summary>
        /// Merges the results from a per platform query together so that we have
        /// one object per UGC piece regardless of platform.
        /// </summary>
        private void MergeResults(IDictionary<string, FreemodeRaceSummary> statLookup, IList<FreemodeRaceSummary> stats)
        {
            foreach (FreemodeRaceSummary stat in stats)
            {
                // The first platform to report a race supplies its content details. Later
                // platforms only add to the counters and vehicle lists of that same object.
                if (!statLookup.ContainsKey(stat.UGCIdentifier))
                {
                    statLookup[stat.UGCIdentifier] = stat;
                    continue;
                }

                FreemodeRaceSummary match = statLookup[stat.UGCIdentifier];
                match.TimeSpentPlaying += stat.TimeSpentPlaying;
                match.TimesPlayed += stat.TimesPlayed;
                // UniqueGamers is summed across platforms. An account counted on two platforms is
                // therefore counted twice here.
                match.UniqueGamers += stat.UniqueGamers;
                match.TotalGamers += stat.TotalGamers;

                IDictionary<string, VehicleSelectionInfo> selectionLookup =
                    match.SelectionInfo.ToDictionary(item => item.VehicleName);
                foreach (VehicleSelectionInfo info in stat.SelectionInfo)
                {
                    VehicleSelectionInfo sInfo;
                    if (selectionLookup.TryGetValue(info.VehicleName, out sInfo))
                    {
                        sInfo.TimesUsed += info.TimesUsed;
                    }
                    else
                    {
                        // The incoming info object is reused as is, so it becomes shared with the
                        // merged summary rather than copied.
                        match.SelectionInfo.Add(info);
                    }
                }

                IDictionary<string, WinningVehicleInfo> winnerLoookup =
                    match.WinnerInfo.ToDictionary(item => item.VehicleName);
                foreach (WinningVehicleInfo info in stat.WinnerInfo)
                {
                    WinningVehicleInfo sInfo;
                    if (winnerLoookup.TryGetValue(info.VehicleName, out sInfo))
                    {
                        sInfo.TimesWon += info.TimesWon;
                    }
                    else
                    {
                        match.WinnerInfo.Add(info);
                    }
                }
            }
        }
    }
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats namespace
