/*
 * Builds the mission participant report by running three SQL queries against the per-platform
 * telemetry schemas and merging their rows into one MissionParticipantStats object. Generate first
 * loads metadata for the missions that had matching job rows, then loads totals over all matches,
 * then loads the same totals split by how many distinct accounts took part in each match. Each
 * query unions one subquery per platform that passes ShouldQueryPlatform and sums the per-platform
 * rows again by key. All three filter job rows with the same three conditions, so the metadata,
 * overall and per-count figures describe the same set of jobs.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Model.Telemetry.Online;
using LORVIVIO.Statistics.Common.Model.UGC;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.DataAccess;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Online
{
    /// <summary>
    /// Report that finds mission participant information from the telemetry jobs and matches
    /// tables for jobs that have no mode; which stores mission content.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class MissionParticipantReport :
        PlayerStats.PlayerStatsReportBase<MissionParticipantStats, TelemetryParams>
    {
        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="MissionParticipantReport"/> class.
        /// </summary>
        public MissionParticipantReport()
            : base(ReportNames.MissionParticipantReport)
        {
        }
        #endregion Constructor(s)

        #region Overridable Methods

        /// <summary>
        /// Executes the telemetry query contained within the specified session using the custom
        /// parameters specified in the parameters, mapping the retrieved data into a list of
        /// mission stats objects.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected override MissionParticipantStats Generate(ISession session, TelemetryParams parameters)
        {
            // Metadata is loaded separately from the counts. It holds only missions whose latest
            // metadata row and creator account row both join, so a content id can appear in the
            // counts but be absent here.
            MissionParticipantStats stats = new MissionParticipantStats();
            stats.MissionData.AddRange(session.RetrieveAll<BasicMissionMetadata>(
                new StringQuery(this.CreateMissionMetadataQuery(parameters))));
            // The first participant entry holds totals across all matches regardless of size,
            // built from the query without the participant count column.
            MissionParticipantStat any_player = new MissionParticipantStat();
            any_player.Name = "Any Player Count";
            any_player.MissionResultStats.AddRange(session.RetrieveAll<MissionParticipantMissionStat>(
                new StringQuery(this.CreateJobsPerformedQuery(parameters, false))));
            stats.ParticipantStats.Add(any_player);

            // Groups per-participant rows by the number of distinct accounts in the match,
            // creating one named entry per count the first time that count is seen. For rows (2,
            // A), (3, A) and (2, B), this yields a "2 Players" entry with missions A and B and a
            // "3 Players" entry with mission A.
            IDictionary<uint, MissionParticipantStat> perParticipantCountStats =
                new Dictionary<uint, MissionParticipantStat>();
            foreach (PerParticipantStat stat in session.RetrieveAll<PerParticipantStat>(
                new StringQuery(this.CreateJobsPerformedQuery(parameters, true))))
            {
                MissionParticipantStat participantStat;
                if (!perParticipantCountStats.TryGetValue(stat.ParticipantCount, out participantStat))
                {
                    participantStat = new MissionParticipantStat();
                    participantStat.Name = String.Format("{0} Players", stat.ParticipantCount);
                    perParticipantCountStats.Add(stat.ParticipantCount, participantStat);
                }

                // The stored row is a plain MissionParticipantMissionStat. The participant count
                // is kept only in the dictionary key and the entry's name.
                participantStat.MissionResultStats.Add(
                    new MissionParticipantMissionStat()
                    {
                        PublicContentId = stat.PublicContentId,
                        TimesPerformed = stat.TimesPerformed,
                        TimesPassed = stat.TimesPassed,
                        TimesFailed = stat.TimesFailed,
                        TimesOver = stat.TimesOver
                    }
                );
            }

            // Per-count entries follow the all-players entry. Their order comes from dictionary
            // enumeration, not from sorting by count.
            stats.ParticipantStats.AddRange(perParticipantCountStats.Values);
            return stats;
        }
        #endregion  // Overridable Methods

        #region Query Creation Methods
        /// <summary>
        /// Using the given telemetry parameters object, creates the query string for getting
        /// all the mission information.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private string CreateJobsPerformedQuery(TelemetryParams parameters, bool perParticipant)
        {
            // The perParticipant flag adds ParticipantCount to the select list, to the
            // per-platform GROUP BY and to the outer GROUP BY together. The three must change in
            // step, or the SQL would group on a column it does not select or select an ungrouped
            // one.
            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT ");
            if (perParticipant)
            {
                builder.Append("ParticipantCount, ");
            }
            builder.Append("PublicContentId, ");
            builder.Append("SUM(TimesPerformed) AS TimesPerformed, ");
            builder.Append("SUM(TimesPassed) AS TimesPassed, ");
            builder.Append("SUM(TimesFailed) AS TimesFailed, ");
            builder.Append("SUM(TimesOver) AS TimesOver ");
            // The outer query re-sums the per-platform rows, because the same content id, and
            // count, can come back once per platform from the UNION ALL.
            builder.Append("FROM (");

            // first places UNION ALL only between platform subqueries, never before the first one.
            bool first = true;
            foreach (TELLAVO.TELLAVOPlatform platform in
                parameters.Platforms.Where(item =>
                    this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    builder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string platformSchema = Util.Conversion.PlatformToSchema(platform);
                builder.Append("SELECT ");
                if (perParticipant)
                {
                    builder.Append("ParticipantsPerMatch.ParticipantCount, ");
                }
                builder.Append("job.PublicContentId, ");
                builder.Append("COUNT(*) AS TimesPerformed, ");
                // Each job row adds to TimesPerformed and to at most one outcome column: a null or
                // 0 Result counts as passed, 2 as failed and 1 as over, and any other value counts
                // only in TimesPerformed. For results 0, null, 2 and 5, that gives performed 4,
                // passed 2, failed 1 and over 0.
                builder.Append("SUM(CASE WHEN IFNULL(job.Result,0)=0 THEN 1 ELSE 0 END) AS TimesPassed, ");
                builder.Append("SUM(CASE WHEN job.Result=2 THEN 1 ELSE 0 END) AS TimesFailed, ");
                builder.Append("SUM(CASE WHEN job.Result=1 THEN 1 ELSE 0 END) AS TimesOver ");
                builder.AppendFormat(
                    "FROM {0}.Telemetry_Gta5_JOB job ", platformSchema);
                builder.AppendFormat(
                    "INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=job.SubmissionId ",
                    platformSchema);
                // The derived table counts distinct accounts per match id over the same filtered
                // job rows, then joins back on h.mid, so every job row of a match is tagged with
                // that match's player count. If accounts 1, 2 and 3 submit job rows for one match,
                // each of those rows gets ParticipantCount 3.
                if (perParticipant)
                {
                    builder.Append("INNER JOIN (");
                    builder.Append("SELECT ");
                    builder.Append("h.mid AS MatchId, ");
                    builder.Append("COUNT(DISTINCT h.AccountId) AS ParticipantCount ");
                    builder.AppendFormat(
                        "FROM {0}.Telemetry_Gta5_JOB job ", platformSchema);
                    builder.AppendFormat(
                        "INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=job.SubmissionId ",
                        platformSchema);
                    // Add the query restrictions
                    AddRestrictions(builder, platform, parameters, "job", new string[]{
                        "job.MatchType = 0", "h.mid != 0", "job.PublicContentId IS NOT NULL"
                    });
                    builder.Append("GROUP BY h.mid ");
                    builder.Append(") AS ParticipantsPerMatch ON ParticipantsPerMatch.MatchId=h.mid ");
                }

                // Add the query restrictions
                AddRestrictions(builder, platform, parameters, "job", new string[]{
                    "job.MatchType = 0", "h.mid != 0", "job.PublicContentId IS NOT NULL"
                });
                // Groups each platform's rows by content id, and also by participant count when
                // requested, before the union.
                builder.AppendFormat(
                    "GROUP BY {0} ", perParticipant ? 
                    "ParticipantCount, job.PublicContentId" : 
                    "job.PublicContentId");
            }

            builder.Append(") AS AllStats ");
            builder.AppendFormat(
                "GROUP BY {0};", perParticipant ? "ParticipantCount, PublicContentId" : "PublicContentId");
            return builder.ToString();
        }

        /// <summary>
        /// Using the given telemetry parameters object, creates the query string for getting
        /// all the mission meta data for the missions that had jobs in the telemetry data.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private string CreateMissionMetadataQuery(TelemetryParams parameters)
        {
            // Collects content ids from the filtered job rows on each platform, then joins them to
            // the newest metadata row and the newest creator account row.
            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT ");
            // DISTINCT removes the duplicates that arise when the same content id is returned by
            // more than one platform's subquery.
            builder.Append("DISTINCT MissionMetadata.PublicContentId, ");
            builder.Append("MissionMetadata.Type, ");
            builder.Append("MissionMetadata.SubType, ");
            builder.Append("MissionMetadata.Name, ");
            builder.Append("MissionMetadata.Description, ");
            builder.Append("PlayerInfo.UserName AS CreatorName, ");
            builder.Append("PlayerInfo.PlatformId AS CreatorPlatform ");
            builder.Append("FROM (");
            bool first = true;
            foreach (TELLAVO.TELLAVOPlatform platform in
                parameters.Platforms.Where(item =>
                    this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    builder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string platformSchema = Util.Conversion.PlatformToSchema(platform);
                // Only content ids are needed here, and DISTINCT keeps each platform's list to one
                // row per id before the union.
                builder.Append("SELECT DISTINCT job.PublicContentId ");
                builder.AppendFormat(
                    "FROM {0}.Telemetry_Gta5_JOB job ", platformSchema);
                builder.AppendFormat(
                    "INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=job.SubmissionId ",
                    platformSchema);
                // Add the query restrictions
                AddRestrictions(builder, platform, parameters, "job", new string[]{
                    "job.MatchType = 0", "h.mid != 0", "job.PublicContentId IS NOT NULL"
                });
            }

            builder.Append(") AS JobsPerformed ");
            builder.Append("INNER JOIN (");
            builder.Append(
                "SELECT PublicContentId, Data_Gen_Type AS Type, Data_Gen_SubType AS SubType, ContentName AS Name, Description, UserId, PlatformId, ");
            // Numbers the metadata rows of each content id from the latest UpdatedDate down, so
            // the join on HistoryIndex = 1 keeps only the most recent version of each mission.
            builder.Append(
                "ROW_NUMBER() OVER(PARTITION BY PublicContentId ORDER BY UpdatedDate DESC) AS HistoryIndex ");
            builder.Append(
                "FROM ugc.gta5mission_metadata ");
            builder.Append(
                ") AS MissionMetadata ON MissionMetadata.HistoryIndex = 1 AND MissionMetadata.PublicContentId=JobsPerformed.PublicContentId ");
            builder.Append("INNER JOIN (");
            builder.Append(
                "SELECT UserId, UserName, PlatformId, ");
            // Uses the same ranking for accounts: the newest row per AccountId and PlatformId,
            // ordered by LastUpdatedDate and falling back to CreatedDate when that is null.
            builder.Append(
                "ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY ISNULL(LastUpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
            builder.Append(
                "FROM SocialClub.PlayerAccount ");
            // The creator is matched on both UserId and PlatformId from the chosen metadata row,
            // and missions without a matching account row drop out of the result.
            builder.Append(
                ") AS PlayerInfo ON PlayerInfo.HistoryIndex = 1 AND MissionMetadata.UserId=PlayerInfo.UserId AND MissionMetadata.PlatformId=PlayerInfo.PlatformId;");
            return builder.ToString();
        }

        #endregion // Query Creation Methods

        #region Private Classes
        /// <summary>
        /// Provides extra information about per participant count mission stats.
        /// </summary>
        private class PerParticipantStat : MissionParticipantMissionStat
        {
            /// <summary>
            /// Number of players that took part in the matches these stats cover.
            /// </summary>
            public uint ParticipantCount { get; set; }
        }
        #endregion // Private Classes
    }
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Online
