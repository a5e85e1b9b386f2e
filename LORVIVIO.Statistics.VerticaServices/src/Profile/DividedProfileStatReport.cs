/*
 * Builds and runs a Vertica report that divides, for each gamer, the sum of the latest values of
 * one set of profile stats by the sum of another set. It then either groups those ratios into
 * fixed-width buckets or totals them in one row. Generate picks the bucketed or single-row SQL and
 * reads each row into a ProfileStatDto. It then compares the gamers counted in the rows with
 * GetGamerCount and adds any shortfall to the bucket holding the ratio of the stats' default
 * values. Both query builders share one nested shape: per-platform UNION ALL branches,
 * latest-value selection, per-gamer sums and a numerator/denominator join. Results come back
 * sorted by bucket start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Text;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Common.Dto.ProfileStats;
using LORVIVIO.Statistics.Common.Vertica;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Util;
using Vertica.Data.VerticaClient;

namespace LORVIVIO.Statistics.VerticaServices.Report.Profile
{
    /// <summary>
    /// Exported through MEF under the IVerticaReport contract, so a composition container can
    /// discover this report alongside the others exported that way.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class DividedProfileStatReport : ProfileStatReportBase<DividedProfileStatParams>
    {
        #region Constructor
        /// <summary>
        /// The report name is handed to the base class; this class sets no state of its own.
        /// </summary>
        public DividedProfileStatReport()
            : base(ReportNames.DividedProfileStatReport)
        {
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Runs one query, turns each row into a ProfileStatDto, pads the result for gamers the
        /// query did not cover, and returns the buckets in ascending order of their start.
        /// </summary>
        protected override List<ProfileStatDto> Generate(VerticaConnection conn, DividedProfileStatParams parameters)
        {
            // Determine the appropriate query to use
            string soloStatQuery;
            // A non-null BucketSize selects the grouped query; null selects the single-row query,
            // whose Bucket column is the constant 0.
            if (parameters.BucketSize != null)
            {
                soloStatQuery = this.CreateBucketBasedQuery(parameters);
            }
            else
            {
                soloStatQuery = this.CreateSoloQuery(parameters);
            }

            // Run the queries
            List<ProfileStatDto> soloProfileStats = new List<ProfileStatDto>();
            using (VerticaCommand statCommand = conn.CreateCommand())
            {
                statCommand.CommandText = soloStatQuery;
                statCommand.Connection = conn;
                using (VerticaDataReader statReader = statCommand.ExecuteReader())
                {
                    while (statReader.Read())
                    {
                        // Column 0 is the bucket start. The width passed is 0 when there is no
                        // bucket size, matching the single-row query.
                        ProfileStatDto item = new ProfileStatDto(
                            statReader.GetDouble(0),
                            (parameters.BucketSize != null ? parameters.BucketSize.Value : 0));
                        // The single-row query aggregates without GROUP BY, so it returns a row
                        // even when no gamer matches. SUM then yields NULL, which is why Total is
                        // checked for DBNull while the count is 0.
                        if (statReader[1] != DBNull.Value)
                        {
                            item.Total = statReader.GetDouble(1).ToString();
                        }

                        if (statReader[2] != DBNull.Value)
                        {
                            // Column 2 is the distinct gamer count for the bucket, kept as text;
                            // the padding step parses it back to a number.
                            item.YValue = statReader.GetUInt64(2).ToString();
                        }
                        soloProfileStats.Add(item);
                    }
                }
            }

            // Sum of the per-bucket gamer counts, which is how many gamers got a ratio. Gamers
            // dropped by the inner join, because they lack a numerator or a denominator stat, or
            // dropped by a zero denominator are not included.
            UInt64 sum = (UInt64)soloProfileStats.Sum(item => Decimal.Parse(item.YValue));
            // The count comes from the base class; comparing it with sum gives the number of
            // gamers left without a computed ratio.
            ulong gamerCount = this.GetGamerCount(conn, parameters);
            if (sum < gamerCount)
            {
                // Stays 0.0 when the denominator stats default to zero, so the padding never
                // divides by zero.
                double defaultValue = 0.0;
                double value = this.GetDefaultValueForStats(parameters.NumeratorStatNames);
                double denomDefault = this.GetDefaultValueForStats(parameters.DenominatorStatNames);
                if (denomDefault != 0.0)
                {
                    // Example: numerator defaults of 10 and denominator defaults of 4 give a
                    // default ratio of 2.5.
                    defaultValue = value / denomDefault;
                }

                // Reuses the existing bucket whose inclusive range holds the default ratio (or the
                // single bucket when there is no bucket size), so the
                // padding merges with real data instead of forming a duplicate bucket.
                ProfileStatDto defaultDto = soloProfileStats.FirstOrDefault(
                    item => parameters.BucketSize == null || (item.BucketMin <= defaultValue && item.BucketMax >= defaultValue));
                if (defaultDto == null)
                {
                    // Start of the bucket holding the default ratio, computed like the SQL FLOOR
                    // expression. A ratio of 2.5 with bucket size 2 gives Floor(1.25) * 2 = 2.
                    double bucketMin = parameters.BucketSize != null ?
                        Math.Floor(defaultValue / parameters.BucketSize.Value) * parameters.BucketSize.Value :
                        0.0;
                    defaultDto = new ProfileStatDto(
                        bucketMin,
                        (parameters.BucketSize != null ? parameters.BucketSize.Value : 0));
                    // This is appended after the query rows; the final sort moves it into place.
                    soloProfileStats.Add(defaultDto);
                }

                // One AddDoubleValue call per missing gamer. With sum 90 and gamerCount 100 the
                // loop runs for index 90 through 99, which is ten calls.
                for (ulong index = sum; index < gamerCount; ++index)
                {
                    defaultDto.AddDoubleValue(defaultValue);
                }
            }

            // Sorting by BucketMin restores ascending order after a padding bucket may have been
            // appended at the end.
            return soloProfileStats.OrderBy(item => item.BucketMin).ToList();
        }

        /// <summary>
        /// Builds three levels of SQL. The inner level reads the latest stat values per platform,
        /// the middle level sums them per gamer and divides numerator by denominator, and the outer
        /// level groups by bucket. Example: a ratio of 7.3 with bucket size 2 gives FLOOR(3.65) * 2
        /// = 6.
        /// </summary>
        private string CreateBucketBasedQuery(DividedProfileStatParams parameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT ");
            builder.Append("Bucket, ");
            builder.Append("SUM(Value) AS Total, ");
            builder.Append("COUNT(DISTINCT(GamerHandle)) AS Gamers ");
            builder.Append("FROM (");
            builder.Append("SELECT ");
            builder.Append("PerGamerNumeratorStats.SummedValues / PerGamerDenominatorStats.SummedValues AS Value, ");
            builder.Append("PerGamerNumeratorStats.GamerHandle AS GamerHandle, ");
            // InvariantCulture writes a fractional bucket size with a period, as the SQL text
            // needs, whatever the current culture is.
            builder.Append(
                String.Format(CultureInfo.InvariantCulture,
                "FLOOR((PerGamerNumeratorStats.SummedValues / PerGamerDenominatorStats.SummedValues) / {0}) * {0} AS Bucket ",
                parameters.BucketSize));
            builder.Append("FROM (");
            builder.Append("SELECT ");
            builder.Append("SUM(Value) AS SummedValues, ");
            builder.Append("GamerHandle, ");
            builder.Append("Platform ");
            builder.Append("FROM (");
            bool isFirst = true;
            // Only platforms accepted by ShouldQueryPlatform for the given gamer handle/platform
            // pairs get a branch. Each branch reads its own platform's schema, and the branches
            // are joined by UNION ALL.
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (isFirst == false)
                {
                    builder.Append("UNION ALL ");
                }
                else
                {
                    isFirst = false;
                }

                string schemaName = Conversion.PlatformToSchema(platform);
                builder.Append(String.Format("SELECT '{0}' AS Platform, GamerHandle, ", platform));
                // Numbering rows per gamer and stat from the newest LastUpdated lets the outer
                // WHERE HistoryIndex = 1 keep only the latest value of each stat, so older history
                // rows are not summed.
                builder.Append("ROW_NUMBER() OVER(PARTITION BY GamerHandle, StatId ORDER BY LastUpdated DESC) AS HistoryIndex, ");
                builder.Append("CASE ");
                // Integer values win over float values; a row with neither counts as 0.0.
                builder.Append("WHEN IntegerValue IS NOT NULL THEN IntegerValue ");
                builder.Append("WHEN FloatValue IS NOT NULL THEN FloatValue ");
                builder.Append("ELSE 0.0 ");
                builder.Append("END AS Value ");
                builder.Append(String.Format("FROM {0}.ProfileStats p ", schemaName));
                // Restrictions are appended for the numerator stat names, taken from the first
                // element of each tuple, using the alias "p".
                this.AddRestrictions(builder, platform, parameters, parameters.NumeratorStatNames.Select(item => item.Item1), "p");
            }
            builder.Append(") AS AllNumeratorStats ");
            builder.Append("WHERE HistoryIndex = 1 ");
            builder.Append("GROUP BY Platform, GamerHandle ");
            builder.Append(") AS PerGamerNumeratorStats ");
            builder.Append("INNER JOIN ( ");
            builder.Append("SELECT ");
            builder.Append("SUM(Value) AS SummedValues, ");
            builder.Append("GamerHandle, ");
            builder.Append("Platform ");
            builder.Append("FROM (");
            isFirst = true;
            // Same branch structure as the numerator side, but restricted to the denominator stat
            // names.
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (isFirst == false)
                {
                    builder.Append("UNION ALL ");
                }
                else
                {
                    isFirst = false;
                }

                string schemaName = Conversion.PlatformToSchema(platform);
                builder.Append(String.Format("SELECT '{0}' AS Platform, GamerHandle, ", platform));
                builder.Append("ROW_NUMBER() OVER(PARTITION BY GamerHandle, StatId ORDER BY LastUpdated DESC) AS HistoryIndex, ");
                builder.Append("CASE ");
                builder.Append("WHEN IntegerValue IS NOT NULL THEN IntegerValue ");
                builder.Append("WHEN FloatValue IS NOT NULL THEN FloatValue ");
                builder.Append("ELSE 0.0 ");
                builder.Append("END AS Value ");
                builder.Append(String.Format("FROM {0}.ProfileStats p ", schemaName));
                this.AddRestrictions(builder, platform, parameters, parameters.DenominatorStatNames.Select(item => item.Item1), "p");
            }
            builder.Append(") AS AllDenominatorStats ");
            builder.Append("WHERE HistoryIndex = 1 ");
            builder.Append("GROUP BY Platform, GamerHandle ");
            builder.Append(") AS PerGamerDenominatorStats ");
            // The join uses both handle and platform, so a ratio only combines sums from the same
            // platform. A gamer lacking either side drops out of the result.
            builder.Append("ON PerGamerNumeratorStats.GamerHandle = PerGamerDenominatorStats.GamerHandle AND PerGamerNumeratorStats.Platform = PerGamerDenominatorStats.Platform ");
            // Excluding zero denominators avoids division by zero in both the ratio and the bucket
            // expression.
            builder.Append("WHERE PerGamerDenominatorStats.SummedValues <> 0 ");
            builder.Append(") AS PerGamerStats ");
            // Each output row is one bucket: its start, the sum of the ratios in it and the count
            // of distinct gamers in it.
            builder.Append("GROUP BY Bucket;");
            return builder.ToString();
        }

        /// <summary>
        /// Same numerator/denominator construction as the bucketed query, but the outer level sums
        /// all ratios into one row with a constant bucket of 0, which Generate reads the same way.
        /// </summary>
        private string CreateSoloQuery(DividedProfileStatParams parameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT ");
            builder.Append("0 AS Bucket, ");
            builder.Append("SUM(PerGamerNumeratorStats.SummedValues / PerGamerDenominatorStats.SummedValues) AS Total, ");
            // The count column is aliased GamerHandle here, but Generate reads it by position as
            // column 2.
            builder.Append("COUNT(DISTINCT(PerGamerNumeratorStats.GamerHandle)) AS GamerHandle ");
            builder.Append("FROM (");
            builder.Append("SELECT ");
            builder.Append("SUM(Value) AS SummedValues, ");
            builder.Append("GamerHandle, ");
            builder.Append("Platform ");
            builder.Append("FROM (");
            bool isFirst = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (isFirst == false)
                {
                    builder.Append("UNION ALL ");
                }
                else
                {
                    isFirst = false;
                }

                string schemaName = Conversion.PlatformToSchema(platform);
                builder.Append(String.Format("SELECT '{0}' AS Platform, GamerHandle, ", platform));
                builder.Append("ROW_NUMBER() OVER(PARTITION BY GamerHandle, StatId ORDER BY LastUpdated DESC) AS HistoryIndex, ");
                builder.Append("CASE ");
                builder.Append("WHEN IntegerValue IS NOT NULL THEN IntegerValue ");
                builder.Append("WHEN FloatValue IS NOT NULL THEN FloatValue ");
                builder.Append("ELSE 0.0 ");
                builder.Append("END AS Value ");
                builder.Append(String.Format("FROM {0}.ProfileStats p ", schemaName));
                this.AddRestrictions(builder, platform, parameters, parameters.NumeratorStatNames.Select(item => item.Item1), "p");
            }
            builder.Append(") AS AllNumeratorStats ");
            builder.Append("WHERE HistoryIndex = 1 ");
            builder.Append("GROUP BY Platform, GamerHandle ");
            builder.Append(") AS PerGamerNumeratorStats ");
            builder.Append("INNER JOIN ( ");
            builder.Append("SELECT ");
            builder.Append("SUM(Value) AS SummedValues, ");
            builder.Append("GamerHandle, ");
            builder.Append("Platform ");
            builder.Append("FROM (");
            isFirst = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (isFirst == false)
                {
                    builder.Append("UNION ALL ");
                }
                else
                {
                    isFirst = false;
                }

                string schemaName = Conversion.PlatformToSchema(platform);
                builder.Append(String.Format("SELECT '{0}' AS Platform, GamerHandle, ", platform));
                builder.Append("ROW_NUMBER() OVER(PARTITION BY GamerHandle, StatId ORDER BY LastUpdated DESC) AS HistoryIndex, ");
                builder.Append("CASE ");
                builder.Append("WHEN IntegerValue IS NOT NULL THEN IntegerValue ");
                builder.Append("WHEN FloatValue IS NOT NULL THEN FloatValue ");
                builder.Append("ELSE 0.0 ");
                builder.Append("END AS Value ");
                builder.Append(String.Format("FROM {0}.ProfileStats p ", schemaName));
                this.AddRestrictions(builder, platform, parameters, parameters.DenominatorStatNames.Select(item => item.Item1), "p");
            }
            builder.Append(") AS AllDenominatorStats ");
            builder.Append("WHERE HistoryIndex = 1 ");
            builder.Append("GROUP BY Platform, GamerHandle ");
            builder.Append(") AS PerGamerDenominatorStats ");
            builder.Append("ON PerGamerNumeratorStats.GamerHandle = PerGamerDenominatorStats.GamerHandle AND PerGamerNumeratorStats.Platform = PerGamerDenominatorStats.Platform ");
            builder.Append("WHERE PerGamerDenominatorStats.SummedValues <> 0;");
            return builder.ToString();
        }
        #endregion
    } // LORVIVIO.Statistics.VerticaServices.Report.Profile.DividedProfileStatReport {Class}
} // LORVIVIO.Statistics.VerticaServices.Report.Profile {Namespace}
