/*
 * Builds one Vertica SQL query that counts, on a 5-unit grid of X/Y cells, the injuries players
 * took within a given number of seconds of spawning during matches of one chosen job, and returns
 * the cells with their counts. CreateSqlQueryString writes one sub-select for each platform that
 * passes ShouldQueryPlatform and chains them with UNION ALL. AddInjuryRestrictions and
 * AddMatchRestrictions add the joins and WHERE clauses for each of these sub-selects. Generate
 * runs the finished text on the caller's open connection and reads each row into a
 * PlayerInjuryData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.Base.Extensions;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Util;
using Vertica.Data.VerticaClient;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{

    /// <summary>
    /// A report that returns a list of coordinates of the positions in which players in a
    /// deathmatch were injured shortly after spawning.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class MPDeathmatchPlayerInjuryReport : PlayerStatsReportBase<List<PlayerInjuryData>, MPDeathmatchInjuryParams>
    {
        #region Constructor

        /// <summary>
        /// Initialises a new instance of the <see cref="MPDeathmatchPlayerInjuryReport"/> class.
        /// </summary>
        public MPDeathmatchPlayerInjuryReport() : base(ReportNames.MPDeathmatchInjuryReport)
        {
        }

        #endregion // Constructor

        #region VerticaReportBase Overrides

        /// <summary>
        /// When overridden in a derived class, generates a report using the specified connection.
        /// </summary>
        /// <param name="conn">
        /// The connection to the vertica database; pre-opened.
        /// </param>
        /// <returns>
        /// The result of the report query.
        /// </returns>
        protected override List<PlayerInjuryData> Generate(VerticaConnection conn, MPDeathmatchInjuryParams parameters)
        {
            // The reader's column order (0 = summed occurrences, 1 = X, 2 = Y) must match the
            // outer SELECT built in CreateSqlQueryString.
            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = this.CreateSqlQueryString(parameters);
            cmd.Connection = conn;
            VerticaDataReader reader = cmd.ExecuteReader();

            List<PlayerInjuryData> stats = new List<PlayerInjuryData>();
            while (reader.Read())
            {
                // One object per grid cell; the outer GROUP BY has already merged the same cell
                // across platforms.
                PlayerInjuryData stat = new PlayerInjuryData()
                {
                    Occurrences = reader.GetUInt64(0),
                    X = reader.GetDouble(1),
                    Y = reader.GetDouble(2)
                };

                stats.Add(stat);
            }

            return stats;
        }

        #endregion // VerticaReportBase Overrides

        #region Query Creation

        /// <summary>
        /// The outer query sums the per-platform counts for each cell, so a cell counted 3 times on
        /// one platform and 4 on another comes back as 7.
        /// </summary>
        private String CreateSqlQueryString(MPDeathmatchInjuryParams parameters)
        {
            // First, dynamically create the query string from the parameters.
            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT ");
            sb.Append("SUM(Occurrences) AS Occurrences, ");
            sb.Append("X, ");
            sb.Append("Y ");
            sb.Append("FROM (");

            // Puts UNION ALL before every platform sub-select except the first.
            bool firstPassCompleted = false;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (firstPassCompleted)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    firstPassCompleted = true;
                }

                // Each platform's tables live in their own schema, so the per-platform sub-select
                // uses only that schema.
                string schemaString = Conversion.PlatformToSchema(platform);

                // Each position is snapped to a 5-unit cell: for x = 12.3, FLOOR(12.3/5) = 2,
                // times 5 gives the cell edge 10, and 5/2 is then added. The GROUP BY below
                // repeats the same expressions.
                sb.Append("SELECT COUNT(InjuryInfo.imid) AS Occurrences, FLOOR(InjuryInfo.x/5)*5 + 5/2 AS X, FLOOR(InjuryInfo.y/5)*5 + 5/2 AS Y ");
                sb.Append("FROM ( ");
                // Carries the header's mid and AccountId so each injury can be matched against the
                // job rows below.
                sb.Append("SELECT h.mid AS imid, h.AccountId AS AccountId, i.st, i.x, i.y, i.z ");
                sb.Append(String.Format("FROM {0}.Telemetry_Gta5_INJURED i ", schemaString));
                sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=i.SubmissionId ", schemaString));
                this.AddInjuryRestrictions(sb, platform, parameters);
                sb.Append(") AS InjuryInfo ");
                // The second derived table holds the headers of this job's rows. The inner join
                // keeps only injuries whose mid and account both appear there.
                sb.Append("INNER JOIN ( ");
                sb.Append("SELECT h.mid AS smid, h.AccountId AS AccountId ");
                sb.Append(String.Format("FROM {0}.Telemetry_Gta5_JOB job ", schemaString));
                sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=job.SubmissionId ", schemaString));
                this.AddMatchRestrictions(sb, platform, parameters);
                sb.Append(") AS MatchEnded ");
                sb.Append("ON InjuryInfo.imid = MatchEnded.smid AND InjuryInfo.AccountId = MatchEnded.AccountId ");
                sb.Append("GROUP BY FLOOR(InjuryInfo.x/5)*5 + 5/2, FLOOR(InjuryInfo.y/5)*5 + 5/2 ");
            }
            sb.Append(") AS AllTelemetry ");
            sb.Append("GROUP BY X, Y;");

            return sb.ToString();
        }

        /// <summary>
        /// Appends joins and the WHERE clause for the injury sub-select, aliased i. The WHERE is
        /// always written because at least two conditions are always added.
        /// </summary>
        private void AddInjuryRestrictions(StringBuilder sb, TELLAVOPlatform platform, MPDeathmatchInjuryParams parameters)
        {
            // The account join is needed for any player filter. The Solvitra join is added only
            // for age, country or username filters, so gamer-handle pairs alone use just the
            // account join.
            if (parameters.AgeMin != null || parameters.AgeMax != null || parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any() || parameters.GamerHandlePlatformPairs.Any())
            {
                this.AddPlayerAccountJoin(sb, platform, "h.AccountId");
                if (parameters.AgeMin != null || parameters.AgeMax != null || parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any())
                {
                    this.AddSolvitraAccountJoin(sb);
                }
            }

            List<String> restrictions = this.GetRestrictions(parameters, "i", platform).ToList();
            // Rows whose spawn time st is 0 are left out.
            restrictions.Add("i.st != 0");
            // st is read as seconds since the epoch and turned into a timestamp. For a spawn at
            // 12:00:00, an injury at 12:00:07 and TimeSinceSpawn 10, the difference 7 ≤ 10 keeps
            // the row.
            restrictions.Add(String.Format("TIMESTAMPDIFF(SECOND, TIMESTAMPADD('ss', i.st, TIMESTAMP 'epoch'), i.DateTime) <= {0}", parameters.TimeSinceSpawn));

            sb.Append(String.Format("WHERE "));
            sb.Append(String.Join(" AND ", restrictions));
        }

        /// <summary>
        /// Same join logic as AddInjuryRestrictions, applied to the job sub-select under alias job.
        /// </summary>
        private void AddMatchRestrictions(StringBuilder sb, TELLAVOPlatform platform, MPDeathmatchInjuryParams parameters)
        {
            if (parameters.AgeMin != null || parameters.AgeMax != null || parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any() || parameters.GamerHandlePlatformPairs.Any())
            {
                this.AddPlayerAccountJoin(sb, platform, "h.AccountId");
                if (parameters.AgeMin != null || parameters.AgeMax != null || parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any())
                {
                    this.AddSolvitraAccountJoin(sb);
                }
            }

            List<String> restrictions = this.GetRestrictions(parameters, "job", platform).ToList();
            // Rows with a mid of 0 are left out, so they can never match an injury.
            restrictions.Add("h.mid != 0");
            // Single quotes are doubled to fit inside the SQL literal, so ab'c becomes 'ab''c'.
            restrictions.Add(String.Format("job.PublicContentId = '{0}'", String.Format("{0}", parameters.UGCIdentifier).Replace("'", "''")));

            sb.Append(String.Format("WHERE "));
            sb.Append(String.Join(" AND ", restrictions));
        }
        #endregion // Query Creation
    }

} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats namespace
