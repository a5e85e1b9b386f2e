/*
 * Counts mission attempts over all gamers. One query groups mission-over rows by mission name and
 * result for each platform, unions the platforms and re-sums them. The reader then folds the rows
 * into one stat per mission name. Each row's attempts go into the total and into exactly one of
 * passed, failed or unknown, chosen by the result decoded through the telemetry mission-over dto.
 * Platforms are filtered by ShouldQueryPlatform first; if none remain, no query runs and an empty
 * list is returned. The SortedDictionary returns missions ordered by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Vertica.Data.VerticaClient;
using LORVIVIO.TELLAVO;
using LORVIVIO.Model.Common.Mission;
using LORVIVIO.Statistics.Common.Dto.Telemetry.Raw;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Util;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    /// <summary>
    /// The attempts at each mission, as PerUserMissionAttemptReport counts them, over all gamers.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class MissionAttemptsReport :
        PlayerStatsReportBase<List<MissionAttemptStat>, TelemetryParams>
    {
        #region Constructor(s)
        public MissionAttemptsReport()
            : base(ReportNames.MissionsAttemptsReport)
        {
        }
        #endregion // Constructor(s)

        #region Overridden Methods
        protected override List<MissionAttemptStat> Generate(VerticaConnection conn, TelemetryParams parameters)
        {
            IDictionary<String, MissionAttemptStat> missions = new SortedDictionary<String, MissionAttemptStat>();
            IEnumerable<TELLAVOPlatform> platforms =
                parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)).ToList();
            if (!platforms.Any())
            {
                return missions.Values.ToList();
            }

            VerticaCommand command = conn.CreateCommand();
            command.Connection = conn;
            // CreateQuery takes the command so that each platform's restrictions are built against
            // the same command that runs the text.
            command.CommandText = CreateQuery(command, platforms, parameters);
            using (VerticaDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    String name = reader.GetString(0);
                    MissionAttemptStat stat;
                    if (!missions.TryGetValue(name, out stat))
                    {
                        stat = new MissionAttemptStat { MissionName = name };
                        missions.Add(name, stat);
                    }

                    // Each row is one mission and result pair already summed over platforms, so a
                    // mission appears at most once per distinct result. Example: rows (M, 1, 3)
                    // and (M, 0, 2) give M 5 attempts, 3 passed and 2 failed.
                    UInt64 attempts = reader.GetUInt64(2);
                    stat.TotalAttempts += attempts;
                    // TotalTime comes from a SUM and is null when every summed ts is null; a null
                    // adds zero.
                    stat.TotalTime += reader.IsDBNull(3) ? 0 : reader.GetUInt64(3);

                    // The mission-over result as the telemetry stat maps it: 0 a fail, 1 a pass;
                    // a missing or other result counts as unknown.
                    MissionAttemptResult result = MissionAttemptResult.Unknown;
                    if (!reader.IsDBNull(1))
                    {
                        result = new TelemetryMissionOverStatDto { ResultJsonSurrogate = reader.GetUInt32(1) }.Result;
                    }
                    if (result == MissionAttemptResult.Succeeded)
                    {
                        stat.TotalPassed += attempts;
                    }
                    else if (result == MissionAttemptResult.Failed)
                    {
                        stat.TotalFailed += attempts;
                    }
                    else
                    {
                        stat.TotalUnknown += attempts;
                    }
                }
            }
            return missions.Values.ToList();
        }
        #endregion // Overridden Methods

        #region Private Methods
        private String CreateQuery(VerticaCommand command, IEnumerable<TELLAVOPlatform> platforms, TelemetryParams parameters)
        {
            StringBuilder query = new StringBuilder();
            query.Append("SELECT MissionName, Result, SUM(Attempts) AS Attempts, SUM(TotalTime) AS TotalTime FROM (");
            bool first = true;
            foreach (TELLAVOPlatform platform in platforms)
            {
                if (!first)
                {
                    // UNION ALL keeps equal rows from different platforms for the outer sum. A
                    // plain UNION would collapse them and undercount attempts.
                    query.Append("UNION ALL ");
                }
                first = false;

                String schema = Conversion.PlatformToSchema(platform);
                query.Append("SELECT ");
                query.Append("mo.name AS MissionName, ");
                query.Append("mo.r AS Result, ");
                query.Append("COUNT(mo.SubmissionId) AS Attempts, ");
                query.Append("SUM(mo.ts) AS TotalTime ");
                query.AppendFormat("FROM {0}.Telemetry_Gta5_MISSION_OVER mo ", schema);
                query.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=mo.SubmissionId ", schema);
                AddAccountJoins(query, parameters, platform, "h.AccountId", false);
                List<String> restrictions = GetParameterRestrictions(command, parameters, platform, "h.DateTime", "mo.DateTime");
                // The WHERE is written only when there are restrictions, since an empty list would
                // leave a bare WHERE.
                if (restrictions.Any())
                {
                    query.AppendFormat("WHERE {0} ", String.Join(" AND ", restrictions));
                }
                query.Append("GROUP BY mo.name, mo.r ");
            }
            // The outer GROUP BY merges the same mission and result from different platforms into
            // a single row.
            query.Append(") AS AllAttempts GROUP BY MissionName, Result;");
            return query.ToString();
        }
        #endregion // Private Methods
    } // MissionAttemptsReport
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
