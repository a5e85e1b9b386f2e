/*
 * Builds and runs a Vertica SQL query that measures how much a set of profile stats grew for each
 * gamer over a time window, and returns the result as ProfileStatDto rows sorted by BucketMin. For
 * each selected platform, the query reads that platform's ProfileStats schema twice. One read
 * takes the latest value of each stat inside the window, and the other takes the latest value at
 * or before StartDate. Each side is summed per platform and gamer handle, and the two sides are
 * left-joined so the difference can be taken. Generate picks the bucketed form or the single-row
 * form from BucketSize, and both forms share AddCurrentRestrictions and AddPreviousRestrictions,
 * which add account joins and WHERE clauses from the same parameters. Stat names, country codes,
 * usernames and handles pass through EscapeSqlString before they are placed in quoted literals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.Base.Logging;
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
	/// Report that queries for a differenced profile stat. As opposed to
	/// PlatformDiffProfileStatReport, this report is able to combine separate
	/// platforms together for any one gamer.
	/// </summary>
	[Export(typeof(IVerticaReport))]
	internal class CombinedDiffProfileStatReport :
		ProfileStatReportBase<CombinedProfileStatParams>
	{
		#region Constructor

		/// <summary>
		/// The report registers under ReportNames.CombinedDiffProfileStatReport through the base
		/// constructor, and MEF can create the exported instance through this parameterless
		/// constructor.
		/// </summary>
		public CombinedDiffProfileStatReport()
			:
			base(ReportNames.CombinedDiffProfileStatReport)
		{
		}

		#endregion // Constructor

		#region Member Methods
		/// <summary>
		/// Generates the runs profiling stat.
		/// </summary>
		/// <param name="conn"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		protected override List<ProfileStatDto> Generate(
			VerticaConnection conn, CombinedProfileStatParams parameters)
		{
			// Decide based upon the parameters whether to do a bucket based query
			// or simply one to display solo data
            string queryString;
            // A non-null BucketSize yields one row per bucket of per-gamer growth, and a null one
            // yields a single row with Bucket 0 that covers every matched gamer.
            if (parameters.BucketSize != null)
            {
                queryString = CreateBucketBasedQuery(parameters);
            }
            else
            {
                queryString = CreateSoloQuery(parameters);
            }

            // Execute the query
            VerticaCommand cmd = conn.CreateCommand();
			cmd.CommandText = queryString;
			cmd.Connection = conn;
			// Columns are read by position: 0 is the bucket, 1 is the total growth and 2 is the
			// distinct gamer count. This matches the SELECT order of both query builders, so
			// reordering those columns breaks the reads below.
			VerticaDataReader reader = cmd.ExecuteReader();

			// Read in the data
			List<ProfileStatDto> dtos = new List<ProfileStatDto>();
			while (reader.Read())
			{
                // The bucket size passed is 0.0 for solo queries, where column 0 is always the
                // literal 0.
                ProfileStatDto dto = new ProfileStatDto(
                    reader.GetDouble(0),
                    parameters.BucketSize != null ? parameters.BucketSize.Value : 0.0);

                // The solo query aggregates without GROUP BY, so it returns one row even when no
                // gamer matched. SUM is then NULL and Total keeps its default, while COUNT gives
                // 0.
                if (reader[1] != DBNull.Value)
                {
                    dto.Total = reader.GetDecimal(1).ToString();
                }

                if (reader[2] != DBNull.Value)
                {
                    // Column 2 is read as a signed 64-bit integer to match COUNT's result type.
                    dto.YValue = reader.GetInt64(2).ToString();
                }

                dtos.Add(dto);
			}
            // GROUP BY Bucket returns rows in no guaranteed order, so they are sorted here. The
            // solo query always returns exactly one row.
            return dtos.OrderBy(item => item.BucketMin).ToList();
        }

        private String CreateBucketBasedQuery(CombinedProfileStatParams parameters)
        {
            StringBuilder query = new StringBuilder();
            query.Append("SELECT ");
            query.Append("Bucket, ");
            query.Append("SUM(Value) AS Total, ");
            query.Append("COUNT(DISTINCT(GamerHandle)) AS Gamers ");
            query.Append("FROM (");
            query.Append("SELECT ");
            // Per-pair growth subtracts the previous sum unless that sum is missing or larger than
            // the current one, in which case the whole current sum counts as growth. For example,
            // current 57 and previous 30 give 27, while previous 80 or no previous row gives 57.
            query.Append("CurrentStats.SummedValues - CASE WHEN PreviousStats.SummedValues IS NULL OR PreviousStats.SummedValues > CurrentStats.SummedValues THEN 0 ELSE PreviousStats.SummedValues END AS Value, ");
            query.Append("CurrentStats.GamerHandle AS GamerHandle, ");
            // Bucket is FLOOR(growth / size) * size. With size 10, a growth of 27 lands in bucket
            // 20 and a growth of 57 lands in bucket 50. A growth of exactly 30 lands in bucket 30,
            // so each bucket covers its lower bound up to just below the next.
            query.Append(
                String.Format("FLOOR((CurrentStats.SummedValues - CASE WHEN PreviousStats.SummedValues IS NULL OR PreviousStats.SummedValues > CurrentStats.SummedValues THEN 0 ELSE PreviousStats.SummedValues END) / {0}) * {0} AS Bucket ",
                parameters.BucketSize));
            query.Append("FROM (");

            // Inner current stats
            query.Append("SELECT ");
            query.Append("SUM(Value) AS SummedValues, ");
            query.Append("GamerHandle, ");
            query.Append("Platform ");
            query.Append("FROM (");
            // The first flag puts UNION ALL between platform branches and never before the first
            // one.
            bool first = true;
            foreach (TELLAVOPlatform platform in
                parameters.Platforms.Where(item =>
                    ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    query.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                // Each branch reads its own platform schema and tags its rows with the platform
                // name, so rows from different schemas stay apart in the later GROUP BY and join.
                string schema = Conversion.PlatformToSchema(platform);
                query.Append(String.Format("SELECT '{0}' AS Platform, GamerHandle, ", platform));
                // HistoryIndex 1 marks the newest row for each gamer handle and stat id within
                // this branch's filtered rows. Because current rows are limited to the window,
                // this is the latest value recorded inside it.
                query.Append("ROW_NUMBER() OVER(PARTITION BY GamerHandle, StatId ORDER BY LastUpdated DESC) AS HistoryIndex, ");
                // Value prefers IntegerValue, then FloatValue, and counts a row with neither as
                // 0.0.
                query.Append("CASE ");
                query.Append("WHEN IntegerValue IS NOT NULL THEN IntegerValue ");
                query.Append("WHEN FloatValue IS NOT NULL THEN FloatValue ");
                query.Append("ELSE 0.0 ");
                query.Append("END AS Value ");
                query.Append(String.Format("FROM {0}.ProfileStats p ", schema));
                AddCurrentRestrictions(query, platform, parameters, "p");
            }
            query.Append(") AS AllCurrentStats ");
            // Keeping only HistoryIndex 1 and then summing per platform and handle adds up the
            // latest values of all requested stats. For example, two stats at 5 and 12 give
            // SummedValues 17.
            query.Append("WHERE HistoryIndex = 1 ");
            query.Append("GROUP BY Platform, GamerHandle ");

            query.Append(") AS CurrentStats ");
            // LEFT JOIN keeps gamers with no history before StartDate, whose previous sum is NULL
            // and treated as 0. Gamers with no update inside the window have no current row and
            // drop out entirely.
            query.Append("LEFT JOIN ( ");

            // Inner previous stats
            query.Append("SELECT ");
            query.Append("SUM(Value) AS SummedValues, ");
            query.Append("GamerHandle, ");
            query.Append("Platform ");
            query.Append("FROM (");
            // Resetting the flag lets the previous-stats union start without a leading UNION ALL.
            first = true;
            foreach (TELLAVOPlatform platform in
                parameters.Platforms.Where(item =>
                    ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    query.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = Conversion.PlatformToSchema(platform);
                query.Append(String.Format("SELECT '{0}' AS Platform, GamerHandle, ", platform));
                query.Append("ROW_NUMBER() OVER(PARTITION BY GamerHandle, StatId ORDER BY LastUpdated DESC) AS HistoryIndex, ");
                query.Append("CASE ");
                query.Append("WHEN IntegerValue IS NOT NULL THEN IntegerValue ");
                query.Append("WHEN FloatValue IS NOT NULL THEN FloatValue ");
                query.Append("ELSE 0.0 ");
                query.Append("END AS Value ");
                query.Append(String.Format("FROM {0}.ProfileStats p ", schema));
                // The previous side only sees rows at or before StartDate, so HistoryIndex 1 here
                // is each stat's value as it stood at the start of the window.
                AddPreviousRestrictions(query, platform, parameters, "p");
            }
            query.Append(") AS AllPreviousStats ");
            query.Append("WHERE HistoryIndex = 1 ");
            query.Append("GROUP BY Platform, GamerHandle ");

            query.Append(") AS PreviousStats ");
            // Matching on both handle and platform keeps the same handle on two platforms as two
            // separate pairs, each diffed against its own history.
            query.Append("ON CurrentStats.GamerHandle = PreviousStats.GamerHandle AND CurrentStats.Platform = PreviousStats.Platform ");
            query.Append(") AS PerGamerStats ");
            // Each platform and handle pair is bucketed on its own. SUM adds growth from every
            // pair in a bucket, while COUNT(DISTINCT GamerHandle) counts a handle once per bucket
            // even if several of its platforms land there.
            query.Append("GROUP BY Bucket;");


            return query.ToString();
        }

        /// <summary>
        /// The solo query builds the same current and previous subqueries as the bucketed form but
        /// collapses everything into one aggregate row.
        /// </summary>
        private String CreateSoloQuery(CombinedProfileStatParams parameters)
        {
            StringBuilder query = new StringBuilder();
            query.Append("SELECT ");
            query.Append("0 AS Bucket, ");
            // A previous sum larger than the current one is not replaced by 0 here. Instead, the
            // closing WHERE drops such pairs, so with current 57 and previous 80 the pair
            // contributes nothing.
            query.Append("SUM(CurrentStats.SummedValues - IFNULL(PreviousStats.SummedValues, 0)) AS Total, ");
            // Despite the alias GamerHandle, this column holds the distinct handle count that
            // Generate reads as column 2.
            query.Append("COUNT(DISTINCT(CurrentStats.GamerHandle)) AS GamerHandle ");
            query.Append("FROM (");

            // Inner current stats
            query.Append("SELECT ");
            query.Append("SUM(Value) AS SummedValues, ");
            query.Append("GamerHandle, ");
            query.Append("Platform ");
            query.Append("FROM (");
            bool first = true;
            foreach (TELLAVOPlatform platform in
                parameters.Platforms.Where(item =>
                    ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    query.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = Conversion.PlatformToSchema(platform);
                query.Append(String.Format("SELECT '{0}' AS Platform, GamerHandle, ", platform));
                query.Append("ROW_NUMBER() OVER(PARTITION BY GamerHandle, StatId ORDER BY LastUpdated DESC) AS HistoryIndex, ");
                query.Append("CASE ");
                query.Append("WHEN IntegerValue IS NOT NULL THEN IntegerValue ");
                query.Append("WHEN FloatValue IS NOT NULL THEN FloatValue ");
                query.Append("ELSE 0.0 ");
                query.Append("END AS Value ");
                query.Append(String.Format("FROM {0}.ProfileStats p ", schema));
                AddCurrentRestrictions(query, platform, parameters, "p");
            }
            query.Append(") AS AllCurrentStats ");
            query.Append("WHERE HistoryIndex = 1 ");
            query.Append("GROUP BY Platform, GamerHandle ");

            query.Append(") AS CurrentStats ");
            query.Append("LEFT JOIN ( ");

            // Inner previous stats
            query.Append("SELECT ");
            query.Append("SUM(Value) AS SummedValues, ");
            query.Append("GamerHandle, ");
            query.Append("Platform ");
            query.Append("FROM (");
            first = true;
            foreach (TELLAVOPlatform platform in
                parameters.Platforms.Where(item =>
                    ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    query.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = Conversion.PlatformToSchema(platform);
                query.Append(String.Format("SELECT '{0}' AS Platform, GamerHandle, ", platform));
                query.Append("ROW_NUMBER() OVER(PARTITION BY GamerHandle, StatId ORDER BY LastUpdated DESC) AS HistoryIndex, ");
                query.Append("CASE ");
                query.Append("WHEN IntegerValue IS NOT NULL THEN IntegerValue ");
                query.Append("WHEN FloatValue IS NOT NULL THEN FloatValue ");
                query.Append("ELSE 0.0 ");
                query.Append("END AS Value ");
                query.Append(String.Format("FROM {0}.ProfileStats p ", schema));
                AddPreviousRestrictions(query, platform, parameters, "p");
            }
            query.Append(") AS AllPreviousStats ");
            query.Append("WHERE HistoryIndex = 1 ");
            query.Append("GROUP BY Platform, GamerHandle ");

            query.Append(") AS PreviousStats ");
            query.Append("ON CurrentStats.GamerHandle = PreviousStats.GamerHandle AND CurrentStats.Platform = PreviousStats.Platform ");
            // Pairs whose sum stayed the same still pass with zero growth and are counted as
            // gamers.
            query.Append("WHERE CurrentStats.SummedValues >= IFNULL(PreviousStats.SummedValues, 0);");

            return query.ToString();
        }

        /// <summary>
        /// Adds the restrictions that are applied to the inner current join. This marks the beginning of the overall time window.
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="platform"></param>
        /// <param name="parameters"></param>
        /// <param name="tableAlias"></param>
        private void AddCurrentRestrictions(StringBuilder sb, TELLAVOPlatform platform,
            CombinedProfileStatParams parameters, String tableAlias)
        {
            // The handle filter reads pa.UserName, so handle pairs alone need only the
            // player-account join. Country and username filters read ra columns and add the second
            // join as well, and age bounds also trigger both joins.
            if (parameters.AgeMin != null || parameters.AgeMax != null ||
                parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any() ||
                parameters.GamerHandlePlatformPairs.Any())
            {
                AddPlayerAccountJoin(
                    sb, platform, String.Format("{0}.PlayerAccountId", tableAlias));

                if (parameters.AgeMin != null || parameters.AgeMax != null ||
                    parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any())
                {
                    AddSolvitraAccountJoin(sb);
                }
            }

            // GetCurrentRestrictions is a lazy iterator, so Any and String.Join each enumerate it.
            // Its base version always yields the stat-name and time conditions, so WHERE is always
            // written unless an override yields nothing.
            IEnumerable<string> currentRestrictions = GetCurrentRestrictions(
                parameters, tableAlias, platform);
            if (currentRestrictions.Any())
            {
                sb.Append(String.Format("WHERE "));
                sb.Append(String.Join(" AND ", currentRestrictions));
            }
        }

        /// <summary>
        /// Gets the restrictions that are applied to the current join of the inner clause.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="tableAlias"></param>
        /// <param name="platform"></param>
        /// <returns></returns>
        protected virtual IEnumerable<string> GetCurrentRestrictions(
            CombinedProfileStatParams parameters, String tableAlias, TELLAVOPlatform platform)
        {
            // StatNames holds tuples and only Item1, the name, is used. Escaped names are joined
            // into a list like 'a', 'b'.
            yield return String.Format(
                "{0}.StatName IN ('{1}')", tableAlias,
                String.Join("', '", parameters.StatNames.Select(item => EscapeSqlString(item.Item1))));

            // Time restriction
            if (parameters.EndDate != null)
            {
                // The "u" format writes a universal sortable timestamp ending in Z, and BETWEEN
                // includes both ends. StartDate must be set, because .Value throws
                // InvalidOperationException when it is null.
                yield return String.Format(
                    "{0}.LastUpdated BETWEEN '{1}' AND '{2}'",
                     tableAlias, parameters.StartDate.Value.ToString("u"),
                     parameters.EndDate.Value.ToString("u"));
            }
            else
            {
                // Without EndDate the window stays open, so the current side takes each stat's
                // latest value at query time.
                yield return String.Format(
                    "{0}.LastUpdated >= '{1}'",
                     tableAlias, parameters.StartDate.Value.ToString("u"));
            }

            if (parameters.CountryCodes.Any())
            {
                yield return String.Format(
                    "ra.CountryCode IN ('{0}')",
                    String.Join("', '", parameters.CountryCodes.Select(EscapeSqlString)));
            }

            if (parameters.SocialClubUsernames.Any())
            {
                yield return String.Format(
                    "ra.Nickname IN ('{0}')",
                    String.Join("', '", parameters.SocialClubUsernames.Select(EscapeSqlString)));
            }

            // Only handles paired with this branch's platform are used, so a handle listed for one
            // platform never restricts another platform's rows.
            IEnumerable<String> gamerHandles =
                parameters.GamerHandlePlatformPairs.Where(item => item.Item2 == platform).Select(item => item.Item1);
            // If no pair names this platform, its branch gets no handle condition. Whether the
            // branch runs at all is decided by ShouldQueryPlatform in the query builders.
            if (gamerHandles.Any())
            {
                yield return String.Format(
                    "pa.UserName IN ('{0}')", String.Join("', '", gamerHandles.Select(EscapeSqlString)));
            }
        }

        /// <summary>
        /// Adds the restrictions that are applied to the inner previous join. This marks the end of the overall time window.
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="platform"></param>
        /// <param name="parameters"></param>
        /// <param name="tableAlias"></param>
        private void AddPreviousRestrictions(StringBuilder sb, TELLAVOPlatform platform,
            CombinedProfileStatParams parameters, String tableAlias)
        {
            // The same joins are added as on the current side, so both sides filter the same set
            // of accounts before they are matched.
            if (parameters.AgeMin != null || parameters.AgeMax != null ||
                parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any() ||
                parameters.GamerHandlePlatformPairs.Any())
            {
                AddPlayerAccountJoin(
                    sb, platform, String.Format("{0}.PlayerAccountId", tableAlias));

                if (parameters.AgeMin != null || parameters.AgeMax != null ||
                    parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any())
                {
                    AddSolvitraAccountJoin(sb);
                }
            }

            // As on the current side, the base iterator always yields the stat-name and time
            // conditions, so a WHERE clause always follows the joins.
            IEnumerable<string> previousRestrictions = GetPreviousRestrictions(
                parameters, tableAlias, platform);
            if (previousRestrictions.Any())
            {
                sb.Append(String.Format("WHERE "));
                sb.Append(String.Join(" AND ", previousRestrictions));
            }
        }

        /// <summary>
        /// Gets the restrictions that are applied to the previous join of the inner clause.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="tableAlias"></param>
        /// <param name="platform"></param>
        /// <returns></returns>
        protected virtual IEnumerable<string> GetPreviousRestrictions(
            CombinedProfileStatParams parameters, String tableAlias, TELLAVOPlatform platform)
        {
            // The stat, country, username and handle conditions mirror the current side, and only
            // the time bound differs. LastUpdated <= StartDate is inclusive, so a row stamped
            // exactly at StartDate is seen by both sides and, if it is the newest on each,
            // contributes zero growth.
            yield return String.Format(
                "{0}.StatName IN ('{1}')", tableAlias,
                String.Join("', '", parameters.StatNames.Select(item => EscapeSqlString(item.Item1))));

            // Time restriction
            yield return String.Format(
                "{0}.LastUpdated <= '{1}'",
                 tableAlias, parameters.StartDate.Value.ToString("u"));

            // Country codes are escaped and listed the same way as on the current side.
            if (parameters.CountryCodes.Any())
            {
                yield return String.Format(
                    "ra.CountryCode IN ('{0}')",
                    String.Join("', '", parameters.CountryCodes.Select(EscapeSqlString)));
            }

            if (parameters.SocialClubUsernames.Any())
            {
                yield return String.Format(
                    "ra.Nickname IN ('{0}')",
                    String.Join("', '", parameters.SocialClubUsernames.Select(EscapeSqlString)));
            }

            IEnumerable<String> gamerHandles =
                parameters.GamerHandlePlatformPairs.Where(item => item.Item2 == platform).Select(item => item.Item1);
            if (gamerHandles.Any())
            {
                yield return String.Format(
                    "pa.UserName IN ('{0}')", String.Join("', '", gamerHandles.Select(EscapeSqlString)));
            }
        }

        /// <summary>
        /// Escapes a value for use inside a single-quoted SQL string literal.
        /// </summary>
        private static String EscapeSqlString(String value)
        {
            // Each single quote is doubled, so O'Neil becomes O''Neil inside the literal. A null
            // value stays null, and String.Join writes it as an empty entry.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion // Member Methods
    }
}
