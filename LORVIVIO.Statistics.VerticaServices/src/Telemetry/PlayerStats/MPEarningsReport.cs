/*
 * Gathers online cash-earning totals for a report: amount, transaction count and number of
 * distinct gamers, grouped by earning action and then broken down further for jobs. Generate runs
 * up to four Vertica queries in order on one open connection. These are per-action earnings, two
 * gift totals (GIVE and GIVE_JOB), and a job breakdown by match type and subtype, which runs only
 * if a JOB action came back. Each query builder writes one sub-select per platform that passes
 * ShouldQueryPlatform, chains them with UNION ALL, and sums the results in an outer query. Match
 * types and earning actions are turned into display names by the conversion helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.Base.Extensions;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Util;
using Vertica.Data.VerticaClient;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{

    /// <summary>
    /// A report that returns information about cash earnings and spending.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class MPEarningsReport : PlayerStatsReportBase<List<TransactionStat>, TelemetryParams>
    {
        #region Constructor

        /// <summary>
        /// Initialises a new instance of the <see cref="MPEarningsReport"/> class.
        /// </summary>
        public MPEarningsReport() : base(ReportNames.MPEarningsReport)
        {
        }

        #endregion // Constructor

        #region VerticaReportBase Overrides

        /// <summary>
        /// When overridden in a derived class, generates a report using the specified connection.
        /// </summary>
        protected override List<TransactionStat> Generate(VerticaConnection conn, TelemetryParams parameters)
        {
            List<TransactionStat> stats = new List<TransactionStat>();

            // First query: one row per Action. The raw Action text becomes the stat's name and
            // ConvertActionToFriendlyName supplies its label.
            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = this.CreateEarnQuery(parameters);
            VerticaDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Reader columns follow CreateEarnQuery's SELECT: 0 = Action, 1 = amount, 2 =
                // count, 3 = gamers.
                TransactionStat stat = new TransactionStat(reader.GetString(0), ConvertActionToFriendlyName(reader.GetString(0)));
                stat.Amount = reader.GetDecimal(1);
                stat.Count = reader.GetUInt64(2);
                stat.UniqueGamers = reader.GetUInt64(3);
                stats.Add(stat);
            }

            // The gift query has no GROUP BY, so it yields at most one row. Only the first row is
            // read, with columns 0 = amount, 1 = count, 2 = gamers.
            cmd = conn.CreateCommand();
            cmd.CommandText = this.CreateGiveReceivedQuery(parameters, "GIVE");
            reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                TransactionStat stat = new TransactionStat("GIVE", "Gifted Cash");
                stat.Amount = reader.GetDecimal(0);
                stat.Count = reader.GetUInt64(1);
                stat.UniqueGamers = reader.GetUInt64(2);
                stats.Add(stat);
            }

            // Same query against the GIVE_JOB table.
            cmd = conn.CreateCommand();
            cmd.CommandText = this.CreateGiveReceivedQuery(parameters, "GIVE_JOB");
            reader = cmd.ExecuteReader();
            if (reader.Read())
            {
                TransactionStat stat = new TransactionStat("GIVE_JOB", "Gifted Cash (from Jobs)");
                stat.Amount = reader.GetDecimal(0);
                stat.Count = reader.GetUInt64(1);
                stat.UniqueGamers = reader.GetUInt64(2);
                stats.Add(stat);
            }

            // The job breakdown runs only when the earnings query returned an Action exactly equal
            // to "JOB". Its rows become sub-stats of that entry, not top-level stats.
            TransactionStat jobStat = stats.FirstOrDefault(item => item.Name == "JOB");
            if (jobStat != null)
            {
                cmd = conn.CreateCommand();
                cmd.CommandText = this.CreatePerMatchTypeJobQuery(parameters);
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Columns 0 and 1 are the match type and subtype numbers. They are cast to the
                    // enums and labelled by the two conversion helpers.
                    int matchType = reader.GetInt32(0);
                    int subTypeVal = reader.GetInt32(1);

                    TransactionStat subStat = new TransactionStat(
                        this.ConvertMatchTypesToString((MatchType)matchType, subTypeVal),
                        this.ConvertMatchTypesToFriendlyString((MatchType)matchType, subTypeVal));
                    subStat.Amount = reader.GetDecimal(2);
                    subStat.Count = reader.GetUInt64(3);
                    subStat.UniqueGamers = reader.GetUInt64(4);
                    jobStat.SubStats.Add(subStat);
                }
            }
            
            return stats;
        }

        #endregion // VerticaReportBase Overrides

        #region Query Creation


        /// <summary>
        /// Builds the per-Action earnings query. Per platform, it sums Amount, counts rows and
        /// counts distinct accounts for each Action, and rows with a null Action are left out.
        /// </summary>
        private String CreateEarnQuery(TelemetryParams parameters)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("SELECT ");
            sb.AppendFormat("Action, ");
            sb.AppendFormat("SUM(TotalAmount) AS TotalAmount, ");
            sb.AppendFormat("SUM(TotalCount) AS TotalCount, ");
            sb.AppendFormat("SUM(NumGamers) AS NumGamers ");

            sb.AppendFormat("FROM (");

            bool firstPassCompleted = false;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (firstPassCompleted)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    firstPassCompleted = true;
                }

                string schemaString = Conversion.PlatformToSchema(platform);
                sb.Append("SELECT ");
                sb.Append("Action, ");
                sb.Append("SUM(Amount) AS TotalAmount, ");
                sb.Append("COUNT(*) AS TotalCount, ");
                // Distinct gamers are counted within each platform. The outer SUM adds these
                // counts, so an account on two platforms counts twice.
                sb.Append("COUNT(DISTINCT h.AccountId) AS NumGamers ");
                sb.AppendFormat("FROM {0}.Telemetry_Gta5Online_EARN e ", schemaString);
                sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=e.SubmissionId ", schemaString);
                // The extra condition is joined with the base restrictions through
                // AddRestrictions, which is defined outside this class.
                this.AddRestrictions(sb, platform, parameters, "e", new[] {"e.Action IS NOT NULL"});
                sb.AppendFormat("GROUP BY Action ");
            }
            sb.Append(") AS AllStats ");
            sb.Append("GROUP BY Action;");

            return sb.ToString();
        }

        /// <summary>
        /// Matching is case-insensitive because the input is upper-cased first. For example,
        /// "arm_rob" gives "Security Van".
        /// </summary>
        private String ConvertActionToFriendlyName(string name)
        {
            switch (name.ToUpper())
            {
                case "ARM_ROB":
                    return "Security Van";
                case "BADSPORT":
                    return "Not Bad Sport";
                case "BANK_INT":
                    return "Bank Interest";
                case "BETS":
                    return "Bets";
                case "BOUNTY":
                    return "Bounty";
                case "CHEATING":
                    return "Not Cheating";
                case "CRATEDROP":
                    return "Crate Drop";
                case "DEBUG":
                    return "Debug";
                case "DM":
                    return "Deathmatch Bonus";
                case "HOLDUP":
                    return "Hold Up";
                case "IMP_EXP":
                    return "Import Export";
                case "JOB":
                    return "Jobs";
                case "NPC_KILL":
                    return "Lester NPC Target Kill";
                case "PICKUP":
                    return "Picked Up";
                case "PLAYERINIT":
                    return "Initial Player Cash";
                case "PROPERTY":
                    return "Property";
                case "REFUND":
                    return "Bounty Refund";
                case "SOLVITRA":
                    return "Solvitra";
                case "TAKEOVER":
                    return "Gang Attack";
                case "VEHICLE":
                    return "Selling Vehicle";
                case "WIN_CHALLENGE":
                    return "Winning challenge";
                // Unlisted actions keep their raw text, for example "Unknown (FOO)".
                default:
                    return String.Format("Unknown ({0})", name);
            }
        }
        /// <summary>
        /// Builds the single-row total for one gift table. tableName is appended to
        /// "Telemetry_Gta5Online_", so "GIVE" reads Telemetry_Gta5Online_GIVE.
        /// </summary>
        private String CreateGiveReceivedQuery(TelemetryParams parameters, String tableName)
        {
            // Do the actual send/receive counts.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("SELECT ");
            // IFNULL turns a sum over no rows into 0 for the amount column only.
            sb.AppendFormat("IFNULL(SUM(TotalAmount), 0) AS TotalAmount, ");
            sb.AppendFormat("SUM(TotalCount) AS TotalCount, ");
            sb.AppendFormat("SUM(NumGamers) AS NumGamers ");

            sb.AppendFormat("FROM (");

            bool firstPassCompleted = false;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (firstPassCompleted)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    firstPassCompleted = true;
                }

                string schemaString = Conversion.PlatformToSchema(platform);
                sb.Append("SELECT ");
                sb.Append("SUM(Amount) AS TotalAmount, ");
                sb.Append("COUNT(*) AS TotalCount, ");
                sb.Append("COUNT(DISTINCT h.AccountId) AS NumGamers ");
                sb.AppendFormat("FROM {0}.Telemetry_Gta5Online_{1} g ", schemaString, tableName);
                sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=g.SubmissionId ", schemaString);
                // Player filters here apply to the receiving user (g.ToUserId), not to the
                // header's account.
                this.AddInvertedRestrictions(sb, platform, parameters, "g");
            }
            sb.Append(") AS AllStats;");

            return sb.ToString();
        }

        /// <summary>
        /// Adds the recipient-based account join, plus the Solvitra join when age, country or
        /// username filters are set. The WHERE clause is written only when GetRestrictions returns
        /// at least one condition.
        /// </summary>
        private void AddInvertedRestrictions(StringBuilder sb, TELLAVOPlatform platform, TelemetryParams parameters, String tableAlias)
        {
            if (parameters.AgeMin != null || parameters.AgeMax != null || parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any() || parameters.GamerHandlePlatformPairs.Any())
            {
                this.AddCustomPlayerAccountJoin(sb, platform);
                if (parameters.AgeMin != null || parameters.AgeMax != null || parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any())
                {
                    this.AddSolvitraAccountJoin(sb);
                }
            }

            List<String> restrictions = this.GetRestrictions(parameters, tableAlias, platform).ToList();
            // No WHERE is emitted for an empty list, because "WHERE " with nothing after it would
            // not parse.
            if (restrictions.Any())
            {
                sb.Append(String.Format("WHERE {0} ", String.Join(" AND ", restrictions)));
            }
        }

        /// <summary>
        /// Joins each gift row to the player account of its recipient on this platform.
        /// </summary>
        private void AddCustomPlayerAccountJoin(StringBuilder sb, TELLAVOPlatform platform)
        {
            // Inner join based of already selected player info.
            sb.AppendFormat("INNER JOIN ");
            sb.AppendFormat("( ");
            // ROW_NUMBER numbers the history rows of each AccountId/PlatformId pair from newest
            // LastUpdatedDate down. HistoryIndex=1 in the ON clause then keeps only the latest
            // row.
            sb.AppendFormat("SELECT *, ROW_NUMBER() OVER(PARTITION BY AccountId, PlatformId ORDER BY LastUpdatedDate DESC) AS HistoryIndex ");
            sb.AppendFormat("FROM {0}.PlayerAccount ", Conversion.SocialClubSchema());
            sb.AppendFormat("WHERE PlatformId={0} ", LORVIVIO.TELLAVO.TELLAVOPlatformUtils.PlatformToTellavoId(platform));
            sb.AppendFormat(") pa ON pa.HistoryIndex=1 AND pa.UserId=g.ToUserId ");
        }

        /// <summary>
        /// Builds the job breakdown. Each EARN_JOB row is tied to its parent EARN row through
        /// ParentId/TupleId and SubmissionId, then grouped by the mission's generated type and
        /// subtype.
        /// </summary>
        private String CreatePerMatchTypeJobQuery(TelemetryParams parameters)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("MatchType AS MatchType, ");
            sb.Append("MatchSubType AS MatchSubType, ");
            sb.Append("SUM(Amount) AS TotalAmount, ");
            sb.Append("SUM(Count) AS TotalCount, ");
            sb.Append("SUM(GamerCount) AS GamerCount ");
            sb.Append("FROM (");

            bool firstPassCompleted = false;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (firstPassCompleted)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    firstPassCompleted = true;
                }

                string schemaString = Conversion.PlatformToSchema(platform);
                sb.AppendFormat("SELECT ugcm.Data_Gen_Type AS MatchType, ugcm.Data_Gen_Subtype AS MatchSubType, SUM(e.Amount) AS Amount, ");
                sb.AppendFormat("COUNT(*) AS Count, COUNT(DISTINCT(h.AccountId)) AS GamerCount ");
                sb.AppendFormat("FROM {0}.Telemetry_Gta5Online_EARN_JOB ej ", schemaString);
                sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5Online_EARN e ON e.TupleId=ej.ParentId AND e.SubmissionId=ej.SubmissionId ", schemaString);
                sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=e.SubmissionId ", schemaString);
                // Joins mission data on ej.mid. The grouped columns ugcm.Data_Gen_Type and
                // ugcm.Data_Gen_Subtype come from this join.
                this.AddUGCMissionJoin(sb, "ej.mid", "*");
                // Only EARN rows with Action 'JOB' are counted, which matches the JOB entry these
                // sub-stats are attached to.
                this.AddRestrictions(sb, platform, parameters, "e", new[] { "e.Action = 'JOB'" });
                sb.AppendFormat("GROUP BY ugcm.Data_Gen_Type, ugcm.Data_Gen_Subtype ");
            }
            sb.Append(") AS AllStats ");
            // Merges each match type and subtype pair across platforms by summing amounts, counts
            // and gamer counts.
            sb.Append("GROUP BY MatchType, MatchSubType;");

            return sb.ToString();
        }

        /// <summary>
        /// Only Mission, Deathmatch and Race get a subtype part, for example "Race - X" where X is
        /// the RaceSubType name. Enum ToString prints the number for a value the enum does not
        /// define.
        /// </summary>
        private String ConvertMatchTypesToString(MatchType matchType, int subTypeVal)
        {
            if (matchType == MatchType.Mission)
            {
                MissionSubType subType = (MissionSubType)subTypeVal;
                return String.Format("{0} - {1}", matchType, subType);
            }
            else if (matchType == MatchType.Deathmatch)
            {
                DeathmatchSubType subType = (DeathmatchSubType)subTypeVal;
                return String.Format("{0} - {1}", matchType, subType);
            }
            else if (matchType == MatchType.Race)
            {
                RaceSubType subType = (RaceSubType)subTypeVal;
                return String.Format("{0} - {1}", matchType, subType);
            }
            // Other match types ignore the subtype, so distinct subtypes of one such type produce
            // the same name.
            return matchType.ToString();
        }

        /// <summary>
        /// Same branching as ConvertMatchTypesToString, but each part goes through
        /// GetFriendlyNameValue.
        /// </summary>
        private String ConvertMatchTypesToFriendlyString(MatchType matchType, int subTypeVal)
        {
            if (matchType == MatchType.Mission)
            {
                MissionSubType subType = (MissionSubType)subTypeVal;
                return String.Format("{0} - {1}", matchType.GetFriendlyNameValue(), subType.GetFriendlyNameValue());
            }
            else if (matchType == MatchType.Deathmatch)
            {
                DeathmatchSubType subType = (DeathmatchSubType)subTypeVal;
                return String.Format("{0} - {1}", matchType.GetFriendlyNameValue(), subType.GetFriendlyNameValue());
            }
            else if (matchType == MatchType.Race)
            {
                RaceSubType subType = (RaceSubType)subTypeVal;
                return String.Format("{0} - {1}", matchType.GetFriendlyNameValue(), subType.GetFriendlyNameValue());
            }
            // Falls back to the plain enum name, not a friendly one, for match types other than
            // the three above.
            return matchType.ToString();
        }
        #endregion // Query Creation
    }

} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats namespace
