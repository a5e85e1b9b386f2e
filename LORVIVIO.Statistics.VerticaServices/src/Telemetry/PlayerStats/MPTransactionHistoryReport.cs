/*
 * Builds a historical money-flow report by running one Vertica query per transaction packet type
 * and summing the per-date amounts into freemode and bank, in and out totals. Generate calls
 * GetStatsForPacket or GetStatsForPacketInverted for each packet type. Those build SQL through
 * CreateQueryForPacket or CreateQueryForPacketInverted, run it on the caller's connection and read
 * back date-to-amount pairs. Each query unions the packet table across the selected platforms,
 * joins it to the header table and sums amounts per date bucket chosen by the group mode. The
 * inverted variant filters players by joining the account of the transaction's recipient
 * (ToUserId).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Util;
using Vertica.Data.VerticaClient;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    /// <summary>
    /// Exported for MEF composition as an IVerticaReport.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class MPTransactionHistoryReport : PlayerStatsReportBase<HistoricalTransactionStats, HistoricalTelemetryParams>
    {
        #region Constructor(s)
        public MPTransactionHistoryReport()
            : base(ReportNames.MPTransactionHistoryReport)
        {
        }
        #endregion // Constructor(s)

        #region VerticaReportBase Implementation
        /// <summary>
        /// Merges the results of eleven queries into one dictionary keyed by date bucket, adding
        /// each amount to one or two columns. For example, if EARN with ToBank=0 returns {day1:
        /// 100} and ALLOT returns {day1: 40}, day1 ends with FreemodeIn 140 and BankOut 40. Every
        /// step only adds, so the order of the loops does not change the totals.
        /// </summary>
        protected override HistoricalTransactionStats Generate(VerticaConnection conn, HistoricalTelemetryParams parameters)
        {
            HistoricalTransactionStats result = new HistoricalTransactionStats();

            // EARN is split by its ToBank flag so that each row is counted in exactly one of
            // FreemodeIn or BankIn.
            foreach (KeyValuePair<DateTime, ulong> stat in GetStatsForPacket(conn, parameters, "EARN", "p.ToBank=0"))
            {
                // Creates a bucket the first time any query returns that date; without this the
                // indexer read on the next line would throw KeyNotFoundException.
                if (!result.ContainsKey(stat.Key))
                {
                    result[stat.Key] = new HistoricalTransactionStat();
                }
                result[stat.Key].FreemodeIn += stat.Value;
            }

            foreach (KeyValuePair<DateTime, ulong> stat in GetStatsForPacket(conn, parameters, "EARN", "p.ToBank=1"))
            {
                if (!result.ContainsKey(stat.Key))
                {
                    result[stat.Key] = new HistoricalTransactionStat();
                }
                result[stat.Key].BankIn += stat.Value;
            }

            // Each ALLOT amount is counted twice, once as money leaving the bank column and once
            // as money entering the freemode column.
            foreach (KeyValuePair<DateTime, ulong> stat in GetStatsForPacket(conn, parameters, "ALLOT"))
            {
                if (!result.ContainsKey(stat.Key))
                {
                    result[stat.Key] = new HistoricalTransactionStat();
                }
                result[stat.Key].FreemodeIn += stat.Value;
                result[stat.Key].BankOut += stat.Value;
            }

            // SPEND is split by FromBank in the same way as EARN, so each row lands in either
            // FreemodeOut or BankOut.
            foreach (KeyValuePair<DateTime, ulong> stat in GetStatsForPacket(conn, parameters, "SPEND", "p.FromBank=0"))
            {
                if (!result.ContainsKey(stat.Key))
                {
                    result[stat.Key] = new HistoricalTransactionStat();
                }
                result[stat.Key].FreemodeOut += stat.Value;
            }

            foreach (KeyValuePair<DateTime, ulong> stat in GetStatsForPacket(conn, parameters, "SPEND", "p.FromBank=1"))
            {
                if (!result.ContainsKey(stat.Key))
                {
                    result[stat.Key] = new HistoricalTransactionStat();
                }
                result[stat.Key].BankOut += stat.Value;
            }

            // RECOUP mirrors ALLOT: the same amount is added to FreemodeOut and to BankIn.
            foreach (KeyValuePair<DateTime, ulong> stat in GetStatsForPacket(conn, parameters, "RECOUP"))
            {
                if (!result.ContainsKey(stat.Key))
                {
                    result[stat.Key] = new HistoricalTransactionStat();
                }
                result[stat.Key].FreemodeOut += stat.Value;
                result[stat.Key].BankIn += stat.Value;
            }

            // The plain query applies the usual player restrictions to GIVE rows, and the amounts
            // count as FreemodeOut.
            foreach (KeyValuePair<DateTime, ulong> stat in GetStatsForPacket(conn, parameters, "GIVE"))
            {
                if (!result.ContainsKey(stat.Key))
                {
                    result[stat.Key] = new HistoricalTransactionStat();
                }
                result[stat.Key].FreemodeOut += stat.Value;
            }

            // The same GIVE rows, filtered by recipient instead, are counted as BankIn.
            foreach (KeyValuePair<DateTime, ulong> stat in GetStatsForPacketInverted(conn, parameters, "GIVE"))
            {
                if (!result.ContainsKey(stat.Key))
                {
                    result[stat.Key] = new HistoricalTransactionStat();
                }
                result[stat.Key].BankIn += stat.Value;
            }

            // GIVE_JOB follows the same two-sided pattern as GIVE, but the recipient side is
            // counted as FreemodeIn rather than BankIn.
            foreach (KeyValuePair<DateTime, ulong> stat in GetStatsForPacket(conn, parameters, "GIVE_JOB"))
            {
                if (!result.ContainsKey(stat.Key))
                {
                    result[stat.Key] = new HistoricalTransactionStat();
                }
                result[stat.Key].FreemodeOut += stat.Value;
            }

            foreach (KeyValuePair<DateTime, ulong> stat in GetStatsForPacketInverted(conn, parameters, "GIVE_JOB"))
            {
                if (!result.ContainsKey(stat.Key))
                {
                    result[stat.Key] = new HistoricalTransactionStat();
                }
                result[stat.Key].FreemodeIn += stat.Value;
            }

            foreach (KeyValuePair<DateTime, ulong> stat in GetStatsForPacket(conn, parameters, "PURCH"))
            {
                if (!result.ContainsKey(stat.Key))
                {
                    result[stat.Key] = new HistoricalTransactionStat();
                }
                result[stat.Key].BankIn += stat.Value;
            }

            // Only dates returned by at least one query have an entry; dates with no data are
            // absent rather than zero.
            return result;
        }
        #endregion // VerticaReportBase Implementation

        #region Data Retrieval
        /// <summary>
        /// Creates a queries, runs it and returns its results.
        /// </summary>
        /// <param name="packet">The packet we are generating stats from</param>
        private IDictionary<DateTime, ulong> GetStatsForPacket(VerticaConnection conn, HistoricalTelemetryParams parameters, String packet, String additionalRestriction = null)
        {
            IDictionary<DateTime, ulong> result = new Dictionary<DateTime, ulong>();
            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = CreateQueryForPacket(parameters, packet, additionalRestriction);
            cmd.Connection = conn;
            VerticaDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Column 0 is the DateVal bucket expression and column 1 is the summed Amount.
                DateTime stamp = reader.GetDateTime(0);
                ulong amount = 0;
                // SUM returns NULL when a group has no non-null amounts; such groups are recorded
                // as 0.
                if (reader[1] != DBNull.Value)
                {
                    amount = reader.GetUInt64(1);
                }
                // GROUP BY DateVal makes each stamp unique within one result set, so this
                // assignment never merges rows.
                result[stamp] = amount;
            }
            
            return result;
        }

        /// <summary>
        /// Creates a queries, runs it and returns its results.
        /// </summary>
        /// <param name="packet">The packet we are generating stats from</param>
        private IDictionary<DateTime, ulong> GetStatsForPacketInverted(VerticaConnection conn, HistoricalTelemetryParams parameters, String packet)
        {
            IDictionary<DateTime, ulong> result = new Dictionary<DateTime, ulong>();
            VerticaCommand cmd = conn.CreateCommand();
            // Matches GetStatsForPacket except that the query text comes from the inverted builder
            // and takes no extra restriction.
            cmd.CommandText = CreateQueryForPacketInverted(parameters, packet);
            cmd.Connection = conn;
            VerticaDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                DateTime stamp = reader.GetDateTime(0);
                ulong amount = 0;
                if (reader[1] != DBNull.Value)
                {
                    amount = reader.GetUInt64(1);
                }
                result[stamp] = amount;
            }

            return result;
        }

        /// <summary>
        /// Creates a query for a particular packet
        /// </summary>
        private string CreateQueryForPacket(HistoricalTelemetryParams parameters, String packet, String additionalRestriction)
        {
            // Stays null when no extra filter is given, and that null is passed on to
            // AddRestrictions.
            IEnumerable<String> additionalRestrictions = null;
            if (additionalRestriction != null)
            {
                additionalRestrictions = new string[] { additionalRestriction };
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("SELECT ");
            // The grouping expression is built from the DateTime column, and the outer GROUP BY
            // refers to it by the DateVal alias.
            sb.AppendFormat("{0} AS DateVal, ", CreateDateTimeGroupQuery(parameters.GroupMode, "DateTime"));
            sb.AppendFormat("SUM(Amount) AS Amount ");
            sb.AppendFormat("FROM ");
            sb.AppendFormat("( ");
            bool first = true;
            // Only platforms accepted by ShouldQueryPlatform for the requested gamer handle pairs
            // get a sub-select. UNION ALL keeps every row, so amounts from several platforms add
            // together in the outer SUM.
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                // Puts UNION ALL between sub-selects but not before the first one.
                if (!first)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                String schema = Conversion.PlatformToSchema(platform);
                sb.AppendFormat("SELECT p.DateTime, p.Amount ");
                // The packet string becomes the table-name suffix, so each packet value passed by
                // Generate must match an existing table in every queried schema.
                sb.AppendFormat("FROM {0}.Telemetry_Gta5Online_{1} p ", schema, packet);
                sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=p.SubmissionId ", schema);
                // Joins and a WHERE clause are added after the header join and before the next
                // UNION ALL, so each platform's sub-select is filtered on its own.
                AddRestrictions(sb, platform, parameters, "p", additionalRestrictions);
            }
            sb.AppendFormat(") AS AllStats ");
            sb.AppendFormat("GROUP BY DateVal;");
            return sb.ToString();
        }

        /// <summary>
        /// Creates a query for a particular packet
        /// </summary>
        private string CreateQueryForPacketInverted(HistoricalTelemetryParams parameters, String packet)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("SELECT ");
            sb.AppendFormat("{0} AS DateVal, ", CreateDateTimeGroupQuery(parameters.GroupMode, "DateTime"));
            sb.AppendFormat("SUM(Amount) AS Amount ");
            sb.AppendFormat("FROM ");
            sb.AppendFormat("( ");
            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item=>ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                String schema = Conversion.PlatformToSchema(platform);
                sb.AppendFormat("SELECT p.DateTime, p.Amount ");
                sb.AppendFormat("FROM {0}.Telemetry_Gta5Online_{1} p ", schema, packet);
                sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=p.SubmissionId ", schema);
                // Adds the filters that go through the recipient's player account, with no extra
                // restriction such as the bank flags.
                AddInvertedRestrictions(sb, platform, parameters, "p");
            }
            sb.AppendFormat(") AS AllStats ");
            sb.AppendFormat("GROUP BY DateVal;");
            return sb.ToString();
        }

        #endregion // Data Retrieval

        #region Private Methods

        /// <summary>
        /// Adds the required restrictions to a query.
        /// </summary>
        protected void AddInvertedRestrictions(StringBuilder sb, TELLAVOPlatform platform, TelemetryParams parameters, String tableAlias)
        {
            // The player account join is added only when some filter needs player data, which
            // keeps unfiltered queries free of extra joins.
            if ((parameters.AgeMin != null) ||
                (parameters.AgeMax != null) ||
                parameters.CountryCodes.Any() ||
                parameters.SocialClubUsernames.Any() ||
                parameters.GamerHandlePlatformPairs.Any())
            {
                AddCustomPlayerAccountJoin(sb, platform);
                // A gamer-handle filter alone needs only the player account join, while age,
                // country and username filters also need the second account join.
                if ((parameters.AgeMin != null) || (parameters.AgeMax != null) || parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any())
                {
                    AddSolvitraAccountJoin(sb);
                }
            }

            // WHERE is added only when GetRestrictions yields at least one condition, and the
            // conditions are joined with AND.
            IList<String> restrictions = GetRestrictions(parameters, tableAlias, platform).ToList();
            if (restrictions.Any())
            {
                sb.Append(String.Format("WHERE {0} ", String.Join(" AND ", restrictions)));
            }
        }

        /// <summary>
        /// Custom player account join as this query doesn't use the unified platform 
        /// </summary>
        protected void AddCustomPlayerAccountJoin(StringBuilder sb, TELLAVOPlatform platform)
        {
            sb.AppendFormat("INNER JOIN ");
            sb.AppendFormat("( ");
            // Numbers each AccountId and PlatformId history newest first by LastUpdatedDate, so
            // HistoryIndex 1 is the latest snapshot.
            sb.AppendFormat("SELECT *, ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY LastUpdatedDate DESC) AS HistoryIndex ");
            sb.AppendFormat("FROM {0}.PlayerAccount ", Conversion.SocialClubSchema());
            // Limits the account rows to the platform being queried, so that platform's id is used
            // for the join.
            sb.AppendFormat("WHERE PlatformId={0} ", TELLAVOPlatformUtils.PlatformToTellavoId(platform));
            // Joining only HistoryIndex=1 gives each account at most one matching row, and keying
            // on p.ToUserId attributes the transaction to its recipient.
            sb.AppendFormat(") pa ON pa.HistoryIndex=1 AND pa.UserId=p.ToUserId ");
        }
        #endregion //Private Methods
    }
}
