/*
 * Builds the multiplayer tutorial report by running four Vertica queries, one after another, over
 * one open connection. Each query fills part of a single TutorialData. Every query is built as
 * text: one sub-select for each platform that ShouldQueryPlatform accepts, joined with UNION ALL
 * and re-aggregated in an outer select. Each platform's tables are reached through the schema that
 * Conversion.PlatformToSchema returns. Race and mission rows are told apart afterwards in C# by
 * testing the returned root content id against the two id lists in the parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Text;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.DataAccess;
using LORVIVIO.Statistics.VerticaServices.Util;
using Vertica.Data.VerticaClient;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    /// <summary>
    /// Statistics about the multiplayer tutorial race and mission.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class MPTutorialReport :
        PlayerStatsReportBase<TutorialData, FreemodeTelemetryParams>
    {
        #region Constructor(s)
        public MPTutorialReport()
            : base(ReportNames.MPTutorialReport)
        {
        }
        #endregion // Constructor(s)

        #region Query Methods

        protected override TutorialData Generate(VerticaConnection conn, FreemodeTelemetryParams parameters)
        {
            TutorialData data = new TutorialData();

            // The four steps write to separate fields, except that player counts and mission
            // deaths both fill MissionPlayerDetails.ParticipantInfo. Each of those two steps
            // creates the entry for a participant count when it is absent, so the pair does not
            // depend on which runs first.
            AddOverallStats(conn, parameters, data);
            AddPlayerCounts(conn, parameters, data);
            AddMissionDeaths(conn, parameters, data);
            AddJobDetails(conn, parameters, data);

            return data;
        }

        private void AddOverallStats(VerticaConnection conn, FreemodeTelemetryParams parameters, 
            TutorialData data)
        {
            using (VerticaCommand command = conn.CreateCommand())
            {
                command.CommandText = CreateOverallStats(parameters);
                using (VerticaDataReader reader = command.ExecuteReader(CommandBehavior.Default))
                {
                    // Totals are added with += rather than assigned, so when several root ids
                    // belong to the same list their figures merge into one. An id found in both
                    // lists counts only toward the race, and an id in neither list is ignored.
                    while (reader.Read())
                    {
                        string contentId = reader.GetString(0);
                        if (parameters.TutorialRaceRootContentIds.Contains(contentId))
                        {
                            data.RacePlayerDetails.TimeSpentPlaying += reader.GetUInt64(1);
                            data.RacePlayerDetails.TimesPlayed += reader.GetUInt64(2);
                            data.RacePlayerDetails.TotalGamers += reader.GetUInt64(3);
                            data.RacePlayerDetails.UniqueGamers += reader.GetUInt64(4);
                        }
                        else if (parameters.TutorialMissionRootContentIds.Contains(contentId))
                        {
                            data.MissionPlayerDetails.TimeSpentPlaying += reader.GetUInt64(1);
                            data.MissionPlayerDetails.TimesPlayed += reader.GetUInt64(2);
                            data.MissionPlayerDetails.TotalGamers += reader.GetUInt64(3);
                            data.MissionPlayerDetails.UniqueGamers += reader.GetUInt64(4);
                        }
                    }
                }
            }
        }
        #endregion // Query Methods

        #region Query Construction Methods

        /// <summary>
        /// Constructs a SQL statement for this report.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private string CreateOverallStats(FreemodeTelemetryParams parameters)
        {
            // Union drops duplicates, so an id that is listed as both race and mission appears
            // only once in the IN list.
            IEnumerable<String> rootIds = parameters.TutorialRaceRootContentIds.Union(
                parameters.TutorialMissionRootContentIds);

            StringBuilder queryText = new StringBuilder();
            queryText.Append("SELECT ");
            queryText.Append("RootContentId, ");
            queryText.Append("SUM(TimeSpentPlaying) AS TimeSpentPlaying, ");
            queryText.Append("SUM(TimesPlayed) AS TimesPlayed, ");
            queryText.Append("SUM(TotalPlayers) AS TotalPlayers, ");
            queryText.Append("SUM(UniquePlayers) AS UniquePlayers ");
            queryText.Append("FROM (");

            // The first flag keeps UNION ALL out of the text before the first platform's
            // sub-select, so the sub-selects join as A UNION ALL B UNION ALL C.
            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => 
                ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    queryText.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = Conversion.PlatformToSchema(platform);

                queryText.Append("SELECT ");
                queryText.Append("ugcm.RootContentId, ");
                // Per platform and root id, this computes the summed match duration divided by
                // 1000, the number of distinct match ids, the number of distinct accounts, and
                // every account row counted with repeats. The outer query then sums each column
                // across platforms.
                queryText.Append("SUM(IFNULL(job.MatchDuration, 0))/1000 AS TimeSpentPlaying, ");
                queryText.Append("COUNT(DISTINCT(h.mid)) AS TimesPlayed, ");
                queryText.Append("COUNT(DISTINCT(h.AccountId)) AS UniquePlayers, ");
                queryText.Append("COUNT(h.AccountId) AS TotalPlayers ");
                queryText.AppendFormat("FROM {0}.Telemetry_Gta5_JOB job ", schema);
                queryText.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=job.SubmissionId ", schema);

                AddUGCMissionJoin(queryText, "job.PublicContentId", "PublicContentId, RootContentId");
                // Two extra restrictions are passed. The root id must be one of the tutorial ids,
                // and a row with MatchType 2 is kept only when its RaceType is 100, while rows of
                // any other MatchType pass.
                AddRestrictions(queryText, platform, parameters, "job",
                    String.Format("ugcm.RootContentId IN ('{0}')", JoinQuotedIds(rootIds)),
                    String.Format("((job.MatchType = {0} AND job.RaceType IN (100)) OR job.MatchType != {0})", 2));
                queryText.Append("GROUP BY ugcm.RootContentId ");
            }

            queryText.Append(") AS TutorialInfo ");
            queryText.Append("GROUP BY RootContentId;");

            return queryText.ToString();
        }

        private void AddPlayerCounts(VerticaConnection conn, FreemodeTelemetryParams parameters,
            TutorialData data)
        {
            using (VerticaCommand command = conn.CreateCommand())
            {
                command.CommandText = CreatePlayerCountQuery(parameters);
                using (VerticaDataReader reader = command.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        String contentId = reader.GetString(0);
                        // Each row carries one root id and one participant count, with total being
                        // that count summed over the matching matches. For example, three matches
                        // of four players give count 4 and total 12, which is added to
                        // ParticipantInfo[4].Count.
                        uint count = reader.GetUInt32(1);
                        ulong total = reader.GetUInt64(2);

                        if (parameters.TutorialRaceRootContentIds.Contains(contentId))
                        {
                            if (!data.RacePlayerDetails.ParticipantInfo.ContainsKey(count))
                            {
                                data.RacePlayerDetails.ParticipantInfo[count] = new ParticipantInfo();
                            }

                            data.RacePlayerDetails.ParticipantInfo[count].Count += total;
                        }
                        else if (parameters.TutorialMissionRootContentIds.Contains(contentId))
                        {
                            if (!data.MissionPlayerDetails.ParticipantInfo.ContainsKey(count))
                            {
                                data.MissionPlayerDetails.ParticipantInfo[count] = new ParticipantInfo();
                            }

                            data.MissionPlayerDetails.ParticipantInfo[count].Count += total;
                        }
                    }
                }
            }
        }

        private string CreatePlayerCountQuery(FreemodeTelemetryParams parameters)
        {
            IEnumerable<String> rootIds = parameters.TutorialRaceRootContentIds.Union(
                parameters.TutorialMissionRootContentIds);

            StringBuilder queryText = new StringBuilder();
            queryText.Append("SELECT ");
            queryText.Append("RootContentId, ");
            queryText.Append("ParticipantCount, ");
            // Summing ParticipantCount within a group of equal ParticipantCount gives the count
            // times the number of matches; for example, two matches of 3 gamers yield TotalGamers
            // 6.
            queryText.Append("SUM(ParticipantCount) AS TotalGamers ");
            queryText.Append("FROM (");

            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => 
                ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    queryText.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = Conversion.PlatformToSchema(platform);

                queryText.Append("SELECT ");
                // The inner select groups by match id and root id, so each of its rows is one
                // match together with its distinct player count.
                queryText.Append("h.mid, ");
                queryText.Append("ugcm.RootContentId AS RootContentId, ");
                queryText.Append("COUNT(DISTINCT(h.AccountId)) AS ParticipantCount ");
                queryText.AppendFormat("FROM {0}.Telemetry_Gta5_JOB job ", schema);
                queryText.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=job.SubmissionId ", schema);
                AddUGCMissionJoin(queryText, "job.PublicContentId", "PublicContentId, RootContentId");
                AddRestrictions(queryText, platform, parameters, "job",
                    String.Format("ugcm.RootContentId IN ('{0}')", JoinQuotedIds(rootIds)),
                    String.Format("((job.MatchType = {0} AND job.RaceType IN (100)) OR job.MatchType != {0})", 2));
                queryText.Append("GROUP BY h.mid, ugcm.RootContentId ");
            }

            queryText.Append(") AS PlayersPerMatch ");
            queryText.Append("GROUP BY RootContentId, ParticipantCount;");

            return queryText.ToString();
        }

        private void AddMissionDeaths(VerticaConnection conn, FreemodeTelemetryParams parameters,
            TutorialData data)
        {
            using (VerticaCommand command = conn.CreateCommand())
            {
                command.CommandText = CreateMissionDeathsQuery(parameters);
                using (VerticaDataReader reader = command.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        // Death rows carry no root id, because the query already limits matches to
                        // tutorial mission ids. Every row therefore goes to the mission side,
                        // keyed by gamer count, and AverageDeaths is overwritten rather than added
                        // to.
                        uint count = reader.GetUInt32(0);
                        float deaths = reader.GetFloat(1);
                        if (!data.MissionPlayerDetails.ParticipantInfo.ContainsKey(count))
                        {
                            data.MissionPlayerDetails.ParticipantInfo[count] = new ParticipantInfo();
                        }

                        data.MissionPlayerDetails.ParticipantInfo[count].AverageDeaths = deaths;
                    }
                }
            }
        }

        private string CreateMissionDeathsQuery(FreemodeTelemetryParams parameters)
        {
            StringBuilder queryText = new StringBuilder();
            queryText.Append("SELECT ");
            queryText.Append("NumGamers, ");
            // A match with no row in the deaths sub-select gets NULL from the LEFT JOIN. IFNULL
            // turns that into 0, so the match still counts toward the average.
            queryText.Append("AVG(IFNULL(NumDeaths, 0))  AS AverageDeaths ");
            queryText.Append("FROM (");

            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item =>
                ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    queryText.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = Conversion.PlatformToSchema(platform);

                queryText.Append("SELECT NumGamers, NumDeaths ");
                queryText.Append("FROM ( ");

                // The gamers-per-match sub-select uses only tutorial mission root ids and excludes
                // match id 0.
                queryText.Append("SELECT h.mid AS mid, COUNT(DISTINCT(h.AccountId)) AS NumGamers ");
                queryText.Append(String.Format("FROM {0}.Telemetry_Gta5_JOB job ", schema));
                queryText.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=job.SubmissionId ", schema));
                AddUGCMissionJoin(queryText, "job.PublicContentId", "PublicContentId, RootContentId");
                AddRestrictions(queryText, platform, parameters, "job", "h.mid != 0",
                    String.Format("ugcm.RootContentId IN ('{0}')", JoinQuotedIds(parameters.TutorialMissionRootContentIds)));
                queryText.Append("GROUP BY h.mid ");

                queryText.Append(") AS GamersPerMatch ");
                queryText.Append("LEFT JOIN ( ");

                // Deaths are counted per match over every death row with a non-zero match id, not
                // just tutorial ones. The join on match id to GamersPerMatch then keeps only
                // deaths from tutorial matches.
                queryText.Append("SELECT h.mid AS mid, COUNT(d.TupleId) AS NumDeaths ");
                queryText.Append(String.Format("FROM {0}.Telemetry_Gta5_DEATH d ", schema));
                queryText.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=d.SubmissionId ", schema));
                AddRestrictions(queryText, platform, parameters, "d", "h.mid != 0");
                queryText.Append("GROUP BY h.mid ");

                queryText.Append(") AS DeathsPerMatch ");
                queryText.Append("ON GamersPerMatch.mid = DeathsPerMatch.mid ");
            }

            queryText.Append(") AS AllStats ");
            queryText.Append("GROUP BY NumGamers;");

            return queryText.ToString();
        }

        private void AddJobDetails(VerticaConnection conn, FreemodeTelemetryParams parameters,
            TutorialData data)
        {
            // Each row becomes one FreemodeMatchVariantSummary appended to TutorialJobs. The
            // column positions read here follow the select list in CreateJobQuery, so a change to
            // either side must be matched in the other.
            VerticaCommand command = conn.CreateCommand();
            command.CommandText = CreateJobQuery(parameters);
            VerticaDataReader reader = command.ExecuteReader();

            while (reader.Read())
            {
                FreemodeMatchVariantSummary summary = new FreemodeMatchVariantSummary();
                summary.UGCIdentifier = reader.GetString(0);
                summary.Name = reader.GetString(1);
                summary.Description = reader.GetString(2);
                summary.Creator = reader.GetString(3);
                summary.CreatorPlatform = (TELLAVOPlatform)reader.GetInt32(4);
                summary.CreatedDate = reader.GetDateTime(5);
                summary.StartCoordinates.X = reader.GetFloat(6);
                summary.StartCoordinates.Y = reader.GetFloat(7);
                summary.StartCoordinates.Z = reader.GetFloat(8);
                summary.Category = (FreemodeMissionCategory)reader.GetInt32(9);
                // Column 10 is PublishedDate, and a job counts as published exactly when that date
                // is not NULL.
                summary.IsPublished = (!(reader[10] == System.DBNull.Value));
                // Column 11 is the rating average; when it is NULL, AverageRating is left unset.
                if (reader[11] != System.DBNull.Value)
                {
                    summary.AverageRating = reader.GetFloat(11);
                }
                summary.TimeSpentPlaying = reader.GetUInt64(12);
                summary.TimesPlayed = reader.GetUInt64(13);
                // In the select list, column 14 is TotalPlayers and column 15 is UniquePlayers.
                // The indexes here match that order, even though the assignments are written the
                // other way round.
                summary.UniqueGamers = reader.GetUInt64(15);
                summary.TotalGamers = reader.GetUInt64(14);
                summary.TotalXP = (reader.GetDecimal(16));

                data.TutorialJobs.Add(summary);
            }
        }

        private string CreateJobQuery(FreemodeTelemetryParams parameters)
        {
            StringBuilder queryText = new StringBuilder();
            queryText.Append("SELECT ");
            queryText.Append("MissionMetadata.PublicContentId, MissionMetadata.ContentName, MissionMetadata.Description, ");
            queryText.Append("AllPlayerAccounts.UserName, MissionMetadata.PlatformId AS CreatorPlatform, MissionMetadata.CreatedDate, ");
            queryText.Append("MissionMetadata.Data_Gen_StartX, MissionMetadata.Data_Gen_StartY, MissionMetadata.Data_Gen_StartZ, ");
            queryText.Append("MissionMetadata.CategoryId, MissionMetadata.PublishedDate, ");
            queryText.Append("RatingInfo.RatingAverage, ");
            queryText.Append("JobsPerformed.TimeSpentPlaying, JobsPerformed.TimesPlayed, JobsPerformed.TotalPlayers, ");
            queryText.Append("JobsPerformed.UniquePlayers, JobsPerformed.TotalXP ");
            queryText.Append("FROM (");

            // This level sums the per-platform figures for each PublicContentId, leaving one row
            // per job.
            queryText.Append("SELECT ");
            queryText.Append("PublicContentId, SUM(TimeSpentPlaying) AS TimeSpentPlaying, SUM(TimesPlayed) AS TimesPlayed, ");
            queryText.Append("SUM(UniquePlayers) AS UniquePlayers, SUM(TotalPlayers) AS TotalPlayers, SUM(TotalXP) AS TotalXP ");
            queryText.Append("FROM ( ");

            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => 
                ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    queryText.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = Conversion.PlatformToSchema(platform);

                queryText.Append("SELECT ");
                queryText.Append("job.PublicContentId, ");
                queryText.Append("SUM(IFNULL(job.MatchDuration, 0))/1000 AS TimeSpentPlaying, ");
                queryText.Append("COUNT(DISTINCT h.mid) AS TimesPlayed, ");
                queryText.Append("COUNT(DISTINCT h.AccountId) AS UniquePlayers, ");
                queryText.Append("COUNT(h.AccountId) AS TotalPlayers, ");
                queryText.Append("SUM(job.XP) AS TotalXP ");
                queryText.AppendFormat("FROM {0}.Telemetry_Gta5_JOB job ", schema);
                queryText.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=job.SubmissionId ", schema);
                // Only job rows with MatchType above 100 are counted here, and no tutorial id
                // filter is applied.
                AddRestrictions(queryText, platform, parameters, "job", "job.MatchType > 100");
                queryText.Append("GROUP BY job.PublicContentId ");
            }
            queryText.Append(") PerPlatformJobsPerformed ");
            queryText.Append("GROUP BY PublicContentId ");

            queryText.Append(") JobsPerformed ");

            queryText.Append("INNER JOIN ( ");
            // ROW_NUMBER, ordered by UpdatedDate descending, gives the newest metadata row for
            // each PublicContentId the number 1, and the join keeps only that row.
            queryText.Append("SELECT *, ROW_NUMBER() OVER(PARTITION BY PublicContentId ORDER BY UpdatedDate DESC) AS HistoryIndex ");
            queryText.Append("FROM ugc.gta5mission_metadata ");
            queryText.Append(") AS MissionMetadata ON MissionMetadata.HistoryIndex=1 AND MissionMetadata.PublicContentId=JobsPerformed.PublicContentId ");

            queryText.Append("INNER JOIN ");
            queryText.Append("( ");
            // Picks the newest account row for each AccountId and PlatformId, using CreatedDate
            // where LastUpdatedDate is NULL. The creator name is taken from this row through
            // UserId.
            queryText.Append("SELECT UserId, UserName, ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY ISNULL(LastUpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
            queryText.Append("FROM SocialClub.PlayerAccount ");
            queryText.Append(") AllPlayerAccounts ON MissionMetadata.HistoryIndex=1 AND AllPlayerAccounts.HistoryIndex=1 AND MissionMetadata.UserId=AllPlayerAccounts.UserId ");

            // Because this is an INNER JOIN, jobs without a rating row are dropped, just as jobs
            // lacking metadata or a creator account are.
            queryText.Append("INNER JOIN ( ");
            queryText.Append("SELECT RatingAverage, ContentId, ROW_NUMBER() OVER(PARTITION BY ContentId ORDER BY UpdatedDate DESC) AS HistoryIndex ");
            queryText.Append("FROM ugc.gta5mission_StatsByContentId rating ");
            queryText.Append(") RatingInfo ON RatingInfo.HistoryIndex=1 AND RatingInfo.ContentId=MissionMetadata.ContentId;");

            return queryText.ToString();
        }

        /// <summary>
        /// Joins content ids for use inside a quoted SQL list, escaping embedded quotes.
        /// </summary>
        private static string JoinQuotedIds(IEnumerable<String> ids)
        {
            // Ids are joined with ', ' and each single quote is doubled, so the caller's
            // surrounding quotes turn {"a", "b'c"} into IN ('a', 'b''c').
            return String.Join("', '", ids.Select(id => id == null ? null : id.Replace("'", "''")));
        }
        #endregion // Query Construction Methods
    } // MPTutorialReport
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats namespace
