/*
 * Builds and runs one aggregate SQL query per selected platform against Vertica and returns, for
 * each stat name, an aggregated value and the number of distinct gamer handles. Generate walks the
 * requested platforms, skips those that no requested gamer handle pair belongs to, gets a query
 * string from CreateSqlQueryStringAggregate and hands it to RetrievePerStatAggregateData, which
 * maps the result rows. Before grouping, the query keeps only the most recent row per gamer and
 * stat, so older history rows do not count. Results from all platforms go into one list, so the
 * same stat name can appear once per platform.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Data ;
using System.Linq;
using System.Text;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.ProfileStats;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Util;
using Vertica.Data.VerticaClient;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.VerticaServices.Report.Profile
{
    /// <summary>
    /// The Export attribute registers the class with MEF under the IVerticaReport contract.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class AggregateProfileStatReport : VerticaReportBase<List<AggregatedProfileStatValue>, AggregateProfileStatParams>
    {
        #region Protected Classes
        protected class PerStatAggregateData
        {
            #region Properties
            public String StatName { get; set; }
            public Double Value { get; set; }
            #endregion
        }
        #endregion
       
        #region Constructor(s)
        /// <summary>
        /// Passes the report's registered name to the base class.
        /// </summary>
        public AggregateProfileStatReport()
            : base(ReportNames.AggregateProfileStatReport)
        {
        }
        #endregion

        #region Overrides Method(s)
        protected override List<AggregatedProfileStatValue> Generate(VerticaConnection conn, AggregateProfileStatParams parameters)
        {
            List<AggregatedProfileStatValue> allStatsData = new List<AggregatedProfileStatValue>();

            foreach (TELLAVOPlatform platform in parameters.Platforms)
            {
                // When gamer handle pairs are given, only platforms that appear as Item2 in at
                // least one pair are queried. With no pairs, every platform in Platforms is
                // queried.
                if (parameters.GamerHandlePlatformPairs.Any() && !parameters.GamerHandlePlatformPairs.Any(item => item.Item2 == platform))
                {
                    continue;
                }

                string queryString = CreateSqlQueryStringAggregate(platform, parameters);
                allStatsData.AddRange(RetrievePerStatAggregateData(conn, queryString));
            }

            return allStatsData;
        }
        #endregion // Overrides Method(s)

        #region Protected Method(s)
        protected string CreateSqlQueryStringAggregate(TELLAVOPlatform platform, AggregateProfileStatParams parameters)
        {
            string schemaName = Conversion.PlatformToSchema(platform);
            StringBuilder sb = new StringBuilder();

            // Only the exact values "SUM", "MIN" or "MAX" are recognised, and string Equals is
            // case sensitive. Any other value, such as "sum", falls back to AVG.
            string aggType = "AVG";
            if (parameters.AggregateFunction.Equals("SUM"))
            {
                aggType = "SUM";
            }
            else if (parameters.AggregateFunction.Equals("MIN"))
            {
                aggType = "MIN";
            }
            else if (parameters.AggregateFunction.Equals("MAX"))
            {
                aggType = "MAX";
            }
            //Get per stat values
            sb.Append(String.Format("SELECT StatName, {0}(COALESCE(IntegerValue, 0)) + {1}(COALESCE(FloatValue, 0)) AS Value, ", aggType, aggType));
            sb.Append("COUNT(DISTINCT GamerHandle) AS NumGamers ");
            sb.Append("FROM (SELECT p.*, ");
            // Rank profile stats by last updated on a per stat per gamer id basis so we only have one profile stat per stat. 
            sb.Append("ROW_NUMBER() OVER(PARTITION BY GamerHandle, StatId ORDER BY LastUpdated DESC) AS HistoryIndex ");
            sb.Append("FROM ");
            sb.Append(string.Format("{0}.ProfileStats p ", schemaName));
            // The gamer handle filter below references pa, so this join is needed whenever handle
            // pairs or any account filter is present.
            if (parameters.AgeMin != null || parameters.AgeMax != null || parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any() || parameters.GamerHandlePlatformPairs.Any())
            {
                // Add a join against the player account table if we have to filter by any 
                // player account parameter.
                AddPlayerAccountJoin(sb, platform, "p.PlayerAccountId");
            }

            // This condition is a subset of the one above, so this join is only ever appended
            // after the player account join.
            if (parameters.AgeMin != null || parameters.AgeMax != null || parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any())
            {
                // Add a join against the account table if we have to filter by any 
                // account parameters.
                AddSolvitraAccountJoin(sb);
            }

            // Tracks whether WHERE has been written yet. Each filter writes this prefix and then
            // switches it to " AND ", so the first filter opens the WHERE clause and the later
            // ones chain onto it.
            string clause = " WHERE ";
            if (parameters.StartDate != null && parameters.EndDate != null)
            {
                // Format "u" writes the universal sortable date-time pattern and does not convert
                // the time to UTC. BETWEEN includes both ends, while the single-bound branches
                // below use strict > and <.
                sb.Append(" WHERE LastUpdated BETWEEN '" + parameters.StartDate.Value.ToString("u") +
                    "' AND '" + parameters.EndDate.Value.ToString("u") + "'");
                clause = " AND ";
            }
            else if (parameters.StartDate != null)
            {
                sb.Append(" WHERE LastUpdated > '" + parameters.StartDate.Value.ToString("u") + "'");
                clause = " AND ";
            }
            else if (parameters.EndDate != null)
            {
                sb.Append(" WHERE LastUpdated < '" + parameters.EndDate.Value.ToString("u") + "'");
                clause = " AND ";
            }

            // Only the handles (Item1) of pairs for the platform being queried are used.
            var socialClubHandles = parameters.GamerHandlePlatformPairs.Where(item => item.Item2 == platform).Select(item => item.Item1);
            if (socialClubHandles.Any())
            {
                // Each value has its single quotes doubled by EscapeSqlLiteral before being placed
                // inside the quoted IN list.
                sb.Append(clause + string.Format("pa.UserName IN ('{0}')", string.Join("', '", socialClubHandles.Select(item => EscapeSqlLiteral(item)))));
                clause = " AND ";
            }

            if (parameters.CountryCodes.Any())
            {
                sb.Append(clause + string.Format("ra.CountryCode IN ('{0}')", string.Join("', '", parameters.CountryCodes.Select(item => EscapeSqlLiteral(item)))));
                clause = " AND ";
            }

            if (parameters.SocialClubUsernames.Any())
            {
                sb.Append(clause + string.Format("ra.Nickname IN ('{0}')", string.Join("', '", parameters.SocialClubUsernames.Select(item => EscapeSqlLiteral(item)))));
                clause = " AND ";
            }

            if (parameters.StatNames.Any())
            {
                // As the last filter, this does not need to update clause.
                sb.Append(clause + "StatName IN ('" + string.Join("', '", parameters.StatNames.Select(item => EscapeSqlLiteral(item))) + "') ");
            }

            // The filters sit inside the subquery, so ROW_NUMBER ranks only the rows that pass
            // them. HistoryIndex = 1 therefore picks the newest row within the date range, not the
            // newest row overall.
            sb.Append(") AS AllStats WHERE AllStats.HistoryIndex = 1 ");
            sb.Append("GROUP BY StatName;");
            return sb.ToString();
        }

        /// <summary>
        /// Executes the query and maps each row by column position: 0 is StatName, 1 is Value and 2
        /// is NumGamers. This order must match the SELECT list in CreateSqlQueryStringAggregate.
        /// </summary>
        protected IList<AggregatedProfileStatValue> RetrievePerStatAggregateData(VerticaConnection conn, string dbQueryString)
        {
            using (VerticaCommand cmd = conn.CreateCommand())
            {
            cmd.CommandText = dbQueryString;
            cmd.Connection = conn;
            using (VerticaDataReader reader = cmd.ExecuteReader())
            {
            IList<AggregatedProfileStatValue> statsData = new List<AggregatedProfileStatValue>();
            while (reader.Read())
            {
                AggregatedProfileStatValue stat = new AggregatedProfileStatValue();
                stat.StatName = reader.GetString(0);
                // A NULL aggregate leaves Value unset. Otherwise the double is stored as text
                // using ToString with the current culture.
                if (!reader[1].Equals(DBNull.Value))
                {
                    stat.Value = reader.GetDouble(1).ToString();
                }
                if (!reader[2].Equals(DBNull.Value))
                {
                    // COUNT yields a 64-bit integer, so the column is read with GetInt64.
                    stat.NumberOfGamers = reader.GetInt64(2);
                }

                statsData.Add(stat);
            }
  
            return statsData;
            }
            }
        }
        #endregion // Protected Method(s)

        #region Private Method(s)
        private static string EscapeSqlLiteral(string value)
        {
            // Doubles every single quote, so a'b becomes a''b. A null input is returned as null.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion // Private Method(s)
    }
}
