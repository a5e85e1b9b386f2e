/*
 * Reports the latest value of each requested profile stat for each requested gamer handle and
 * platform pair. Generate first builds a result matrix with one entry per pair, sorted by handle
 * and then platform, and each entry holds one ProfileStatValue per stat, sorted by name. It then
 * runs one Vertica query per distinct platform and writes the returned values into that matrix.
 * The query keeps only each user's newest row per stat before the optional end date. Cells with no
 * matching row keep whatever the ProfileStatValue constructor set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Vertica.Data.VerticaClient;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Util;
using ProfileStats = LORVIVIO.Statistics.Common.Dto.ProfileStats;

namespace LORVIVIO.Statistics.VerticaServices.Report.Profile
{

    /// <summary>
    /// Discovered through MEF by the IVerticaReport contract type.
    /// </summary>
    [Export(typeof(LORVIVIO.Statistics.Common.Vertica.Report.IVerticaReport))]
    internal class PerUserProfileStatReport :
        VerticaReportBase<List<ProfileStats.PerUserProfileStatValues>, PerUserProfileStatParams>
    {

        #region Constructors              

        /// <summary>
        /// Constructor.
        /// </summary>
        public PerUserProfileStatReport() : base(ReportNames.LatestProfileStatReport)
        {
        }
        #endregion // Constructors

        #region Overrides of VerticaReportBase<List<ProfileStats.PerUserProfileStatValues>,PerUserProfileStatParams>

        /// <summary>
        /// Generates the report.
        /// </summary>
        /// <param name="conn">The database connection.</param>
        /// <param name="parameters">The report generation parameters.</param>
        /// <returns>The generated report.</returns>
        protected override List<ProfileStats.PerUserProfileStatValues> Generate(
            VerticaConnection conn, PerUserProfileStatParams parameters)
        {
            // The matrix is built before any query, so every requested user and stat appears in
            // the output even when no row is found. With no handle pairs, the result is empty and
            // no query runs.
            List<ProfileStats.PerUserProfileStatValues> results = CreateResultsMatrix(parameters);
            foreach (LORVIVIO.TELLAVO.TELLAVOPlatform platform in
                parameters.GamerHandlePlatformPairs.Select(item => item.Item2).Distinct())
            {
                RetrievePerUserData(conn, platform, parameters, results);
            }
            return results;
        }

        private List<LORVIVIO.Statistics.Common.Dto.ProfileStats.PerUserProfileStatValues>
            CreateResultsMatrix(LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams.PerUserProfileStatParams parameters)
        {
            List<LORVIVIO.Statistics.Common.Dto.ProfileStats.PerUserProfileStatValues> results =
                new List<LORVIVIO.Statistics.Common.Dto.ProfileStats.PerUserProfileStatValues>();

            // The sort by handle and then platform fixes the output order. It does not depend on
            // the order of the request or of the query results.
            foreach (Tuple<string, LORVIVIO.TELLAVO.TELLAVOPlatform> userPlatformPair in
                parameters.GamerHandlePlatformPairs.OrderBy(item => item.Item1).ThenBy(item => item.Item2))
            {
                LORVIVIO.Statistics.Common.Dto.ProfileStats.PerUserProfileStatValues profileStats = 
                    new LORVIVIO.Statistics.Common.Dto.ProfileStats.PerUserProfileStatValues(
                    userPlatformPair.Item1, userPlatformPair.Item2);
                // Item1 is the stat name that queries and lookups match against; Item2 is passed
                // unchanged to the ProfileStatValue constructor.
                foreach (Tuple<string, string> stat in parameters.StatNames.OrderBy(item => item.Item1))
                {
                    profileStats.Data.Add(new LORVIVIO.Statistics.Common.Dto.ProfileStats.ProfileStatValue(
                        stat.Item1, stat.Item2));
                }
                results.Add(profileStats);
            }

            return results;
        }

        private void RetrievePerUserData(VerticaConnection conn, LORVIVIO.TELLAVO.TELLAVOPlatform platform, 
            LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams.PerUserProfileStatParams parameters, 
            List<LORVIVIO.Statistics.Common.Dto.ProfileStats.PerUserProfileStatValues> results)
        {
            // The entries for this platform are keyed by handle. ToDictionary throws if the same
            // handle is requested twice for one platform.
            IDictionary<string, LORVIVIO.Statistics.Common.Dto.ProfileStats.PerUserProfileStatValues> gamerStats = results.
                Where(item => item.Platform == platform).
                ToDictionary(item => item.GamerHandle, item => item);

            using (VerticaCommand command = conn.CreateCommand())
            {
            command.CommandText = CreateSqlQueryString(platform, parameters);
            command.Connection = conn;
            using (VerticaDataReader reader = command.ExecuteReader())
            {
            while (reader.Read())
            {
                string account = reader.GetString(0);
                string statName = reader.GetString(1);
                // Every UserName the query returns must exactly match a requested handle for this
                // platform, or this indexer throws.
                LORVIVIO.Statistics.Common.Dto.ProfileStats.PerUserProfileStatValues entry = 
                    gamerStats[account];
                LORVIVIO.Statistics.Common.Dto.ProfileStats.ProfileStatValue column = 
                    entry.Data.FirstOrDefault(item => item.StatName == statName);
                // Rows for a stat missing from the matrix are ignored, and a NULL value leaves the
                // cell unchanged.
                if (column != null && reader[2] != DBNull.Value)
                {
                    column.Value = reader.GetDouble(2).ToString();
                }
            }
            }
            }
        }

        private string CreateSqlQueryString(LORVIVIO.TELLAVO.TELLAVOPlatform platform, 
            LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams.PerUserProfileStatParams parameters)
        {
            string schema = Conversion.PlatformToSchema(platform);

            StringBuilder dbQuery = new StringBuilder();

            // ROW_NUMBER numbers each user's rows per StatId from newest to oldest, so
            // HistoryIndex 1 marks the latest row. The outer sum adds that row's integer and float
            // columns, with nulls counted as 0.
            dbQuery.Append("SELECT UserName, StatName, " +
                "SUM(COALESCE(IntegerValue, 0)) + SUM(COALESCE(FloatValue, 0)) AS Value " +
                "FROM (SELECT p.*, pa.UserName, " +
                    "    ROW_NUMBER() " +
                        "        OVER(PARTITION BY pa.UserName, StatId " +
                            "            ORDER BY LastUpdated DESC) AS HistoryIndex " +
                    "    FROM ");
            dbQuery.Append(string.Format("{0}.ProfileStats p ",
                schema));

            // Only filtering by player.
            if (parameters.GamerHandlePlatformPairs.Any())
            {
                // The inner select always reads pa.UserName, so this join must be present.
                // Generate only queries platforms taken from the handle pairs, so in that path the
                // pairs are never empty.
                AddPlayerAccountJoin(dbQuery, platform, "p.PlayerAccountId");
            }

            IList<string> filterClauses = new List<string>();

            if (parameters.EndDate != null)
            {
                // The end bound is exclusive and there is no start bound, so the latest value
                // means the latest strictly before EndDate.
                filterClauses.Add("LastUpdated < '" + parameters.EndDate.Value.ToString("u") + "'");
            }

            IEnumerable<string> gamerHandles =
                (parameters.GamerHandlePlatformPairs.Where(item => item.Item2 == platform).Select(item => item.Item1));
            if (gamerHandles.Any())
            {
                // With EndDate set and handles a and b, the filters become "WHERE LastUpdated <
                // '…' AND pa.UserName IN ('a', 'b')".
                filterClauses.Add(string.Format("pa.UserName IN ('{0}')",
                    String.Join("', '", EscapeSqlLiterals(gamerHandles))));
            }

            if (parameters.StatNames.Any())
            {
                filterClauses.Add("StatName IN ('" + String.Join("', '",
                    EscapeSqlLiterals(parameters.StatNames.Select(item => item.Item1))) + "')");
            }

            if (filterClauses.Any())
            {
                dbQuery.Append(string.Format("WHERE "));
                dbQuery.Append(string.Join(" AND ", filterClauses));
            }

            // Keeping only the first-ranked row per user and StatId leaves one value per stat,
            // which the GROUP BY then pairs with UserName and StatName.
            dbQuery.Append(") AS AllStats " +
                "WHERE AllStats.HistoryIndex = 1 ");

            dbQuery.Append("GROUP BY UserName, StatName;");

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
        #endregion // Overrides of VerticaReportBase<List<ProfileStats.PerUserProfileStatValues>,PerUserProfileStatParams>

        protected class PerGamerStatData
        {
            public string GamerHandle
            {
                get;
                set;
            }

            public string StatName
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
