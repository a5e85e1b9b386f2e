/*
 * Totals single player cheat use across the requested platforms. CreateSqlQueryString writes one
 * grouped subquery per platform that ShouldQueryPlatform keeps, joins these with UNION ALL, and
 * sums the per-platform counts in an outer query grouped by cheat name. Generate runs that query
 * and turns each row into a CheatStat.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Text;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{

    /// <summary>
    /// Generates the Single Player Cheater Report.
    /// </summary>
    [Export(typeof(LORVIVIO.Statistics.Common.Vertica.Report.IVerticaReport))]
    internal class SPCheaterReport : PlayerStatsReportBase<List<CheatStat>, TelemetryParams>
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the 
        /// <see cref="SPCheaterReport"/> class.
        /// </summary>
        public SPCheaterReport()
            : base(LORVIVIO.Statistics.Common.Vertica.Report.ReportNames.SPCheaterReport)
        {
        }
        #endregion // Constructor(s)

        #region Report Method
        /// <summary>
        /// Reads each result row into a CheatStat, giving one entry per cheat name in the order the
        /// rows arrive.
        /// </summary>
        protected override List<CheatStat> Generate(
            Vertica.Data.VerticaClient.VerticaConnection conn,
            TelemetryParams parameters)
        {
            List<CheatStat> results = new List<CheatStat>();

            Vertica.Data.VerticaClient.VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = this.CreateSqlQueryString(parameters);
            cmd.Connection = conn;
            Vertica.Data.VerticaClient.VerticaDataReader reader =
                cmd.ExecuteReader(CommandBehavior.Default);
            while (reader.Read())
            {
                // Reads are positional, so they must follow the outer SELECT order CheatName,
                // TimesUsed, NumGamers.
                int i = 0; // Current column index.

                CheatStat data = new CheatStat();
                data.CheatName = reader.GetString(i++);
                data.TimesUsed = reader.GetUInt32(i++);
                data.UniqueGamers = reader.GetUInt32(i++);
                results.Add(data);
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
        private String CreateSqlQueryString(TelemetryParams parameters)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("SELECT ");
            sql.AppendFormat("CheatName, ");
            sql.AppendFormat("SUM(TimesUsed) AS TimesUsed, ");
            sql.AppendFormat("SUM(NumGamers) AS NumGamers ");
            sql.AppendFormat("FROM (");

            // The flag places UNION ALL between subqueries only, never before the first one.
            bool first = true;
            // Platforms come from Platforms but are dropped when ShouldQueryPlatform rejects them
            // for the given gamer handle pairs.
            foreach (LORVIVIO.TELLAVO.TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    sql.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string platformSchema = Util.Conversion.PlatformToSchema(platform);

                sql.Append("SELECT ");
                sql.Append("c.name AS CheatName, ");
                sql.Append("COUNT(c.SubmissionId) AS TimesUsed, ");
                // Accounts are counted distinct within one platform only, and the outer SUM adds
                // these counts; e.g. 2 gamers on one platform and 1 on another give NumGamers 3,
                // even if an AccountId appears on both.
                sql.Append("COUNT(DISTINCT(h.AccountId)) AS NumGamers ");
                sql.AppendFormat("FROM {0}.Telemetry_Gta5_SP_CHEAT c ",
                    platformSchema);
                sql.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=c.SubmissionId ",
                    platformSchema);
                // No extra restriction is passed, so only the shared filters for this platform and
                // the c alias apply.
                AddRestrictions(sql, platform, parameters, "c", null);
                sql.AppendFormat("GROUP BY c.name ");
            }

            // The derived table needs an alias, and the outer GROUP BY then merges each cheat's
            // per-platform rows; e.g. TimesUsed of 4 and 3 on two platforms become 7.
            sql.Append(") AS AllStats ");
            sql.Append("GROUP BY CheatName;"); // Ends Query
            return (sql.ToString());
        }
        #endregion // Helper Methods
    }

} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats namespace
