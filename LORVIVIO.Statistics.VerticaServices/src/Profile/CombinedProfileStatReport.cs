using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Vertica.Data.VerticaClient;
using LORVIVIO.Statistics.Common.Dto.ProfileStats;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Util;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.VerticaServices.Report.Profile
{
    /// <summary>
    /// This report takes a list of stat names and combines them all together into a single summed
    /// value that gets passed back. The service allows users to request a bucket size
    /// so that it can be broken up into smaller parts before it gets analysed, though you
    /// can request that it is solo bucketed so the buckets are fromatted in the same
    /// way as the other bucket reports (with total and gamer count).
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class CombinedProfileStatReport : ProfileStatReportBase<CombinedProfileStatParams>
    {
        #region Constructor
        /// <summary>
        /// Default constructor that sets the base name property.
        /// </summary>
        public CombinedProfileStatReport()
            : base(ReportNames.CombinedProfileStatReport)
        {
        }
        #endregion // Constructor

        #region Vertica
        /// <summary>
        /// Generates the report specified by the get request.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected override List<ProfileStatDto> Generate(VerticaConnection conn,
            CombinedProfileStatParams parameters)
        {
            string query;
            if (parameters.BucketSize != null)
            {
                query = CreateBucketBasedQuery(parameters);
            }
            else
            {
                query = CreateSoloQuery(parameters);
            }

            VerticaCommand command = conn.CreateCommand();
            command.CommandText = query;
            command.Connection = conn;
            VerticaDataReader reader = command.ExecuteReader(CommandBehavior.Default);

            List<ProfileStatDto> results = new List<ProfileStatDto>();
            while (reader.Read())
            {
                // Column 0 is the bucket key; a null BucketSize yields a width of 0, matching the
                // solo query's single row with Bucket 0.
                ProfileStatDto bucket = new ProfileStatDto(reader.GetDouble(0),
                    parameters.BucketSize != null ? (double)parameters.BucketSize : 0);
                // SUM returns NULL when no stat rows matched, so Total keeps its default in that
                // case.
                if (reader[1] != DBNull.Value)
                {
                    bucket.Total = reader.GetDecimal(1).ToString();
                }
                if (reader[2] != DBNull.Value)
                {
                    bucket.YValue = reader.GetUInt64(2).ToString();
                }
                results.Add(bucket);
            }

            // If we're not ignoring the default value(where clients would need the raw value for
            // additional post processing) we will do some additional logic to ensure that we have
            // the correct buckets from the default values.
            if (!parameters.IgnoreDefaultValues)
            {
                // Sum of the gamer counts read from every row; a row whose Gamers column was NULL
                // keeps the DTO's default YValue, which must parse as a decimal or this throws.
                ulong totalGamers = (ulong)results.Sum(item => Decimal.Parse(item.YValue));
                ulong allGamers = GetGamerCount(conn, parameters);
                // Gamers with no stored value for any requested stat appear in no row, so the gap
                // between the overall gamer count and the counted gamers is credited to the
                // default combined value.
                if (totalGamers < allGamers)
                {
                    double combinedDefaultValue = GetDefaultValueForStats(parameters.StatNames);

                    // These gamers have values that default so simply increment the bucket with the
                    // default combined value by the number of missing gamers, first off make sure that a default
                    // bucket exists, if it doesn't add it now.
                    ProfileStatDto defaultBucket = results.FirstOrDefault(item =>
                        parameters.BucketSize == null ||
                        (item.BucketMin <= combinedDefaultValue &&
                        item.BucketMax >= combinedDefaultValue));
                    if (defaultBucket == null)
                    {
                        // Bucket start matches the SQL bucket key, FLOOR(sum / size) * size;
                        // e.g. default 25 with size 10 gives 20. With no bucket
                        // size everything lands in bucket 0.
                        double bucketMin = parameters.BucketSize != null ?
                            Math.Floor(combinedDefaultValue / (double)parameters.BucketSize) * (double)parameters.BucketSize : 0;
                        defaultBucket = new ProfileStatDto(bucketMin,
                            parameters.BucketSize != null ? (double)parameters.BucketSize : 0);
                        results.Add(defaultBucket);
                    }

                    // Now increase it by the missing players.
                    for (ulong i = totalGamers; i < allGamers; i++)
                    {
                        defaultBucket.AddDoubleValue(combinedDefaultValue);
                    }
                }
            }
            
            // Rows come back from GROUP BY in no guaranteed order and a default bucket may be
            // appended last, so sort by BucketMin before returning.
            return results.OrderBy(item => item.BucketMin).ToList();
        }
        #endregion // Vertica

        #region Query Generation Methods
        /// <summary>
        /// Create the Vertica query when the report is to be bucket based.
        /// </summary>
        /// <param name="parameters">Parameters holding the stats, platforms and bucket size to query</param>
        /// <returns>Vertica select query string with appropriate columns and where clauses</returns>
        private string CreateBucketBasedQuery(CombinedProfileStatParams parameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT ");
            builder.Append("Bucket, ");
            builder.Append("SUM(SummedValues) AS Total, ");
            builder.Append("COUNT(DISTINCT(GamerHandle)) AS Gamers ");

            builder.Append("FROM (");
            builder.Append("SELECT ");
            builder.Append("SUM(Value) AS SummedValues, ");
            builder.Append("GamerHandle, ");
            // Bucket key is the lower edge of the bucket, e.g. size 10 and summed value 37 gives
            // 30. BucketSize is written straight into the SQL text, so its string form must be a
            // valid numeric literal.
            builder.Append(String.Format(CultureInfo.InvariantCulture, "FLOOR(SUM(Value) / {0}) * {0} AS Bucket ", parameters.BucketSize));
            builder.Append("FROM (");
            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item =>
                ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                // Each queried platform adds one SELECT joined with UNION ALL; if no platform
                // passes ShouldQueryPlatform the FROM subquery is empty and the SQL is invalid.
                if (!first)
                {
                    builder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string platformSchema = Util.Conversion.PlatformToSchema(platform);
                builder.Append(String.Format("SELECT '{0}' AS Platform, GamerHandle, ", platform));
                // Stats keep history rows; numbering by LastUpdated descending per gamer and stat
                // lets the outer WHERE HistoryIndex = 1 keep only the latest value of each stat.
                builder.Append("ROW_NUMBER() OVER(PARTITION BY GamerHandle, StatId ORDER BY LastUpdated DESC) AS HistoryIndex, ");
                builder.Append("CASE ");
                builder.Append("WHEN IntegerValue IS NOT NULL THEN IntegerValue ");
                builder.Append("WHEN FloatValue IS NOT NULL THEN FloatValue ");
                // A row with neither an integer nor a float value counts as 0 in the sum.
                builder.Append("ELSE 0.0 ");
                builder.Append("END AS Value ");
                builder.Append(String.Format("FROM {0}.ProfileStats p ", platformSchema));
                AddRestrictions(builder, platform, parameters, parameters.StatNames.Select(item => item.Item1), "p");
            }

            builder.Append(") AS AllStats ");
            builder.Append("WHERE HistoryIndex = 1 ");
            // Grouping by Platform as well as GamerHandle sums each gamer's stats per platform, so
            // the same handle on two platforms forms two sums, though COUNT(DISTINCT) later counts
            // the handle once per bucket.
            builder.Append("GROUP BY Platform, GamerHandle ");
            builder.Append(") AS PerGamerStats ");
            builder.Append("GROUP BY Bucket;");
            return builder.ToString();
        }

        /// <summary>
        /// Create the Vertica query when the report is to be a single total.
        /// </summary>
        /// <param name="parameters">Parameters holding the stats and platforms to query</param>
        /// <returns>Vertica select query string with appropriate columns and where clauses</returns>
        private string CreateSoloQuery(CombinedProfileStatParams parameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT ");
            // Constant bucket 0 keeps the column layout the same as the bucket query, so Generate
            // reads both with one loop.
            builder.Append("0 AS Bucket, ");
            builder.Append("SUM(Value) AS Total, ");
            builder.Append("COUNT(DISTINCT(GamerHandle)) AS Gamers ");
            builder.Append("FROM (");
            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item =>
                ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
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
                builder.Append(String.Format("SELECT '{0}' AS Platform, GamerHandle, ", platform));
                builder.Append("ROW_NUMBER() OVER(PARTITION BY GamerHandle, StatId ORDER BY LastUpdated DESC) AS HistoryIndex, ");
                builder.Append("CASE ");
                builder.Append("WHEN IntegerValue IS NOT NULL THEN IntegerValue ");
                builder.Append("WHEN FloatValue IS NOT NULL THEN FloatValue ");
                builder.Append("ELSE 0.0 ");
                builder.Append("END AS Value ");
                builder.Append(String.Format("FROM {0}.ProfileStats p ", platformSchema));
                AddRestrictions(builder, platform, parameters,
                    parameters.StatNames.Select(item => item.Item1), "p");
            }
            builder.Append(") AS AllStats ");
            // With no GROUP BY this aggregate always returns exactly one row, even when nothing
            // matched.
            builder.Append("WHERE HistoryIndex = 1;");
            return builder.ToString();
        }
        #endregion // Query Generation Methods
    } // CombinedProfileStatReport
} // LORVIVIO.Statistics.VerticaServices.Report.Profile
