/*
 * Builds a bet-size histogram from Vertica telemetry by running two SQL queries and merging their
 * rows by bucket. Both queries bucket amounts with the same FLOOR expression and the same bound
 * BucketSize, so equal keys from either query cover the same amount range. The first query
 * supplies gamer count, total amount and bet count per bucket. The second supplies winning amount
 * and winning bet count, read from the job table. Each query unions one SELECT per selected
 * platform and re-sums the results per bucket, and the class is exported through MEF as an
 * IVerticaReport.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Vertica.Dto;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.DataAccess;
using LORVIVIO.Statistics.VerticaServices.Util;
using LORVIVIO.TELLAVO;
using Vertica.Data.VerticaClient;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    [Export(typeof(IVerticaReport))]
    internal class MPAverageBetReport : PlayerStatsReportBase<List<AverageBetStat>, MPAverageBetCountParams>
    {
        public MPAverageBetReport()
            : base(ReportNames.MPAverageBetCountReport)
        {
        }

        /// <summary>
        /// Stores the stats in a dictionary and combines the results together
        /// to make one final list.
        /// </summary>
        protected override List<AverageBetStat> Generate(VerticaConnection conn, MPAverageBetCountParams parameters)
        {
            // The dictionary is keyed by BucketMin. The second pass looks buckets up by the raw
            // bucket value read from its rows, which relies on BucketMin holding that same value.
            IDictionary<Double, AverageBetStat> stats = new Dictionary<Double, AverageBetStat>();

            {
                // The first pass fills the dictionary from the total-bets query. The outer GROUP
                // BY Bucket returns one row per bucket, so Add meets no duplicate key.
                VerticaCommand cmd = conn.CreateCommand();
                cmd.CommandText = CreateTotalBetsQueryString(parameters);
                // The name binds to @BucketSize, which appears in the query text once per platform
                // branch.
                cmd.Parameters.Add(new VerticaParameter("BucketSize", parameters.BucketSize));

                using (VerticaDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        // Column 0 is the bucket's lower bound. Columns 1 to 3 are Gamers,
                        // AmountBet and NumBets in the SELECT order.
                        AverageBetStat stat = new AverageBetStat(reader.GetDouble(0), parameters.BucketSize);
                        // An aggregate read as NULL leaves that field at the value
                        // AverageBetStat's constructor gave it.
                        if (reader[1] != DBNull.Value)
                        {
                            stat.GamerCount = reader.GetUInt64(1);
                        }
                        if (reader[2] != DBNull.Value)
                        {
                            stat.TotalAmountBet = reader.GetDecimal(2);
                        }
                        if (reader[3] != DBNull.Value)
                        {
                            stat.TotalBetsMade = reader.GetDecimal(3);
                        }

                        stats.Add(stat.BucketMin, stat);
                    }
                }
            }

            {
                // The second pass writes winning data into the same stat objects that the first
                // pass created.
                VerticaCommand cmd = conn.CreateCommand();
                cmd.CommandText = CreateWinningBetsQueryString(parameters);
                cmd.Parameters.Add(new VerticaParameter("BucketSize", parameters.BucketSize));

                using (VerticaDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        Double min = reader.GetDouble(0);
                        AverageBetStat stat;
                        // A bucket that has winning bets but no total-bets row gets a fresh stat,
                        // so its gamer and total fields stay at their defaults. For example, a
                        // winning wager of 550 with size 100 and no bets in 500 creates bucket
                        // 500.
                        if (!stats.TryGetValue(min, out stat))
                        {
                            stat = new AverageBetStat(min, parameters.BucketSize);
                            stats.Add(stat.BucketMin, stat);
                        }

                        // Column 1 is AmountBetThatWon and column 2 is NumWinningBets.
                        if (reader[1] != DBNull.Value)
                        {
                            stat.WinningAmountBet = (Decimal)reader.GetUInt64(1);
                        }
                        if (reader[2] != DBNull.Value)
                        {
                            stat.WinningBetsMade = reader.GetDecimal(2);
                        }
                    }
                }
            }

            // Dictionary order is not guaranteed, so the stats are sorted by BucketMin. Buckets
            // 200, 0 and 100 come out as 0, 100, 200.
            return stats.Values.OrderBy(item => item.BucketMin).ToList();
        }

        #region Query Methods
        /// <summary>
        /// Creates a query that gets the bets made and how much money they had on them.
        /// </summary>
        private String CreateTotalBetsQueryString(MPAverageBetCountParams parameters)
        {
            // The outer SELECT sums per-platform subqueries that are joined by UNION ALL, so a
            // bucket present on several platforms ends up as one row.
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("SELECT ");
            builder.AppendFormat("Bucket, ");
            builder.AppendFormat("SUM(Gamers) AS Gamers, ");
            builder.AppendFormat("SUM(AmountBet) AS AmountBet, ");
            builder.AppendFormat("SUM(NumBets) AS NumBets ");
            builder.AppendFormat("FROM (");

            // With the first flag, UNION ALL goes between branches and never before the first one.
            // Three platforms give SELECT…, UNION ALL SELECT…, UNION ALL SELECT….
            Boolean first = true;
            // Only platforms that pass ShouldQueryPlatform for the requested gamer handle and
            // platform pairs get a branch.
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
                builder.AppendFormat("SELECT ");
                // The buckets are parameters.BucketSize wide, so with a size of 100
                // an amount of 250 lands in bucket 200 and one of 99 lands in bucket 0.
                builder.AppendFormat("FLOOR(rb.amount / @BucketSize) * @BucketSize AS Bucket, ");
                // Gamers counts distinct accounts within one platform's bucket, and the outer SUM
                // adds these per-platform counts.
                builder.AppendFormat("COUNT(DISTINCT(h.AccountId)) AS Gamers, ");
                builder.AppendFormat("SUM(rb.amount) AS AmountBet, ");
                builder.AppendFormat("COUNT(rb.SubmissionId) AS NumBets ");
                builder.AppendFormat("FROM {0}.Telemetry_Gta5_TELLAVO_BET rb ", platformSchema);
                builder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=rb.SubmissionId ", platformSchema);
                // The restrictions target the rb alias and pass null, so no conditions are added
                // beyond what AddRestrictions produces itself.
                AddRestrictions(builder, platform, parameters, "rb", null);
                builder.AppendFormat("GROUP BY Bucket ");
            }
            // The derived table needs an alias before the outer GROUP BY can read its columns.
            builder.Append(") AS AllStats ");
            builder.Append("GROUP BY Bucket;");
            return builder.ToString();
        }

        /// <summary>
        /// This creates a query that will pull out all of the stats relating to bets that won
        /// depending on the parameters ran in.
        /// </summary>
        private String CreateWinningBetsQueryString(MPAverageBetCountParams parameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("SELECT ");
            builder.AppendFormat("Bucket, ");
            builder.AppendFormat("SUM(AmountBetThatWon) AS AmountBetThatWon, ");
            builder.AppendFormat("SUM(NumWinningBets) AS NumWinningBets ");
            builder.AppendFormat("FROM (");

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
                builder.AppendFormat("SELECT ");
                // This is the same BucketSize-wide bucketing as the total-bets query, so that the bucket
                // keys match when the two results are merged in Generate.
                builder.AppendFormat("FLOOR(job.WinningBetWagerAmount / @BucketSize) * @BucketSize AS Bucket, ");
                builder.AppendFormat("SUM(job.WinningBetWagerAmount) AS AmountBetThatWon, ");
                // Each remaining job row counts as one winning bet.
                builder.AppendFormat("COUNT(*) AS NumWinningBets ");
                builder.AppendFormat("FROM {0}.Telemetry_Gta5_JOB job ", platformSchema);
                builder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=job.SubmissionId ", platformSchema);
                // The extra condition drops job rows whose winning wager amount is zero, so only
                // jobs with a winning bet feed the buckets.
                AddRestrictions(builder, platform, parameters, "job", new String[] { "job.WinningBetWagerAmount != 0" });
                builder.AppendFormat("GROUP BY Bucket ");
            }
            builder.Append(") AS AllStats ");
            builder.Append("GROUP BY Bucket;");
            return builder.ToString();
        }
        #endregion
    } // MPAverageBetReport
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
