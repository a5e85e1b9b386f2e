/*
 * Builds a time series of summed profile-stat values, bucketed into fixed sample intervals and
 * combined across every requested platform. Generate calls RetrievePerGamerDataSampled. For each
 * platform, that method builds a Vertica SQL string with CreateSqlQueryStringSampled, runs it
 * through the string overload, and merges the rows by interval number. The merged buckets are
 * sorted by interval and turned into string-valued DTOs. Filter values are placed in the SQL as
 * quoted literals after their single quotes are doubled, and the account joins are added only when
 * a filter needs those tables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Vertica.Data.VerticaClient;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.ProfileStats;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Util;

namespace LORVIVIO.Statistics.VerticaServices.Report.Profile
{

    /// <summary>
    /// Exported through MEF under the IVerticaReport contract, so it is found by contract type
    /// rather than by its concrete class.
    /// </summary>
    [Export(typeof(LORVIVIO.Statistics.Common.Vertica.Report.IVerticaReport))]
    internal class HistoricalProfileStatReport : VerticaReportBase<List<ProfileStatHistoricalDto>, HistoricalProfileStatParams>
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        public HistoricalProfileStatReport()
            : base(ReportNames.HistoricalProfileStatReport)
        {
        }
        #region Overrides of VerticaReportBase<List<ProfileStatHistoricalDto>,HistoricalProfileStatParams>

        /// <summary>
        /// Generates the report.
        /// </summary>
        /// <param name="conn">The database connection.</param>
        /// <param name="parameters">The report generation parameters.</param>
        /// <returns>The generated report.</returns>
        protected override List<ProfileStatHistoricalDto> Generate(VerticaConnection conn,
            HistoricalProfileStatParams parameters)
        {
            IList<PerIntervalData> allGamerStats = RetrievePerGamerDataSampled(
                conn,
                parameters.StatNames,
                parameters);

            // Both fields become strings through ToString, so the double's text, such as its
            // decimal separator, follows the current thread culture.
            List<ProfileStatHistoricalDto> results = allGamerStats.Select(
                item => new ProfileStatHistoricalDto()
                {
                    Interval = item.Interval.ToString(),
                    Value = item.Value.ToString()
                }).ToList();

            return results;
        }
        #endregion //Overrides of VerticaReportBase<List<ProfileStatHistoricalDto>,HistoricalProfileStatParams>

        /// <summary>
        /// Returns at most one entry per interval number. Values from different platforms that fall
        /// into the same interval are added together.
        /// </summary>
        protected IList<PerIntervalData> RetrievePerGamerDataSampled(
            VerticaConnection conn,
            IList<string> statNames,
            HistoricalProfileStatParams parameters)
        {
            IDictionary<long, PerIntervalData> allGamerStats =
                new Dictionary<long, PerIntervalData>();
            foreach (LORVIVIO.TELLAVO.TELLAVOPlatform platform in parameters.Platforms)
            {
                // When handle filters exist but none names this platform, the platform is skipped
                // and never queried. With no handle filters at all, every platform in Platforms is
                // queried.
                if (parameters.GamerHandlePlatformPairs.Any() &&
                    !parameters.GamerHandlePlatformPairs.Any(item => item.Item2 == platform))
                {
                    continue;
                }

                string dbQueryString = CreateSqlQueryStringSampled(platform, statNames, parameters);
                IList<PerIntervalData> platformStats =
                    RetrievePerGamerDataSampled(conn, dbQueryString);
                foreach (PerIntervalData data in platformStats)
                {
                    if (allGamerStats.ContainsKey(data.Interval))
                    {
                        // The first platform's object for an interval is kept and later platforms
                        // add into it. For example, interval 4 with 10 on one platform and 5 on
                        // another ends as a single entry of 15.
                        allGamerStats[data.Interval].Value += data.Value;
                    }
                    else
                    {
                        allGamerStats.Add(data.Interval, data);
                    }
                }
            }

            IList<PerIntervalData> results = allGamerStats.Values.ToList();
            // Dictionary enumeration order is not guaranteed, so the merged buckets are sorted
            // here to give an ascending series.
            results = results.OrderBy(item => item.Interval).ToList();
            return results;
        }

        protected string CreateSqlQueryStringSampled(
            LORVIVIO.TELLAVO.TELLAVOPlatform platform,
            IList<string> statNames,
            HistoricalProfileStatParams parameters)
        {
            string schema = Conversion.PlatformToSchema(platform);
            // Converts minutes to seconds for the epoch division; a sample interval of 15 minutes
            // gives 900.
            uint intervalInSeconds = parameters.SampleIntervalMinutes * 60;
            string startDate = "NOW()";
            if (parameters.StartDate != null)
            {
                // The "u" format gives a universal sortable date-time, which is wrapped in single
                // quotes to form a SQL timestamp literal. Without a StartDate, both the interval
                // origin and the lower bound use NOW().
                startDate = "'" + parameters.StartDate.Value.ToString("u") + "'";
            }

            string endDate = "NOW()";
            if (parameters.EndDate != null)
            {
                endDate = "'" + parameters.EndDate.Value.ToString("u") + "'";
            }

            StringBuilder dbQuery = new StringBuilder();

            dbQuery.Append(string.Format("SELECT FLOOR(",
                intervalInSeconds));
            // The interval number is the bucket of LastUpdated minus the bucket of midnight on the
            // start date. With 3600 seconds, a row at 05:40 on the start day gives round(5.67)
            // minus 0, which is interval 6.
            dbQuery.Append(string.Format("round(extract('epoch' from LastUpdated) / {0}) ",
                intervalInSeconds));
            dbQuery.Append(string.Format("-round(extract('epoch' from DATE({0})) / {1})) AS Interval, ",
                startDate, intervalInSeconds));
            // Integer and float columns are summed separately with nulls counted as 0, so a stat
            // stored in either column contributes.
            dbQuery.Append("SUM(COALESCE(IntegerValue, 0)) + SUM(COALESCE(FloatValue, 0)) AS SUM ");

            dbQuery.Append(string.Format("FROM (SELECT *, ROW_NUMBER() OVER(PARTITION BY round(extract('epoch' from LastUpdated) / {0})) ",
                intervalInSeconds));
            dbQuery.Append(string.Format("FROM {0}.ProfileStats ",
                schema));
            dbQuery.Append(string.Format("WHERE LastUpdated BETWEEN {0} AND {1}) AS AllStats ",
                startDate, endDate));

            // The player-account join is needed for handle filtering and is the base for the
            // account join. It is added only when at least one player-level filter is present.
            if (parameters.AgeMin != null ||
                parameters.AgeMax != null ||
                parameters.CountryCodes.Any() ||
                parameters.SocialClubUsernames.Any() ||
                parameters.GamerHandlePlatformPairs.Any())
            {
                AddPlayerAccountJoin(dbQuery, platform, "AllStats.PlayerAccountId");

                if (parameters.AgeMin != null ||
                    parameters.AgeMax != null ||
                    parameters.CountryCodes.Any() ||
                    parameters.SocialClubUsernames.Any())
                {
                    // This join supplies the ra columns used by the country and username filters,
                    // so it is added only for those filters or for the age bounds.
                    AddSolvitraAccountJoin(dbQuery);
                }
            }

            if (statNames.Any())
            {
                // Each later filter starts with AND if any earlier filter was written, and with
                // WHERE otherwise. With no stat names but some handles, the handle clause opens
                // with WHERE and a following country clause uses AND.
                dbQuery.Append(" WHERE StatName IN ('" + String.Join("', '", EscapeSqlLiterals(statNames)) + "') ");
            }

            IEnumerable<string> gamerHandles =
                (parameters.GamerHandlePlatformPairs.Where(item => item.Item2 == platform).Select(item => item.Item1));
            if (gamerHandles.Any())
            {
                dbQuery.Append((statNames.Any() ? " AND " : " WHERE "));
                dbQuery.Append(string.Format(" pa.UserName IN ('{0}')",
                    string.Join("', '", EscapeSqlLiterals(gamerHandles))));
            }

            if (parameters.CountryCodes.Any())
            {
                dbQuery.Append((statNames.Any() || gamerHandles.Any() ? " AND " : " WHERE "));
                dbQuery.Append(string.Format(" ra.CountryCode IN ('{0}')",
                    string.Join("', '", EscapeSqlLiterals(parameters.CountryCodes))));
            }

            if (parameters.SocialClubUsernames.Any())
            {
                dbQuery.Append((statNames.Any() || gamerHandles.Any() || parameters.CountryCodes.Any() ? " AND " : " WHERE "));
                dbQuery.Append(string.Format(" ra.Nickname IN ('{0}')",
                    string.Join("', '", EscapeSqlLiterals(parameters.SocialClubUsernames))));
            }

            // The query groups on the raw epoch bucket rather than on the interval alias, and
            // orders on the same expression.
            dbQuery.Append(string.Format("GROUP BY round(extract('epoch' from LastUpdated) / {0}) ",
                intervalInSeconds));
            dbQuery.Append(string.Format("ORDER BY round(extract('epoch' from LastUpdated) / {0}) ASC;",
                intervalInSeconds));

            return dbQuery.ToString();
        }

        /// <summary>
        /// Doubles single quotes so the values can be placed inside SQL string literals.
        /// </summary>
        private static IEnumerable<string> EscapeSqlLiterals(IEnumerable<string> values)
        {
            // A null value stays null rather than being passed to Replace.
            return values.Select(value => value == null ? null : value.Replace("'", "''"));
        }

        /// <summary>
        /// Runs one query and reads column 0 as the interval and column 1 as the summed value.
        /// </summary>
        protected IList<PerIntervalData> RetrievePerGamerDataSampled(
            VerticaConnection conn,
            string dbQueryString)
        {
            IList<PerIntervalData> results = new List<PerIntervalData>();
            using (VerticaCommand command = conn.CreateCommand())
            {
                command.CommandText = dbQueryString;
                command.Connection = conn;
                using (VerticaDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        PerIntervalData result = new PerIntervalData();
                        result.Interval = reader.GetInt64(0);
                        // A NULL sum leaves Value at its default of 0, so the interval still
                        // appears in the series.
                        if (reader[1] != DBNull.Value)
                        {
                            result.Value = reader.GetDouble(1);
                        }
                        results.Add(result);
                    }
                }
            }
            return results;
        }

        protected class PerIntervalData
        {
            public long Interval
            {
                get;
                set;
            }

            public double Value
            {
                get;
                set;
            }
        }
    }
} // LORVIVIO.Statistics.VerticaServices.Report.Profile
