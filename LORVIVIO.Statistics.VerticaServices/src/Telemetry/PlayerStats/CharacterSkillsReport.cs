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
    /// Exports a vertica report that calculates some per mission characters skill
    /// average values.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class CharacterSkillsReport : 
        PlayerStatsReportBase<List<PerMissionCharacterSkillStats>, TelemetryParams>
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="CharacterSkillsReport"/> class.
        /// </summary>
        public CharacterSkillsReport()
            : base(ReportNames.CharacterSkillsReport)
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
        protected override List<PerMissionCharacterSkillStats> Generate(
            VerticaConnection conn, TelemetryParams parameters)
        {
            List<PerMissionCharacterSkillStats> result = new List<PerMissionCharacterSkillStats>();

            VerticaCommand command = conn.CreateCommand();
            command.CommandText = this.CreateSqlQueryString(parameters);
            command.Connection = conn;
            // Column 0 is the mission name, followed by three blocks of eight averages, one block
            // per character.
            VerticaDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                PerMissionCharacterSkillStats stats = new PerMissionCharacterSkillStats();
                stats.MissionName = reader.GetString(0);
                // The offsets 1, 9 and 17 are each 1 + 8 × the character's index, and they depend
                // on the SELECT listing the characters in the same order.
                ParseCharacterSkillResults(reader, 1, stats.Michael);
                ParseCharacterSkillResults(reader, 9, stats.Franklin);
                ParseCharacterSkillResults(reader, 17, stats.Trevor);
                result.Add(stats);
            }
            return result;
        }
        #endregion // PlayerStatsReportBase Abstract Method Implementation

        #region SQL Query Creation Methods
        /// <summary>
        /// Creates the sql query string that will be used to get the data for the
        /// characters skill report.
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
                "MissionName, ");
            sb.AppendFormat(
                "AVG(MichaelSpecialAbility), AVG(MichaelStamina), AVG(MichaelShooting), AVG(MichaelStrength), ");
            sb.AppendFormat(
                "AVG(MichaelStealth), AVG(MichaelFlying), AVG(MichaelDriving), AVG(MichaelLungCapacity), ");
            sb.AppendFormat(
                "AVG(FranklinSpecialAbility), AVG(FranklinStamina), AVG(FranklinShooting), AVG(FranklinStrength), ");
            sb.AppendFormat(
                "AVG(FranklinStealth), AVG(FranklinFlying), AVG(FranklinDriving), AVG(FranklinLungCapacity), ");
            sb.AppendFormat(
                "AVG(TrevorSpecialAbility), AVG(TrevorStamina), AVG(TrevorShooting), AVG(TrevorStrength), ");
            sb.AppendFormat(
                "AVG(TrevorStealth), AVG(TrevorFlying), AVG(TrevorDriving), AVG(TrevorLungCapacity) ");

            sb.AppendFormat(
                "FROM (");
            bool first = true;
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

                string schemaName = Util.Conversion.PlatformToSchema(platform);
                // Selecting sk.* relies on every platform's skills table having an identical
                // column layout for UNION ALL.
                sb.Append("SELECT sk.* ");
                sb.AppendFormat(
                    "FROM {0}.Telemetry_Gta5_CHARACTER_SKILLS sk ",
                    schemaName);

                sb.AppendFormat(
                    "INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=sk.SubmissionId ",
                    schemaName);

                // No extra filter is passed here, unlike the cash report, so replayed missions are
                // included in the skill averages.
                this.AddRestrictions(sb, platform, parameters, "sk", null);
            }
            // The outer SELECT refers to MissionName and the skill columns by name, so they must
            // exist in every platform's skills table.
            sb.Append(") AS AllStats ");

            // Group by mission name.
            sb.Append("GROUP BY MissionName;");

            return sb.ToString();
        }

        /// <summary>
        /// Reads a character skill stats from the reader and puts them into the specified
        /// character stats object.
        /// </summary>
        /// <param name="dr">
        /// The vertica data reader to read the values from.
        /// </param>
        /// <param name="offset">
        /// The point in the vertica data reader to read from.
        /// </param>
        /// <param name="stats">
        /// The character stats object to put the data read into.
        /// </param>
        private void ParseCharacterSkillResults(VerticaDataReader dr, int offset, CharacterSkillStats stats)
        {
            if (dr[offset] != System.DBNull.Value)
            {
                stats.SpecialAbility = dr.GetFloat(offset);
            }
            if (dr[offset + 1] != System.DBNull.Value)
            {
                stats.Stamina = dr.GetFloat(offset + 1);
            }
            if (dr[offset + 2] != System.DBNull.Value)
            {
                stats.Shooting = dr.GetFloat(offset + 2);
            }
            if (dr[offset + 3] != System.DBNull.Value)
            {
                stats.Strength = dr.GetFloat(offset + 3);
            }
            if (dr[offset + 4] != System.DBNull.Value)
            {
                stats.Stealth = dr.GetFloat(offset + 4);
            }
            if (dr[offset + 5] != System.DBNull.Value)
            {
                stats.Flying = dr.GetFloat(offset + 5);
            }
            if (dr[offset + 6] != System.DBNull.Value)
            {
                stats.Driving = dr.GetFloat(offset + 6);
            }
            if (dr[offset + 7] != System.DBNull.Value)
            {
                stats.LungCapacity = dr.GetFloat(offset + 7);
            }
        }
        #endregion // SQL Query Creation Methods
    }
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats namespace
