/*
 * Builds a per-hour table of cash earned, cash spent and experience earned, averaged per
 * multiplayer character, together with gamer and character counts, from telemetry bucketed by play
 * time. Generate runs four SQL queries built by the Create*Query methods against the session. Each
 * query unions one subquery per platform that passes ShouldQueryPlatform, then sums the results by
 * hour across platforms. The earn, spend and experience totals go into one HourlyCashStat per
 * hour, from 0 up to the highest hour seen. Character counts are then spread back to earlier
 * hours, and each total is divided by its hour's character count.
 */
namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Text;
    using LORVIVIO.Model.Common;
    using LORVIVIO.Statistics.Common.Model.Telemetry;
    using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
    using LORVIVIO.Statistics.Common.Vertica.Report;
    using LORVIVIO.Statistics.VerticaServices.DataAccess;
    using Conversion = LORVIVIO.Statistics.VerticaServices.Util.Conversion;

    /// <summary>
    /// Report of the cash and experience earned per character for each hour of play.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class MPHourlyCashReport : PlayerStatsReportBase<List<HourlyCashStat>, MPHourlyCashParams>
    {
        /// <summary>
        /// Row shape for the earn, spend and experience queries, whose outer SELECT returns the
        /// columns Hour and Total.
        /// </summary>
        private class IntermediateStat
        {
            public uint Hour { get; set; }
            public decimal Total { get; set; }
        }

        /// <summary>
        /// Row shape for the character count query, whose outer SELECT returns Hour, GamerCount and
        /// CharacterCount.
        /// </summary>
        private class CharacterStat
        {
            public uint Hour { get; set; }
            public ulong GamerCount { get; set; }
            public ulong CharacterCount { get; set; }
        }

        public MPHourlyCashReport()
            : base(ReportNames.MPHourlyCashReport)
        {
        }

        protected override List<HourlyCashStat> Generate(ISession session, MPHourlyCashParams parameters)
        {
            // Run the earn, spend and experience queries, storing the results per hour
            IDictionary<uint, HourlyCashStat> stats = new SortedDictionary<uint, HourlyCashStat>();
            IList<IntermediateStat> earns =
                session.RetrieveAll<IntermediateStat>(new StringQuery(this.CreateEarnQuery(parameters))).ToList();

            IList<IntermediateStat> spends =
                session.RetrieveAll<IntermediateStat>(new StringQuery(this.CreateSpendQuery(parameters))).ToList();

            IList<IntermediateStat> experience =
                session.RetrieveAll<IntermediateStat>(new StringQuery(this.CreateExperienceQuery(parameters))).ToList();

            // The hour range is taken from all three result sets, so every Hour indexed below
            // already exists in the dictionary; with no rows in them the range is empty.
            int max = earns.Concat(spends).Concat(experience).Select(item => (int)item.Hour).DefaultIfEmpty(-1).Max();

            // Creates an entry for every hour from 0 to max, including hours no query returned, so
            // the report has no gaps. For example, rows only for hours 0 and 3 still give entries
            // 0, 1, 2 and 3, with no totals written into 1 and 2.
            for (int i = 0; i <= max; i++)
            {
                stats[(uint)i] = new HourlyCashStat((uint)i);
            }
            
            // Each query groups by Hour, so at most one row per hour reaches these loops and a
            // plain assignment stores it.
            foreach (IntermediateStat earn in earns)
            {
                stats[earn.Hour].CashEarned = earn.Total;
            }

            foreach (IntermediateStat spend in spends)
            {
                stats[spend.Hour].CashSpent = spend.Total;
            }

            foreach (IntermediateStat xp in experience)
            {
                stats[xp.Hour].XPEarned = xp.Total;
            }

            string query = this.CreateCharacterCountQuery(parameters);
            // Rows are processed from the highest hour down so that each row's counts can be
            // pushed into every earlier hour.
            foreach (CharacterStat characterCount in session.RetrieveAll<CharacterStat>(new StringQuery(query))
                                                      .OrderByDescending(item => item.Hour))
            {
                // Each character row raises the counts of its own hour and of all earlier hours,
                // so an hour ends up with the largest count of any hour at or after it. Example:
                // rows (hour 0, 8), (hour 1, 3) and (hour 2, 5) give hour 2 → 5, hour 1 → max(5,
                // 3) = 5 and hour 0 → max(5, 8) = 8. Indexing stats[(uint)hour] throws
                // KeyNotFoundException for any hour above the range created earlier.
                for (int hour = (int)characterCount.Hour; hour >= 0; hour--)
                {
                    HourlyCashStat stat = stats[(uint)hour];
                    if (stat.CharacterCount == 0)
                    {
                        stat.CharacterCount = characterCount.CharacterCount;
                    }
                    else
                    {
                        stat.CharacterCount = System.Math.Max(stat.CharacterCount, characterCount.CharacterCount);
                    }

                    if (stat.GamerCount == 0)
                    {
                        stat.GamerCount = characterCount.GamerCount;
                    }
                    else
                    {
                        stat.GamerCount = System.Math.Max(stat.GamerCount, characterCount.GamerCount);
                    }
                }
            }

            // Turns the hourly totals into per-character averages by decimal division by the ulong
            // count. For example, CashEarned 1000 with CharacterCount 8 becomes 125.
            foreach (HourlyCashStat stat in stats.Values)
            {
                // Hours with no characters keep their raw totals, which also avoids a division by
                // zero.
                if (stat.CharacterCount == 0)
                {
                    continue;
                }

                stat.CashEarned /= stat.CharacterCount;
                stat.CashSpent /= stat.CharacterCount;
                stat.XPEarned /= stat.CharacterCount;
            }

            return stats.Values.ToList();
        }

        /// <summary>
        /// When debug rows are excluded, the extra Action condition is passed to AddRestrictions
        /// with the platform and parameters; otherwise null is passed.
        /// </summary>
        private string CreateEarnQuery(MPHourlyCashParams parameters)
        {
            string[] extraStatModeRestrictions = null;
            if (!parameters.IncludeDebug)
            {
                extraStatModeRestrictions = new string[] { "e.Action != 'DEBUG'" };
            }

            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT Hour, SUM(TotalEarned) AS Total ");
            builder.Append("FROM (");
            // The first flag puts UNION ALL between platform subqueries but not before the first
            // one.
            bool first = true;
            foreach (LORVIVIO.TELLAVO.TELLAVOPlatform platform in parameters.Platforms.Where(
                item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    builder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = Conversion.PlatformToSchema(platform);
                // FLOOR of PlayingTime divided by 3600000 gives an integer hour bucket; for
                // example, a PlayingTime of 7,300,000 falls in hour 2. Each platform's subquery is
                // already summed per hour.
                builder.Append("SELECT FLOOR(e.PlayingTime / 3600000) AS Hour, SUM(e.Amount) AS TotalEarned ");
                builder.AppendFormat("FROM {0}.Telemetry_Gta5Online_EARN e ", schema);
                builder.AppendFormat(
                    "INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=e.SubmissionId ",
                    schema);
                this.AddRestrictions(builder, platform, parameters, "e", extraStatModeRestrictions);
                builder.Append("GROUP BY Hour ");
            }

            // The per-platform union is aliased AllTelemetry and grouped again by Hour, which adds
            // the platforms together into one Total row per hour.
            builder.Append(") AllTelemetry ");
            builder.Append("GROUP BY Hour;");
            return builder.ToString();
        }

        /// <summary>
        /// Same shape as CreateEarnQuery, but it reads the spend table under alias s and sums into
        /// TotalSpent.
        /// </summary>
        private string CreateSpendQuery(MPHourlyCashParams parameters)
        {
            string[] extraStatModeRestrictions = null;
            if (!parameters.IncludeDebug)
            {
                extraStatModeRestrictions = new string[] { "s.Action != 'DEBUG'" };
            }

            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT Hour, SUM(TotalSpent) AS Total ");
            builder.Append("FROM (");
            bool first = true;
            foreach (LORVIVIO.TELLAVO.TELLAVOPlatform platform in parameters.Platforms.Where(
                item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    builder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = Conversion.PlatformToSchema(platform);
                builder.Append("SELECT FLOOR(s.PlayingTime / 3600000) AS Hour, SUM(s.Amount) AS TotalSpent ");
                builder.AppendFormat("FROM {0}.Telemetry_Gta5Online_SPEND s ", schema);
                builder.AppendFormat(
                    "INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=s.SubmissionId ",
                    schema);
                this.AddRestrictions(builder, platform, parameters, "s", extraStatModeRestrictions);
                builder.Append("GROUP BY Hour ");
            }

            builder.Append(") AllTelemetry ");
            builder.Append("GROUP BY Hour;");
            return builder.ToString();
        }

        /// <summary>
        /// Like the earn and spend queries but with no debug filter. Instead, rows with a NULL
        /// PlayingTime are excluded through AddRestrictions.
        /// </summary>
        private string CreateExperienceQuery(MPHourlyCashParams parameters)
        {
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("SELECT ");
            queryBuilder.Append("Hour, ");
            queryBuilder.Append("SUM(TotalXPEarned) AS Total ");
            queryBuilder.Append("FROM (");
            bool first = true;
            foreach (LORVIVIO.TELLAVO.TELLAVOPlatform platform in parameters.Platforms.Where(
                item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    queryBuilder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = Conversion.PlatformToSchema(platform);
                queryBuilder.Append("SELECT FLOOR(xp.PlayingTime / 3600000) AS Hour, SUM(xp.Amount) AS TotalXPEarned ");
                queryBuilder.AppendFormat("FROM {0}.Telemetry_Gta5Online_AWARD_XP xp ", schema);
                queryBuilder.AppendFormat(
                    "INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=xp.SubmissionId ",
                    schema);
                this.AddRestrictions(queryBuilder, platform, parameters, "xp", "xp.PlayingTime IS NOT NULL");
                queryBuilder.Append("GROUP BY Hour ");
            }

            queryBuilder.Append(") AS AllTelemetry ");
            queryBuilder.Append("GROUP BY Hour;");
            return queryBuilder.ToString();
        }

        /// <summary>
        /// Per platform, the earn, spend and experience rows are unioned and joined to their
        /// headers, and rows whose header has mp equal to 0 are left out. The rest are grouped by
        /// hour, AccountId, mp and cid, so each character active in an hour yields one row.
        /// COUNT(*) over those rows gives the character count and COUNT(DISTINCT AccountId) the
        /// gamer count. The outer query sums both across platforms, so an AccountId found on two
        /// platforms is counted once per platform.
        /// </summary>
        private string CreateCharacterCountQuery(MPHourlyCashParams parameters)
        {
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("SELECT ");
            queryBuilder.Append("Hour, ");
            queryBuilder.Append("SUM(GamerCount) AS GamerCount, ");
            queryBuilder.Append("SUM(CharacterCount) AS CharacterCount ");
            queryBuilder.Append("FROM (");
            bool first = true;
            foreach (LORVIVIO.TELLAVO.TELLAVOPlatform platform in parameters.Platforms.Where(
                item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    queryBuilder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = Conversion.PlatformToSchema(platform);
                queryBuilder.Append("SELECT Hour, COUNT(*) AS CharacterCount, COUNT(DISTINCT AccountId) AS GamerCount ");
                queryBuilder.Append("FROM (");
                queryBuilder.Append(
                    "SELECT FLOOR(PlayingTime / 3600000) AS Hour, h.AccountId, h.mp, h.cid ");
                queryBuilder.Append("FROM (");
                queryBuilder.Append("SELECT s.PlayingTime, s.SubmissionId, s.DateTime ");
                queryBuilder.AppendFormat("FROM {0}.Telemetry_Gta5Online_SPEND s ", schema);
                if (!parameters.IncludeDebug)
                {
                    // The same debug exclusion as the spend and earn queries, so no character is
                    // counted in an hour that only debug rows reach.
                    queryBuilder.Append("WHERE s.Action != 'DEBUG' ");
                }
                queryBuilder.Append("UNION ALL ");
                queryBuilder.Append("SELECT e.PlayingTime, e.SubmissionId, e.DateTime ");
                queryBuilder.AppendFormat("FROM {0}.Telemetry_Gta5Online_EARN e ", schema);
                if (!parameters.IncludeDebug)
                {
                    queryBuilder.Append("WHERE e.Action != 'DEBUG' ");
                }
                queryBuilder.Append("UNION ALL ");
                queryBuilder.Append("SELECT xp.PlayingTime, xp.SubmissionId, xp.DateTime ");
                queryBuilder.AppendFormat("FROM {0}.Telemetry_Gta5Online_AWARD_XP xp ", schema);
                queryBuilder.Append(") AS RelevantStats ");
                queryBuilder.AppendFormat(
                    "INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=RelevantStats.SubmissionId ",
                    schema);
                // The date range also applies to the rows' own times, as in the spend, earn and
                // experience queries.
                this.AddRestrictions(queryBuilder, platform, parameters, "RelevantStats", "PlayingTime IS NOT NULL", "h.mp != 0");
                // Grouping on all four columns collapses the many telemetry rows of one character
                // in one hour into a single row.
                queryBuilder.Append("GROUP BY Hour, h.AccountId, h.mp, h.cid ");
                queryBuilder.Append(") PlatformCharacters ");
                queryBuilder.Append("GROUP BY Hour ");
            }

            queryBuilder.Append(") AS AllTelemetry ");
            queryBuilder.Append("GROUP BY Hour;");
            return queryBuilder.ToString();
        }
    }
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
