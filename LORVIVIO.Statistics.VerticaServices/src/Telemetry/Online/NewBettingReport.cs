/*
 * Builds historical betting totals per time interval, plus a count of bet rows per commission
 * rate, by generating two SQL queries over the per-platform telemetry schemas and optional mission
 * metadata. CreateQuery works per match: it totals MATCH_BET spend rows, attaches the highest
 * recorded commission and the BETS earn rows for the same match, and groups matches into
 * intervals. It then re-sums those intervals across platforms. When any mission filter is set,
 * RequiresUGCJoin and GetUGCRestrictions add a join that keeps only matches or bet rows tied to
 * jobs whose latest mission metadata passes the filters, and both queries use the same pair of
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Model;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Vertica.Dto;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.DataAccess;
using LORVIVIO.Statistics.VerticaServices.Util;
using LORVIVIO.Base.Extensions;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Online
{
    /// <summary>
    /// Represents a report that gets all information about the betting events and rewards that
    /// shown what has been betting on (and won).
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class NewBettingReport :
        PlayerStats.PlayerStatsReportBase<HistoricalBettingStats, MPBettingParams>
    {
        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="NewBettingReport"/> class.
        /// </summary>
        public NewBettingReport()
            : base(ReportNames.NewBettingReport)
        {
        }
        #endregion  // Constructor(s)
        
        #region Overridable Methods

        /// <summary>
        /// Executes the telemetry query contained within the specified session using the custom
        /// parameters specified in the parameters, mapping the retrieved data into a historical
        /// betting stats object.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected override HistoricalBettingStats Generate(
            ISession session, MPBettingParams parameters)
        {
            var stats = new HistoricalBettingStats();
            // Interval rows are loaded, then sorted in memory by the comparison
            // HistoricalBettingStat defines, since the SQL has no ORDER BY.
            stats.Values.AddRange(session.RetrieveAll<HistoricalBettingStat>(
                new StringQuery(this.CreateQuery(parameters))));

            (stats.Values as List<HistoricalBettingStat>).Sort();

            // Each rake row maps a Commission rate to the key and the number of bet rows with that
            // rate to the value.
            stats.Rakes.AddRange(session.RetrieveAll<KeyValueStat<float, UInt64>>(
               new StringQuery(this.CreateRakeQuery(parameters))));

            return stats;
        }
        #endregion  // Overriden Methods

        #region Query Creation Methods
        /// <summary>
        /// Using the given telemetry parameters object, creates the query string for getting
        /// information about the betting spend and earn telemetry events as well as betting spend
        /// rewards and associated spend objects.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private string CreateQuery(MPBettingParams parameters)
        {
            // The outer select renames the per-platform BetsPlaced and BetsWon columns to BetsMade
            // and BetsThatWon. It sums every column again per interval, because each platform
            // contributes its own row for the same StartInterval.
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("SELECT ");
            builder.AppendFormat("StartInterval, ");
            builder.AppendFormat("SUM(BetsPlaced) AS BetsMade, ");
            builder.AppendFormat("SUM(BetsWon) AS BetsThatWon, ");
            builder.AppendFormat("SUM(AmountBet) AS AmountBet, ");
            builder.AppendFormat("SUM(AmountWon) AS AmountWon, ");
            builder.AppendFormat("SUM(SolvitraCommission) AS SolvitraCommission ");
            builder.AppendFormat("FROM (");

            bool first = true;
            foreach (TELLAVO.TELLAVOPlatform platform in
                ((TelemetryParams)parameters).Platforms.Where(item =>
                    this.ShouldQueryPlatform(
                    item, ((TelemetryParams)parameters).GamerHandlePlatformPairs)))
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
                // StartInterval is computed from each match's DateTime, which is its latest bet
                // time, so all bets of one match fall into the same interval.
                builder.AppendFormat("{0} AS StartInterval, ",
                    CreateDateTimeGroupQuery(parameters.GroupMode, "DateTime"));
                builder.Append("SUM(BetData.BetsPlaced) AS BetsPlaced, ");
                builder.Append("SUM(IFNULL(WinData.BetsWon, 0)) AS BetsWon, ");
                builder.Append("SUM(BetData.AmountBet) AS AmountBet, ");
                builder.Append("SUM(IFNULL(WinData.AmountWon, 0)) AS AmountWon, ");
                // Commission is computed per match as the bet total times that match's commission
                // rate, or times 0.2 when the match has no TELLAVO_BET row. A bet total of 1000
                // with rate 0.1 gives 100, and 1000 with no rate row gives 200.
                builder.Append("SUM(BetData.AmountBet * IFNULL(CommissionData.Commission, 0.2)) AS SolvitraCommission ");
                builder.Append("FROM ( ");
                // BetData has one row per match, holding the bet count, the bet total and the
                // latest bet time. Rows with a null or 0 match id are excluded.
                builder.Append("SELECT s.MatchId, MAX(s.DateTime) AS DateTime, COUNT(*) AS BetsPlaced, SUM(s.Amount) AS AmountBet ");
                builder.AppendFormat("FROM {0}.Telemetry_Gta5Online_SPEND s ", platformSchema);
                builder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=s.SubmissionId ", platformSchema);
                // Add the query restrictions
                AddRestrictions(builder, platform, parameters, "s", new string[]{
                    "s.Action='MATCH_BET'", "IFNULL(s.MatchId, 0) != 0"
                });
                builder.Append("GROUP BY s.MatchId ");
                builder.Append(") AS BetData ");
                // The LEFT JOIN keeps matches that have no commission row, and MAX picks one rate
                // when a match has several.
                builder.Append("LEFT JOIN ( ");
                builder.Append("SELECT h.mid AS MatchId, MAX(rb.Commission) AS Commission ");
                builder.AppendFormat("FROM {0}.Telemetry_Gta5_TELLAVO_BET rb ", platformSchema);
                builder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=rb.SubmissionId ", platformSchema);
                // Add the query restrictions
                AddRestrictions(builder, platform, parameters, "rb", new string[]{
                    "h.mid != 0"
                });
                builder.Append("GROUP BY h.mid ");
                builder.Append(") AS CommissionData ON BetData.MatchId=CommissionData.MatchId ");
                // Winnings are joined the same way, so matches with bets but no winning earn rows
                // are still counted, with IFNULL turning their missing totals into 0.
                builder.Append("LEFT JOIN ( ");
                builder.Append("SELECT e.MatchId, COUNT(*) AS BetsWon, SUM(e.Amount) AS AmountWon ");
                builder.AppendFormat("FROM {0}.Telemetry_Gta5Online_EARN e ", platformSchema);
                builder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=e.SubmissionId ", platformSchema);
                // Add the query restrictions
                AddRestrictions(builder, platform, parameters, "e", new string[]{
                    "e.Action = 'BETS'", "IFNULL(e.MatchId, 0) != 0"
                });
                builder.Append("GROUP BY e.MatchId ");
                builder.Append(") AS WinData ON BetData.MatchId=WinData.MatchId ");
                // The mission filter is an INNER JOIN on match id, so matches with no job passing
                // the filters drop out entirely. DISTINCT yields at most one row per match, so the
                // sums are not multiplied by the number of qualifying jobs.
                if (this.RequiresUGCJoin(parameters))
                {
                    IList<string> restrictions = new List<string>();
                    restrictions.Add("h.mid != 0");
                    restrictions.AddRange(this.GetUGCRestrictions(parameters));

                    builder.Append("INNER JOIN ( ");
                    builder.Append("SELECT DISTINCT h.mid AS MatchId ");
                    builder.AppendFormat("FROM {0}.Telemetry_Gta5_JOB j ", platformSchema);
                    builder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=j.SubmissionId ", platformSchema);
                    builder.Append("INNER JOIN ( ");
                    // Only the newest metadata row per content id is tested against the filters,
                    // ranked by UpdatedDate or by CreatedDate when UpdatedDate is null.
                    builder.Append("SELECT PublicContentId, CategoryId, CreatedDate, PublishedDate, ROW_NUMBER() OVER(PARTITION BY PublicContentId ORDER BY IFNULL(UpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
                    builder.AppendFormat("FROM {0}.gta5mission_metadata ", Conversion.UGCSchema());
                    builder.AppendFormat(") AS MissionMetadata ON MissionMetadata.HistoryIndex=1 AND MissionMetadata.PublicContentId=j.PublicContentId ");
                    // AddRestrictions applies the h.mid and UGC conditions inside the job
                    // subquery, where the j, h and MissionMetadata aliases are in scope.
                    AddRestrictions(builder, platform, parameters, "j", restrictions);
                    builder.Append(") AS JobData ON BetData.MatchId=JobData.MatchId ");
                }
                builder.AppendFormat("GROUP BY StartInterval ");
            }

            builder.Append(") AS AllStats ");
            builder.Append("GROUP BY StartInterval;");
            return builder.ToString();
        }

        /// <summary>
        /// Determines whether we need to join against the ugc database in order to perform
        /// the queries the specified parameters describe.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private bool RequiresUGCJoin(MPBettingParams parameters)
        {
            // Any one set filter turns the join on, and MissionPublishedOnly set to false also
            // counts, since it asks for unpublished missions.
            return parameters.UGCIdentifiers.Any() ||
                parameters.MissionCategories.Any() ||
                parameters.MissionCreatedStart != null ||
                parameters.MissionCreatedEnd != null ||
                parameters.MissionPublishedOnly != null;
        }

        /// <summary>
        /// Constructs the ugc restrictions given the specified parameters object.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private IEnumerable<string> GetUGCRestrictions(MPBettingParams parameters)
        {
            // The conditions are produced lazily, but callers pass them straight to AddRange,
            // which reads the parameters at that point. Identifiers become SQL string literals,
            // with single quotes doubled and null turned into an empty string, so ab and c'd yield
            // MissionMetadata.PublicContentId IN ('ab', 'c''d').
            if (parameters.UGCIdentifiers.Any())
            {
                yield return String.Format(
                    "MissionMetadata.PublicContentId IN ('{0}')",
                    String.Join("', '", parameters.UGCIdentifiers.Select(
                        item => (item ?? String.Empty).Replace("'", "''"))));
            }

            if (parameters.MissionCategories.Any())
            {
                // Categories are written as their integer values.
                yield return String.Format(
                    "MissionMetadata.CategoryId IN ({0})",
                    String.Join(", ", parameters.MissionCategories.Select(item => (int)item)));
            }

            // Both bounds give an inclusive BETWEEN, a single bound gives an open-ended
            // comparison, and no bound adds nothing. Dates are written with the "u" format
            // specifier.
            if (parameters.MissionCreatedStart != null && parameters.MissionCreatedEnd != null)
            {
                yield return String.Format(
                    "MissionMetadata.CreatedDate BETWEEN '{0}' AND '{1}'",
                    parameters.MissionCreatedStart.Value.ToString("u"),
                    parameters.MissionCreatedEnd.Value.ToString("u"));
            }
            else if (parameters.MissionCreatedStart != null)
            {
                yield return String.Format(
                    "MissionMetadata.CreatedDate >= '{0}'",
                    parameters.MissionCreatedStart.Value.ToString("u"));
            }
            else if (parameters.MissionCreatedEnd != null)
            {
                yield return String.Format(
                    "MissionMetadata.CreatedDate <= '{0}'",
                    parameters.MissionCreatedEnd.Value.ToString("u"));
            }

            // true keeps only published missions, whose PublishedDate is not null, and false keeps
            // only unpublished ones.
            if (parameters.MissionPublishedOnly != null)
            {
                yield return String.Format(
                    "MissionMetadata.PublishedDate {0}",
                    parameters.MissionPublishedOnly.Value ? "IS NOT NULL" : "IS NULL");
            }
        }

        /// <summary>
        /// Creates the query string for getting a KeyValueStat for each rake (commission rate)
        /// seen in the telemetry data at the moment in time this is executed.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private string CreateRakeQuery(MPBettingParams parameters)
        {
            // Counts bet records per commission rate across all platforms. Each platform subquery
            // emits one Commission value per TELLAVO_BET row with a nonzero match id, and the
            // outer GROUP BY counts them, so rates 0.1, 0.1 and 0.2 give (0.1, 2) and (0.2, 1).
            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT Commission AS Key, COUNT(*) AS Value ");
            builder.Append("FROM (");

            bool first = true;
            foreach (TELLAVO.TELLAVOPlatform platform in
                ((TelemetryParams)parameters).Platforms.Where(item =>
                    this.ShouldQueryPlatform(
                    item, ((TelemetryParams)parameters).GamerHandlePlatformPairs)))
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
                builder.Append("SELECT rb.Commission ");
                builder.AppendFormat("FROM {0}.Telemetry_Gta5_TELLAVO_BET rb ", platformSchema);
                builder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=rb.SubmissionId ", platformSchema);

                IList<string> restrictions = new List<string>();
                restrictions.Add("h.mid != 0");
                // With mission filters set, each bet row is tied to jobs through a second header
                // alias, h2, for the same match and account, and then to the latest metadata of
                // those jobs. The UGC conditions are added to the list passed to AddRestrictions.
                if (this.RequiresUGCJoin(parameters))
                {
                    builder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h2 ON h.mid=h2.mid AND h.AccountId=h2.AccountId ", platformSchema);
                    builder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_JOB j ON h2.SubmissionId=j.SubmissionId ", platformSchema);
                    builder.AppendFormat("INNER JOIN ( ");
                    builder.AppendFormat("SELECT PublicContentId, CategoryId, CreatedDate, PublishedDate, ROW_NUMBER() OVER(PARTITION BY PublicContentId ORDER BY IFNULL(UpdatedDate, CreatedDate) DESC) AS HistoryIndex ");
                    builder.AppendFormat("FROM {0}.gta5mission_metadata ", Conversion.UGCSchema());
                    builder.AppendFormat(") AS MissionMetadata ON MissionMetadata.HistoryIndex=1 AND MissionMetadata.PublicContentId=j.PublicContentId ");

                    restrictions.AddRange(this.GetUGCRestrictions(parameters));
                }
                
                // Add the query restrictions
                AddRestrictions(builder, platform, parameters, "rb", restrictions);
            }

            builder.Append(") AS AllStats ");
            builder.Append("GROUP BY Commission;");

            return builder.ToString();
        }
        #endregion // Query Creation Methods
    } // NewBettingReport
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Online
