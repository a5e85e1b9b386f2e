/*
 * Builds per-gamer wanted level counts. For each distinct platform among the requested gamer
 * handle and platform pairs, it builds one grouped query against that platform's schema, runs it,
 * and folds the rows into one stats object per gamer handle. Generate drives the loop,
 * CreateSqlQueryString supplies the SQL and RetrievePerUserData reads the rows, so the reader's
 * column positions must follow the SELECT order. Results from every platform go into one list, so
 * a handle seen on two platforms yields two entries, each tagged with its own platform.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Text;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Model.Telemetry.PerUser;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Util;
using TELLAVOPlatform = LORVIVIO.TELLAVO.TELLAVOPlatform;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{

    /// <summary>
    /// Generates per user wanted level stats.
    /// </summary>
    [Export(typeof(LORVIVIO.Statistics.Common.Vertica.Report.IVerticaReport))]
    internal class PerUserWantedLevelsReport : PerUserTelemetryReportBase<List<PerUserWantedLevelStats>, PerUserTelemetryParams>
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the 
        /// <see cref="PerUserWantedLevelsReport"/> class.
        /// </summary>
        public PerUserWantedLevelsReport()
            : base(ReportNames.PerUserWantedLevelsReport)
        {
        }
        #endregion // Constructor(s)

        #region Report Method

        /// <summary>
        /// Runs one query per distinct platform rather than one per pair, since each platform is
        /// read from its own schema; with no pairs the loop never runs and an empty list is
        /// returned.
        /// </summary>
        protected override List<PerUserWantedLevelStats> Generate(
            Vertica.Data.VerticaClient.VerticaConnection conn,
            PerUserTelemetryParams parameters)
        {
            List<PerUserWantedLevelStats> results = new List<PerUserWantedLevelStats>();

            foreach (TELLAVOPlatform platform in parameters.GamerHandlePlatformPairs.Select(item => item.Item2).Distinct())
            {
                String sql = CreateSqlQueryString(platform, parameters);
                // Each platform's rows are appended in turn, in the order the platforms first
                // appear in the pairs.
                results.AddRange(RetrievePerUserData(conn, sql, platform));
            }

            return (results);
        }
        #endregion // Report Method

        #region Helper Methods
        /// <summary>
        /// Creates the SQL query string that will be used to retrieve the 
        /// report data from the database.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private String CreateSqlQueryString(TELLAVOPlatform platform, PerUserTelemetryParams parameters)
        {
            String platformSchema = Util.Conversion.PlatformToSchema(platform);

            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT ");
            sql.Append("pa.UserName AS GamerHandle, ");
            sql.Append("wl.wantedlvl AS WantedLevel, ");
            sql.Append("COUNT(wl.SubmissionId) AS TimesAchieved ");
            sql.Append(String.Format("FROM {0}.Telemetry_Gta5_WANTED_LEVEL wl ", platformSchema));
            sql.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=wl.SubmissionId ", platformSchema));
            // The SELECT reads pa.UserName, so the join appended here has to bring in the pa
            // alias, keyed on the header's AccountId.
            AddPlayerAccountJoin(sql, platform, "h.AccountId");
            // Restrictions are written against the wl alias and have to land before the GROUP BY
            // clause.
            AddRestrictions(sql, parameters, "wl", platform);
            // Grouping on handle and level gives one row per pair, with TimesAchieved counting
            // that pair's wanted level rows.
            sql.Append("GROUP BY pa.UserName, wl.wantedlvl;"); // Ends Query
            return (sql.ToString());
        }

        /// <summary>
        /// Runs the query and groups the returned wanted level stats by gamer handle.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        private IList<PerUserWantedLevelStats> RetrievePerUserData(
            Vertica.Data.VerticaClient.VerticaConnection conn,
            String sql,
            TELLAVOPlatform platform)
        {
            using (Vertica.Data.VerticaClient.VerticaCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.Connection = conn;

                using (Vertica.Data.VerticaClient.VerticaDataReader reader =
                    cmd.ExecuteReader(CommandBehavior.Default))
                {
                    // Keyed by gamer handle, so that a gamer's levels, which arrive as separate
                    // rows, gather into one stats object; e.g. rows (a,1,5), (a,2,3), (b,1,1) give
                    // two objects, with a holding two stats and b holding one.
                    IDictionary<String, PerUserWantedLevelStats> results =
                        new Dictionary<String, PerUserWantedLevelStats>();
                    while (reader.Read())
                    {
                        // Columns are read by position, so the reads must stay in the SELECT order
                        // GamerHandle, WantedLevel, TimesAchieved.
                        int i = 0; // Current column index.

                        String gamerHandle = reader.GetString(i++);
                        if (!results.ContainsKey(gamerHandle))
                        {
                            results.Add(gamerHandle, new PerUserWantedLevelStats(gamerHandle, platform));
                        }

                        WantedLevelStat stat = new WantedLevelStat();
                        stat.Level = reader.GetUInt32(i++);
                        stat.TimesAchieved = reader.GetUInt32(i++);
                        results[gamerHandle].Data.Add(stat);
                    } // while ...

                    // Dictionary value order is not defined, so the gamers of one platform come
                    // back in no set order.
                    return (results.Values.ToList());
                }
            }
        }
        #endregion // Helper Methods
    }

} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats namespace
