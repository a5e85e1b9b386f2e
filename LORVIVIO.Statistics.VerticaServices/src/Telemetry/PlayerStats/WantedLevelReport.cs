/*
 * Counts how often each nonzero wanted level was reached, and by how many gamers, across the
 * requested platforms. The query builder writes one grouped subquery for each platform that passes
 * ShouldQueryPlatform, unions them, and sums per level in an outer query. Generate runs that query
 * and reads each row into a WantedLevelStat.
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
    /// Generates the Wanted Level Report.
    /// </summary>
    [Export(typeof(LORVIVIO.Statistics.Common.Vertica.Report.IVerticaReport))]
    internal class WantedLevelReport : PlayerStatsReportBase<List<WantedLevelStat>, TelemetryParams>
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the 
        /// <see cref="WantedLevelReport"/> class.
        /// </summary>
        public WantedLevelReport()
            : base(LORVIVIO.Statistics.Common.Vertica.Report.ReportNames.WantedLevelReport)
        {
        }
        #endregion // Constructor(s)

        #region Report Method
        /// <summary>
        /// Produces one WantedLevelStat per level row returned, kept in the order the database
        /// sends them, with no sorting.
        /// </summary>
        protected override List<WantedLevelStat> Generate(
            Vertica.Data.VerticaClient.VerticaConnection conn,
            TelemetryParams parameters)
        {
            List<WantedLevelStat> results = new List<WantedLevelStat>();

            Vertica.Data.VerticaClient.VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = this.CreateSqlQueryString(parameters);
            cmd.Connection = conn;
            Vertica.Data.VerticaClient.VerticaDataReader reader =
                cmd.ExecuteReader(CommandBehavior.Default);
            while (reader.Read())
            {
                // Reads are positional, so WantedLevel, TimesAchieved and NumGamers must stay in
                // that SELECT order; TimesAchieved is read as a 64-bit value while the other two
                // are read as 32-bit.
                int i = 0; // Current column index.

                WantedLevelStat data = new WantedLevelStat();
                data.Level = reader.GetUInt32(i++);
                data.TimesAchieved = reader.GetUInt64(i++);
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
            sql.AppendFormat("WantedLevel, ");
            sql.AppendFormat("SUM(TimesAchieved) AS TimesAchieved, ");
            sql.AppendFormat("SUM(NumGamers) AS NumGamers ");
            sql.AppendFormat("FROM (");

            bool first = true;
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
                sql.Append("wl.wantedlvl AS WantedLevel, ");
                // COUNT(*) counts every wanted level row that survives the header join and the
                // restrictions.
                sql.Append("COUNT(*) AS TimesAchieved, ");
                // Distinct accounts are counted per platform and then added by the outer SUM, so
                // an account counted on two platforms adds 2.
                sql.Append("COUNT(DISTINCT(h.AccountId)) AS NumGamers ");
                sql.AppendFormat("FROM {0}.Telemetry_Gta5_WANTED_LEVEL wl ",
                    platformSchema);
                sql.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=wl.SubmissionId ",
                    platformSchema);
                // Rows at level 0 are filtered out, so no result carries Level 0.
                AddRestrictions(sql, platform, parameters, "wl",
                    "wl.wantedlvl != 0");
                sql.AppendFormat("GROUP BY wl.wantedlvl ");
            }

            sql.Append(") AS AllStats ");
            // Merges each level's per-platform rows; e.g. level 2 with 10 and 5 rows on two
            // platforms gives TimesAchieved 15.
            sql.Append("GROUP BY WantedLevel;"); // Ends Query
            return (sql.ToString());
        }
        #endregion // Helper Methods
    }

} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats namespace
