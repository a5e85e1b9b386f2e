/*
 * Builds and runs Vertica SQL for profile statistic reports and groups the resulting numbers into
 * ordered ranges. For each requested platform it picks that platform's schema and queries its
 * ProfileStats table. It joins account tables only when age, country, nickname or gamer-handle
 * filters are set, then filters by stat names, dates and those values. RetrievePerGamerData sums
 * each gamer's latest value of the chosen stats, and GetGamerCount counts distinct accounts; both
 * skip platforms that none of the given gamer handles belong to. BucketiseNumbers turns a sequence
 * of values into ranges, and AddRestrictions with the overridable GetRestrictions lets a derived
 * report build its own WHERE clause from the same filters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using LORVIVIO.Base.Extensions;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Common.Dto.ProfileStats;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.VerticaServices.Report;
using LORVIVIO.Statistics.VerticaServices.Util;
using Vertica.Data.VerticaClient;

namespace LORVIVIO.Statistics.VerticaServices.Report.Profile
{
    /// <summary>
    /// 
    /// </summary>
    /// <typeparam name="TParam"></typeparam>
    internal abstract class ProfileStatReportBase<TParam> : VerticaReportBase<List<ProfileStatDto>, TParam>
        where TParam : class
    {
        #region Protected Fields

        /// <summary>
        /// The bucket size to use when none is provided.
        /// </summary>
        protected static uint c_defaultBucketSize = 10;

        #endregion Protected Fields

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="ProfileStatReportBase{TParam}"/>
        /// class.
        /// </summary>
        /// <param name="name"></param>
        protected ProfileStatReportBase(String name)
            : base(name)
        {
        }

        #endregion Constructor(s)

        #region Protected Methods

        /// <summary>
        /// Appends the joins and the WHERE clause for a query whose stats table is aliased as
        /// tableAlias; it must be called right after the FROM clause has been written, since the
        /// joins have to precede the WHERE text.
        /// </summary>
        protected void AddRestrictions(StringBuilder sb, TELLAVOPlatform platform,
            ProfileStatParams parameters, IEnumerable<String> statNames, String tableAlias)
        {
            // The player account join is needed by every filter that is not on the stats table
            // itself, including a gamer-handle filter on its own.
            if (parameters.AgeMin != null || parameters.AgeMax != null ||
                parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any() ||
                parameters.GamerHandlePlatformPairs.Any())
            {
                AddPlayerAccountJoin(sb, platform, String.Format("{0}.PlayerAccountId", tableAlias));
                // The second join is added only for age, country or nickname filters, because a
                // gamer-handle filter is met by the player account join alone.
                if (parameters.AgeMin != null || parameters.AgeMax != null ||
                    parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any())
                {
                    AddSolvitraAccountJoin(sb);
                }
            }

            // GetRestrictions is an iterator, so the conditions are built lazily and enumerated by
            // both Any and Join below.
            IEnumerable<String> restrictions = GetRestrictions(parameters, statNames, tableAlias, platform);
            
            // With the base GetRestrictions the stat-name condition is always yielded, so WHERE is
            // always written; an override that yields nothing leaves the query unfiltered.
            if (restrictions.Any())
            {
                sb.Append(String.Format("WHERE "));
                sb.Append(String.Join(" AND ", restrictions));
            }
        }

        /// <summary>
        /// Yields each WHERE condition separately so AddRestrictions can join them with AND; an
        /// override can add to or replace these.
        /// </summary>
        protected virtual IEnumerable<String> GetRestrictions(ProfileStatParams parameters,
            IEnumerable<String> statNames, String tableAlias, TELLAVOPlatform platform)
        {
            // Stat names are escaped by JoinSqlLiterals and wrapped in quotes here, so the list
            // becomes for example IN ('A', 'B').
            yield return String.Format("{0}.StatName IN ('{1}')",
                tableAlias, JoinSqlLiterals(statNames));

            // With both dates the range is inclusive at both ends; dates use the "u" universal
            // sortable format so Vertica can read them as text.
            if (parameters.StartDate != null && parameters.EndDate != null)
            {
                yield return String.Format("{0}.LastUpdated BETWEEN '{1}' AND '{2}'",
                    tableAlias, parameters.StartDate.Value.ToString("u"), parameters.EndDate.Value.ToString("u"));
            }
            else
            {
                // With only one date given, the range is open on the other side; with neither, no
                // date condition is added.
                if (parameters.StartDate != null)
                {
                    yield return String.Format("{0}.LastUpdated >= '{1}'",
                        tableAlias, parameters.StartDate.Value.ToString("u"));
                }
                else if (parameters.EndDate != null)
                {
                    yield return String.Format("{0}.LastUpdated <= '{1}'",
                        tableAlias, parameters.EndDate.Value.ToString("u"));
                }
            }

            // The ra alias refers to the account join added by AddRestrictions when country or
            // nickname filters are present.
            if (parameters.CountryCodes.Any())
            {
                yield return String.Format("ra.CountryCode IN ('{0}')",
                    JoinSqlLiterals(parameters.CountryCodes));
            }

            if (parameters.SocialClubUsernames.Any())
            {
                yield return String.Format("ra.Nickname IN ('{0}')",
                    JoinSqlLiterals(parameters.SocialClubUsernames));
            }

            // Only handles paired with the platform being queried are used; pairs for other
            // platforms are ignored for this query.
            IEnumerable<String> gamerHandles =
                parameters.GamerHandlePlatformPairs.Where(item => item.Item2 == platform).Select(item => item.Item1);
            if (gamerHandles.Any())
            {
                yield return String.Format("pa.UserName IN ('{0}')",
                    JoinSqlLiterals(gamerHandles));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="statNames"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected IList<PerGamerData> RetrievePerGamerData(VerticaConnection conn,
            IEnumerable<String> statNames, ProfileStatParams parameters)
        {
            // Collects rows from every requested platform into one list, each row tagged with its
            // platform by the per-platform overload.
            IList<PerGamerData> perGamerData = new List<ProfileStatReportBase<TParam>.PerGamerData>();

            foreach (TELLAVOPlatform platform in parameters.Platforms)
            {
                // When gamer handles are given but none belong to this platform, the platform is
                // skipped; querying it would add no user name filter and so return every gamer on
                // it.
                if (parameters.GamerHandlePlatformPairs.Any() &&
                    !parameters.GamerHandlePlatformPairs.Any(item => item.Item2 == platform))
                {
                    continue;
                }
                perGamerData.AddRange(RetrievePerGamerData(conn, platform, statNames, parameters));
            }

            return perGamerData;
        }

        /// <summary>
        /// Adds up per-platform distinct account counts, so an account seen on two platforms is
        /// counted once on each.
        /// </summary>
        protected ulong GetGamerCount(VerticaConnection conn, ProfileStatParams parameters)
        {
            ulong gamerCount = 0UL;
            foreach (TELLAVOPlatform platform in parameters.Platforms)
            {
                // Same skip rule as RetrievePerGamerData, so an unrelated platform does not add
                // its whole population to the count.
                if (parameters.GamerHandlePlatformPairs.Any() &&
                    !parameters.GamerHandlePlatformPairs.Any(item => item.Item2 == platform))
                {
                    continue;
                }
                gamerCount += GetGamerCount(conn, platform, parameters);
            }
            return gamerCount;
        }
        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Joins the values into a list of SQL string literals, escaping embedded quotes.
        /// </summary>
        private static String JoinSqlLiterals(IEnumerable<String> values)
        {
            // Doubles each single quote and treats null as empty; for ["a", "O'Neil"] it returns
            // a', 'O''Neil, which callers wrap in quotes to get 'a', 'O''Neil'.
            return String.Join("', '", values.Select(value => (value ?? String.Empty).Replace("'", "''")));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="platform"></param>
        /// <param name="statNames"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private IList<PerGamerData> RetrievePerGamerData(VerticaConnection conn, TELLAVOPlatform platform,
            IEnumerable<String> statNames, ProfileStatParams parameters)
        {
            // Runs the per-gamer query for one platform and turns each result row, one per gamer
            // handle, into a PerGamerData.
            using (VerticaCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = CreateSqlQueryString(platform, statNames, parameters);
                cmd.Connection = conn;

                using (VerticaDataReader reader = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    IList<PerGamerData> perGamerData = new List<ProfileStatReportBase<TParam>.PerGamerData>();
                    while (reader.Read())
                    {
                        PerGamerData gamerData = new ProfileStatReportBase<TParam>.PerGamerData();
                        gamerData.Platform = platform;
                        // Column order follows the SELECT in CreateSqlQueryString: handle, summed
                        // float values, summed integer values.
                        gamerData.Gamer = reader.GetString(0);
                        // The float sum wins when present; if both sums are null, Value keeps its
                        // default of 0.
                        if (reader[1] != DBNull.Value)
                        {
                            gamerData.Value = reader.GetDouble(1);
                        }
                        else if (reader[2] != DBNull.Value)
                        {
                            gamerData.Value = reader.GetInt64(2);
                        }
                        perGamerData.Add(gamerData);
                    }

                    return perGamerData;
                }
            }
        }

        /// <summary>
        /// Builds a query returning, per gamer, the sum of the latest value of each requested stat
        /// on this platform.
        /// </summary>
        private String CreateSqlQueryString(TELLAVOPlatform platform, IEnumerable<String> statNames,
            ProfileStatParams parameters)
        {
            String schema = Conversion.PlatformToSchema(platform);
            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT GamerHandle, SUM(FloatValue) AS SummedFloatValues, SUM(IntegerValue) AS SummedIntValues FROM ");
            // This section is a bit ugly but I thought it ok to get around performance issues in the database.
            sb.Append("(SELECT p.*, ");
            // Numbers each gamer's history of each stat from newest to oldest, so index 1 marks
            // the most recent row.
            sb.Append("    ROW_NUMBER() ");
            sb.Append("        OVER(PARTITION BY GamerHandle, StatId ");
            sb.Append("            ORDER BY LastUpdated DESC) AS HistoryIndex ");
            sb.Append("    FROM ");
            sb.Append(String.Format("{0}.ProfileStats p ", schema));

            if (parameters.AgeMin != null || parameters.AgeMax != null ||
                parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any() ||
                parameters.GamerHandlePlatformPairs.Any())
            {
                AddPlayerAccountJoin(sb, platform, "p.PlayerAccountId");
                if (parameters.AgeMin != null || parameters.AgeMax != null ||
                    parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any())
                {
                    AddSolvitraAccountJoin(sb);
                }
            }

            // These filters sit inside the subquery, so ranking only sees rows that pass them; the
            // latest row is therefore the latest before EndDate.
            sb.Append("WHERE StatName IN ('" + JoinSqlLiterals(statNames) + "') ");
            // EndDate is exclusive here, unlike the inclusive BETWEEN in GetRestrictions, and
            // StartDate is not applied to this query.
            if (parameters.EndDate != null)
            {
                sb.Append("AND LastUpdated < '" + parameters.EndDate.Value.ToString("u") + "' ");
            }
            IEnumerable<string> gamerHandleItems = parameters.GamerHandlePlatformPairs.Where(item => item.Item2 == platform).Select(item => item.Item1);
            if(gamerHandleItems.Any())
            {
                sb.Append(String.Format("AND pa.UserName IN ('{0}') ", JoinSqlLiterals(gamerHandleItems)));
            }
            if(parameters.CountryCodes.Any())
            {
                sb.Append(String.Format("AND ra.CountryCode IN ('{0}') ", JoinSqlLiterals(parameters.CountryCodes)));
            }
            if(parameters.SocialClubUsernames.Any())
            {
                sb.Append(String.Format("AND ra.Nickname IN ('{0}') ", JoinSqlLiterals(parameters.SocialClubUsernames)));
            }
            
            // Keeps one row per stat per gamer, then sums across stats; a gamer with rows 5 then 8
            // for one stat and 3 for another yields 8 + 3 = 11.
            sb.Append(") AS AllStats WHERE AllStats.HistoryIndex = 1 GROUP BY GamerHandle;");
            
            return sb.ToString();
        }

        /// <summary>
        /// Counts distinct accounts on one platform that have any of a fixed set of walking-time
        /// stats, under the same filters as the per-gamer query.
        /// </summary>
        private ulong GetGamerCount(VerticaConnection conn, TELLAVOPlatform platform, ProfileStatParams parameters)
        {
            String schema = Conversion.PlatformToSchema(platform);
            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT COUNT(DISTINCT(pa.AccountId)) AS NumberOfGamers ");
            sb.Append(String.Format("FROM {0}.ProfileStats p ", schema));

            // The join is always added here because the count is taken over pa.AccountId, not only
            // when filters need it.
            AddPlayerAccountJoin(sb, platform, "p.PlayerAccountId");

            if (parameters.AgeMin != null || parameters.AgeMax != null ||
                parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any())
            {
                AddSolvitraAccountJoin(sb);
            }

            List<String> restrictions = new List<String>();
            // This stat-name condition is always present, so the WHERE clause below is always
            // written.
            restrictions.Add("StatName IN ('SP0_TIME_WALKING', 'SP1_TIME_WALKING', 'SP2_TIME_WALKING', " +
                             "'MP0_TIME_WALKING', 'MP1_TIME_WALKING', 'MP2_TIME_WALKING', " +
                             "'MP3_TIME_WALKING', 'MP4_TIME_WALKING')");
            if (parameters.EndDate != null)
            {
                restrictions.Add("LastUpdated < '" + parameters.EndDate.Value.ToString("u") + "'");
            }
            IEnumerable<String> gamerHandleItems =
                parameters.GamerHandlePlatformPairs.Where(item => item.Item2 == platform).Select(item => item.Item1);
            if (gamerHandleItems.Any())
            {
                restrictions.Add(String.Format("pa.UserName IN ('{0}')", JoinSqlLiterals(gamerHandleItems)));
            }
            if (parameters.CountryCodes.Any())
            {
                restrictions.Add(String.Format("ra.CountryCode IN ('{0}')", JoinSqlLiterals(parameters.CountryCodes)));
            }
            if (parameters.SocialClubUsernames.Any())
            {
                restrictions.Add(String.Format("ra.Nickname IN ('{0}')", JoinSqlLiterals(parameters.SocialClubUsernames)));
            }

            // Because restrictions always holds the stat-name condition, the WHERE clause is
            // always appended.
            if (restrictions.Any())
            {
                sb.Append(String.Format("WHERE "));
                sb.Append(String.Join(" AND ", restrictions));
            }

            sb.Append(";");

            using (VerticaCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sb.ToString();
                cmd.Connection = conn;

                using (VerticaDataReader reader = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    // The COUNT query returns a single row; a null count leaves the result at 0.
                    ulong numGamers = 0;
                    while (reader.Read())
                    {
                        if (reader[0] != DBNull.Value)
                        {
                            numGamers = reader.GetUInt64(0);
                        }
                    }
                    return numGamers;
                }
            }
        }

        /// <summary>
        /// Works out the default data to use (when the user doesn't provide the value)
        /// by adding up all of the stat values together.
        /// </summary>
        /// <returns></returns>
        protected double GetDefaultValueForStats(IList<Tuple<string, string>> stats)
        {
            double startValue = 0;

            // Each tuple's second item is parsed with the current culture and non-numeric entries
            // are skipped; [("a","1.5"),("b","x"),("c","2")] gives 3.5, and an empty list gives 0.
            foreach (string statName in stats.Select(item => item.Item2))
            {
                double value;
                if (Double.TryParse(statName, out value))
                {
                    startValue += value;
                }
            }

            return startValue;
        }

        /// <summary>
        /// Groups values into ranges; either bucketCount fixes how many ranges span the data or,
        /// when it is 0, bucketSize fixes each range's width.
        /// </summary>
        protected List<ProfileStatDto> BucketiseNumbers(IEnumerable<double> values, uint bucketCount, double bucketSize, int bucketPrecision)
        {
            // An empty input still yields one empty range at 0 with width 0, so callers always get
            // a non-empty list.
            if (!values.Any())
            {
                return new List<ProfileStatDto>() { new ProfileStatDto(0, 0) };
            }

            double min = values.Min();
            double max = values.Max();
            // bucketPrecision sets the step that range edges snap to; precision 1 gives a step of
            // 10, precision 0 a step of 1.
            double bucketStep = Math.Pow(10, bucketPrecision);
            

            double start;
            double end;
            if (bucketCount > 0)
            {
                // Start is min truncated to a step multiple and end is one step past truncated
                // max; for values 3 to 47 with step 10 and 5 buckets this gives start 0, end 50
                // and size 10.
                start = (int)(min / bucketStep) * bucketStep;
                end = ((int)(max / bucketStep) * bucketStep) + bucketStep;
                bucketSize = ((end - start) / bucketCount / bucketStep) * bucketStep;
            }
            else
            {
                // Here the edges snap to the given bucketSize rather than to the precision step.
                start = (int)(min / bucketSize) * bucketSize;
                end = ((int)(max / bucketSize) * bucketSize) + bucketSize;
                // A zero size is replaced by c_defaultBucketSize after start and end have been
                // computed.
                if (bucketSize == 0)
                {
                    bucketSize = ProfileStatReportBase<TParam>.c_defaultBucketSize;
                }
                // The range count rounds up only when its fractional part is above one half, so
                // 2.5 stays 2 and 2.6 becomes 3.
                double count = (end - start) / (double) bucketSize;
                bucketCount = (uint)count;
                if (count - Math.Truncate(count) > 0.5)
                {
                    bucketCount++;
                }
            }
            
            // Keyed by range index so the returned list is in ascending order; ranges with no
            // values are never created.
            IDictionary<int, ProfileStatDto> result = new SortedDictionary<int, ProfileStatDto>();

            foreach (double value in values)
            {
                // The index is the distance from start in whole sizes; with start 0 and size 10,
                // value 47 falls in index 4.
                int index = (int) ((Math.Abs(start - value)) / bucketSize);

                if (!result.ContainsKey(index))
                {
                    // A range is created on its first value with lower edge start plus index times
                    // size; for index 4 and size 10 that is 40.
                    result[index] = new ProfileStatDto(start + (index * bucketSize), bucketSize);
                }

                result[index].AddDoubleValue(value);
            }

            return result.Values.ToList();
        }

        /// <summary>
        /// Same grouping as the double overload, for integer values; each value is added through
        /// AddLongValue.
        /// </summary>
        protected List<ProfileStatDto> BucketiseNumbers(IEnumerable<int> values, uint bucketCount, double bucketSize, int bucketPrecision)
        {
            if (!values.Any())
            {
                return new List<ProfileStatDto>() { new ProfileStatDto(0, 0) };
            }

            double min = values.Min();
            double max = values.Max();
            double bucketStep = Math.Pow(10, bucketPrecision);

            double start;
            double end;
            if (bucketCount > 0)
            {
                // Truncates through long rather than int when snapping edges to the step.
                start = (long)(min / bucketStep) * bucketStep;
                end = ((long)(max /bucketStep) * bucketStep) + bucketStep; 
                bucketSize = ((end - start) / bucketCount / bucketStep) * bucketStep;
            }
            else
            {
                start = (long)(min / bucketSize) * bucketSize;
                end = ((long)(max / bucketSize) * bucketSize) + bucketSize;
                if (bucketSize == 0)
                {
                    bucketSize = ProfileStatReportBase<TParam>.c_defaultBucketSize;
                }
                double count = (end - start) / (double)bucketSize;
                bucketCount = (uint) count;
                if (count - Math.Truncate(count) > 0.5)
                {
                    bucketCount++;
                }
            }
            
            IDictionary<int, ProfileStatDto> result = new SortedDictionary<int, ProfileStatDto>();

            foreach (int value in values)
            {
                int index = (int) ((Math.Abs(start - value)) / bucketSize);

                if (!result.ContainsKey(index))
                {
                    result[index] = new ProfileStatDto(start + (index * bucketSize), bucketSize);
                }

                // Integer values are recorded as longs in each range.
                result[index].AddLongValue(value);
            }

            return result.Values.ToList();
        }

        #endregion Private Methods

        #region Private Classes

        /// <summary>
        /// 
        /// </summary>
        protected class PerGamerData
        {
            /// <summary>
            /// 
            /// </summary>
            public String Gamer
            {
                get;
                set;
            }

            /// <summary>
            /// 
            /// </summary>
            public TELLAVOPlatform Platform
            {
                get;
                set;
            }

            /// <summary>
            /// 
            /// </summary>
            public Double Value
            {
                // Holds the summed float column when present, otherwise the summed integer column,
                // and 0 when both are null.
                get;
                set;
            }
        }

        #endregion Private Classes
    }

    
}
