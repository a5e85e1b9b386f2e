/*
 * Builds historical betting statistics from Vertica telemetry through a session that maps query
 * rows into stat objects. Generate runs two SQL queries. One groups bets, paired with their job
 * outcomes, by time interval. The other counts bets per commission rate. Each query builds one
 * SELECT per selected platform, joins them with UNION ALL and re-aggregates outside. When any
 * mission filter is set, each query also joins to the newest metadata row of each user-generated
 * mission so those filters can apply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Model;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Vertica.Dto;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.DataAccess;
using LORVIVIO.Statistics.VerticaServices.Util;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    [Export(typeof(IVerticaReport))]
    internal class MPBettingReport : 
        PlayerStatsReportBase<HistoricalBettingStats, MPBettingParams>
    {
        #region Constructor(s)
        public MPBettingReport()
            : base(ReportNames.MPBettingReport)
        {
        }
        #endregion // Constructor(s)

        #region Overridden Methods
        /// <summary>
        /// This override takes an ISession and lets RetrieveAll map the rows, instead of reading
        /// them by hand. The interval rows are sorted before the rake rows are added.
        /// </summary>
        protected override HistoricalBettingStats Generate(ISession session, MPBettingParams parameters)
        {
            HistoricalBettingStats stats = new HistoricalBettingStats();

            // The Values collection is cast to List so it can be sorted in place using
            // HistoricalBettingStat's own ordering.
            stats.Values.AddRange(session.RetrieveAll<HistoricalBettingStat>(new StringQuery(CreateBetsQuery(parameters))));
            (stats.Values as List<HistoricalBettingStat>).Sort();

            // In each rake row, Key is a commission rate and Value is the number of bets made at
            // that rate.
            stats.Rakes.AddRange(session.RetrieveAll<KeyValueStat<Single, UInt64>>(new StringQuery(CreateRakeQuery(parameters))));
            return stats;
        }

        /// <summary>
        /// Creates a query that will returns all of the stats related to betting made
        /// between the specified dates
        /// </summary>
        private String CreateBetsQuery(MPBettingParams parameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("SELECT ");
            builder.AppendFormat("StartInterval, ");
            builder.AppendFormat("SUM(BetsMade) AS BetsMade, ");
            builder.AppendFormat("SUM(BetsThatWon) AS BetsThatWon, ");
            builder.AppendFormat("SUM(AmountBet) AS AmountBet, ");
            builder.AppendFormat("SUM(AmountWon) AS AmountWon, ");
            builder.AppendFormat("SUM(SolvitraCommission) AS SolvitraCommission ");
            builder.AppendFormat("FROM (");
            // Now go through each platform piece by piece
            Boolean first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    builder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }
                String platformSchema = platform.PlatformToSchema();
                builder.Append("SELECT ");
                // StartInterval comes from CreateDateTimeGroupQuery, applied to the job's DateTime
                // column under the requested GroupMode. The interval is therefore taken from the
                // job, not from the bet.
                builder.AppendFormat("{0} AS StartInterval, ", CreateDateTimeGroupQuery(parameters.GroupMode, "DateTime"));
                builder.AppendFormat("SUM(BetData.BetsMade) AS BetsMade, ");
                builder.AppendFormat("SUM(JobData.BetWon) AS BetsThatWon, ");
                builder.AppendFormat("SUM(BetData.AmountBet) AS AmountBet, ");
                builder.AppendFormat("SUM(JobData.AmountWon) AS AmountWon, ");
                builder.AppendFormat("SUM(BetData.SolvitraCommission) AS SolvitraCommission ");
                builder.AppendFormat("FROM ( ");
                // BetData collapses bets to one row per mid and account. For example, bets of 1000
                // at rate 0.05 and 200 with a NULL rate give AmountBet 1200 and SolvitraCommission
                // 50.
                builder.AppendFormat("SELECT h.mid, h.AccountId, COUNT(*) AS BetsMade, SUM(rb.Amount) AS AmountBet, ");
                // The commission is calculated per bet by multiplying its amount with its rate.
                // It shouldn't make too much of a difference as the same rates should be used across the board
                builder.AppendFormat("SUM(rb.Amount * IFNULL(rb.Commission, 0)) AS SolvitraCommission ");
                builder.AppendFormat("FROM {0}.Telemetry_Gta5_TELLAVO_BET rb ", platformSchema);
                builder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=rb.SubmissionId ", platformSchema);
                // h.mid != 0 keeps only headers with a non-zero mid, because mid is half of the
                // key that links bets to jobs.
                AddRestrictions(builder, platform, parameters, "rb", new String[] { "h.mid != 0" });
                builder.AppendFormat("GROUP BY h.mid, h.AccountId ");
                builder.AppendFormat(") AS BetData ");

                { // Join the bets with the jobs that were being bet on
                    builder.AppendFormat("INNER JOIN ( ");
                    // A NULL BetWinnings counts as 0 won. BetWon is 0 when WinningBetWagerAmount
                    // is 0 and 1 otherwise, so a wager of 250 gives 1.
                    builder.AppendFormat("SELECT h.mid, h.AccountId, job.DateTime AS DateTime, IFNULL(job.BetWinnings, 0) AS AmountWon, ");
                    builder.AppendFormat("CASE WHEN job.WinningBetWagerAmount = 0 THEN 0 ELSE 1 END AS BetWon ");
                    builder.AppendFormat("FROM {0}.Telemetry_Gta5_JOB job ", platformSchema);
                    builder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=job.SubmissionId ", platformSchema);

                    { // Now do any UGC joining to the job table
                        IList<String> extraRestrictions = new List<String>();
                        extraRestrictions.Add("h.mid != 0");
                        if (RequiresUGCJoin(parameters))
                        {
                            builder.AppendFormat("INNER JOIN ( ");
                            // ROW_NUMBER numbers each content id's rows from the most recent
                            // update first, falling back to the creation date. HistoryIndex=1 then
                            // keeps one row per content id, so the join does not multiply job
                            // rows.
                            builder.AppendFormat("SELECT PublicContentId, CategoryId, CreatedDate, PublishedDate, ROW_NUMBER() OVER(PARTITION BY PublicContentId ORDER BY IFNULL(UpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
                            builder.AppendFormat("FROM {0}.gta5mission_metadata ", Conversion.UGCSchema());
                            builder.AppendFormat(") AS UGCInfo ON UGCInfo.HistoryIndex=1 AND UGCInfo.PublicContentId=job.PublicContentId ");
                            // Conditions that name UGCInfo are added only here, where the UGCInfo
                            // join exists.
                            extraRestrictions.AddRange(GetUGCRestrictions(parameters));
                        }

                        AddRestrictions(builder, platform, parameters, "job", extraRestrictions);
                    }

                    builder.AppendFormat(") AS JobData ");
                    // Each BetData row pairs with every JobData row that has the same mid and
                    // account.
                    builder.AppendFormat("ON BetData.mid=JobData.mid AND BetData.AccountId=JobData.AccountId ");
                    // The inner grouping is per interval within one platform, and the outer query
                    // sums the intervals across platforms.
                    builder.AppendFormat("GROUP BY StartInterval ");
                }
            }

            builder.Append(") AS AllStats ");
            builder.Append("GROUP BY StartInterval;");
            return builder.ToString();
        }
        #endregion

        #region Query Methods
        /// <summary>
        /// Returns true when any of the five mission filters is set. UGCIdentifiers and
        /// MissionCategories must be non-null because Any is called on them.
        /// </summary>
        private Boolean RequiresUGCJoin(MPBettingParams parameters)
        {
            if (parameters.UGCIdentifiers.Any() == true ||
                parameters.MissionCategories.Any() == true ||
                parameters.MissionCreatedStart != null ||
                parameters.MissionCreatedEnd != null ||
                parameters.MissionPublishedOnly != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Yields WHERE fragments lazily, and they are produced when AddRange enumerates them. The
        /// CreatedDate range yields at most one fragment.
        /// </summary>
        private IEnumerable<String> GetUGCRestrictions(MPBettingParams parameters)
        {
            if (parameters.UGCIdentifiers.Any() == true)
            {
                // Each identifier becomes a quoted literal with its apostrophes doubled, and a
                // null becomes an empty string. For example, A and B's give ('A', 'B''s').
                yield return String.Format("UGCInfo.PublicContentId IN ('{0}')", String.Join("', '", parameters.UGCIdentifiers.Select(item => (item ?? String.Empty).Replace("'", "''"))));
            }

            if (parameters.MissionCategories.Any() == true)
            {
                // Each category is cast to Int32 and written as a bare number.
                yield return String.Format("UGCInfo.CategoryId IN ({0})", String.Join(", ", parameters.MissionCategories.Select(item => (Int32)item)));
            }

            // The "u" format writes the universal sortable form, such as 2020-01-31 00:00:00Z.
            // Both bounds give an inclusive BETWEEN, and a single bound gives an open-ended range.
            if (parameters.MissionCreatedStart != null && parameters.MissionCreatedEnd != null)
            {
                yield return String.Format("UGCInfo.CreatedDate BETWEEN '{0}' AND '{1}'", parameters.MissionCreatedStart.Value.ToString("u"), parameters.MissionCreatedEnd.Value.ToString("u"));
            }
            else if (parameters.MissionCreatedStart != null)
            {
                yield return String.Format("UGCInfo.CreatedDate >= '{0}'", parameters.MissionCreatedStart.Value.ToString("u"));
            }
            else if (parameters.MissionCreatedEnd != null)
            {
                yield return String.Format("UGCInfo.CreatedDate <= '{0}'", parameters.MissionCreatedEnd.Value.ToString("u"));
            }

            if (parameters.MissionPublishedOnly != null)
            {
                // True keeps only published missions, and false keeps only missions without a
                // PublishedDate.
                yield return String.Format("UGCInfo.PublishedDate {0}", parameters.MissionPublishedOnly.Value == true ? "IS NOT NULL" : "IS NULL");
            }
        }

        /// <summary>
        /// The Key and Value aliases match the KeyValueStat properties that the session fills.
        /// </summary>
        private String CreateRakeQuery(MPBettingParams parameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT Commission AS Key, COUNT(*) AS Value ");
            builder.Append("FROM (");
            // Now go through each platform piece by piece
            Boolean first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    builder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }
                String platformSchema = platform.PlatformToSchema();
                builder.Append("SELECT rb.Commission ");
                builder.AppendFormat("FROM {0}.Telemetry_Gta5_TELLAVO_BET rb ", platformSchema);
                builder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=rb.SubmissionId ", platformSchema);

                { // Now do any UGC joining to the job table
                    IList<String> extraRestrictions = new List<String>();
                    extraRestrictions.Add("h.mid != 0");
                    if (RequiresUGCJoin(parameters))
                    {
                        // Bets carry no content id, so the bet's header is joined to any header
                        // with the same mid and account, then to that header's jobs, to reach
                        // PublicContentId. A bet appears once per matching job row.
                        builder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h2 ON h.mid=h2.mid AND h.AccountId=h2.AccountId ", platformSchema);
                        builder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_JOB j ON h2.SubmissionId=j.SubmissionId ", platformSchema);
                        builder.AppendFormat("INNER JOIN ( ");
                        builder.AppendFormat("SELECT PublicContentId, CategoryId, CreatedDate, PublishedDate, ROW_NUMBER() OVER(PARTITION BY PublicContentId ORDER BY IFNULL(UpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
                        builder.AppendFormat("FROM {0}.gta5mission_metadata ", Conversion.UGCSchema());
                        builder.AppendFormat(") AS UGCInfo ON UGCInfo.HistoryIndex=1 AND UGCInfo.PublicContentId=j.PublicContentId ");
                        extraRestrictions.AddRange(GetUGCRestrictions(parameters));
                    }

                    // The restrictions use the rb alias and include h.mid != 0 and, when the join
                    // is present, the mission conditions.
                    AddRestrictions(builder, platform, parameters, "rb", extraRestrictions);
                }
            }

            builder.Append(") AS AllStats ");
            builder.Append("GROUP BY Commission;");
            return builder.ToString();
        }
        #endregion

        #region Inner Classes
        private class IntermediateStat : HistoricalBettingStat
        {
            public DateTime StartInterval { get; set; }
        }
        #endregion
    }
}
