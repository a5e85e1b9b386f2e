using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Vertica.Data.VerticaClient;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    /// <summary>
    /// Exports a vertica report that calculates some per mission characters cash
    /// average values.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class CharacterCashReport : PlayerStatsReportBase<List<PerMissionCharacterCashStats>, TelemetryParams>
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="CharacterCashReport"/> class.
        /// </summary>
        public CharacterCashReport()
            : base(ReportNames.CharacterCashReport)
        {
        }
        #endregion // Constructors

        #region PlayerStatsReportBase Abstract Method Implementation
        /// <summary>
        /// Generate the data for this report.
        /// </summary>
        /// <param name="conn">
        /// The vertica connection that should be used when generating the data.
        /// </param>
        /// <param name="parameters">
        /// The parameters object that tells the report generation what data to use
        /// and what filters to use.
        /// </param>
        /// <returns>
        /// The data for this report.
        /// </returns>
        protected override List<PerMissionCharacterCashStats> Generate(VerticaConnection conn, TelemetryParams parameters)
        {
            List<PerMissionCharacterCashStats> result = new List<PerMissionCharacterCashStats>();

            VerticaCommand command = conn.CreateCommand();
            command.CommandText = this.CreateSqlQueryString(parameters);
            command.Connection = conn;
            // Each row holds the mission name followed by the averages for Michael, Franklin and
            // Trevor, in the order the query selects them.
            VerticaDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                PerMissionCharacterCashStats stats = new PerMissionCharacterCashStats();
                stats.MissionName = reader.GetString(0);

                // AVG returns NULL when a character has no values for a mission. Such fields are
                // left at their defaults instead of being read, because a typed read would throw
                // on NULL.
                if (reader[1] != System.DBNull.Value)
                {
                    stats.Michael = reader.GetFloat(1);
                }
                if (reader[2] != System.DBNull.Value)
                {
                    stats.Franklin = reader.GetFloat(2);
                }
                if (reader[3] != System.DBNull.Value)
                {
                    stats.Trevor = reader.GetFloat(3);
                }
                result.Add(stats);
            }
            return result;
        }
        #endregion // PlayerStatsReportBase Abstract Method Implementation

        #region SQL Query Creation Methods
        /// <summary>
        /// Creates the sql query string that will be used to get the data for the
        /// character cash report.
        /// </summary>
        /// <param name="parameters">
        /// The query parameters that determine which data to use.
        /// </param>
        /// <returns>
        /// The sql query string.
        /// </returns>
        private string CreateSqlQueryString(TelemetryParams parameters)
        {
            // Create the sql query
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat(
                "SELECT ");
            sb.AppendFormat(
                "name AS MissionId, ");
            sb.AppendFormat(
                "AVG(CashMichael), AVG(CashFranklin), AVG(CashTrevor) ");

            sb.AppendFormat(
                "FROM (");
            bool first = true;
            // Each platform schema adds one UNION ALL branch. If no platform remains after
            // filtering, the FROM clause is empty and the SQL is invalid.
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item =>
                    this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                // Replayed missions are excluded, so that a repeated mission does not skew the
                // averages.
                string filter = "mo.Replay = false";
                string schemaName = Util.Conversion.PlatformToSchema(platform);
                // Selecting mo.* means every platform table must have the same columns in the same
                // order for UNION ALL to line up.
                sb.Append("SELECT mo.* ");
                sb.AppendFormat(
                    "FROM {0}.Telemetry_Gta5_MISSION_OVER mo ",
                    schemaName);

                sb.AppendFormat(
                    "INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=mo.SubmissionId ",
                    schemaName);

                this.AddRestrictions(sb, platform, parameters, "mo", filter);
            }
            sb.Append(") AS AllStats ");

            // Group by mission name.
            sb.Append("GROUP BY name;");

            return sb.ToString();
        }
        #endregion // SQL Query Creation Methods
    }
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats namespace
