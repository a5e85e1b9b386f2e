/*
 * Reports, for each weather type, the average time it lasted and how many samples were taken. Each
 * platform's inner SELECT gives every weather event a duration: the gap since the previous weather
 * event in the same session or, for a session's first event, since the session start taken from
 * SessionLimits. The platform SELECTs are joined with UNION ALL, and the outer query averages and
 * counts the durations per weather type. Generate runs the SQL through the session and lists the
 * WeatherStat rows.
 */
using System.Collections.Generic;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Model.Telemetry.Online;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.DataAccess;
using LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.Statistics.VerticaServices.Util;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Online
{
    [Export(typeof(IVerticaReport))]
    internal class WeatherReport : PlayerStatsReportBase<List<WeatherStat>, TelemetryParams>
    {
        public WeatherReport()
            : base(ReportNames.WeatherReport)
        {

        }

        protected override List<WeatherStat> Generate(ISession session, TelemetryParams parameters)
        {
            return session.RetrieveAll<WeatherStat>(new StringQuery(CreateQuery(parameters))).ToList();
        }

        private string CreateQuery(TelemetryParams parameters)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("SELECT ");
            sb.AppendFormat("WeatherType AS Type, ");
            sb.AppendFormat("AVG(Duration) AS AvgDurationSurrogate, ");
            sb.AppendFormat("COUNT(*) AS SampleSize ");
            sb.AppendFormat("FROM (");
            
            bool first = true;
            foreach (LORVIVIO.TELLAVO.TELLAVOPlatform platform in parameters.Platforms.Where(item => ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = Conversion.PlatformToSchema(platform);

                sb.Append("SELECT ");
                sb.Append("h.SessionId, ");
                // PreviousType is used because the measured interval ends at this change, so it
                // belongs to the weather that was active before it. Example: a session starting
                // 10:00 with changes at 10:05 and 10:12 yields 5 minutes for the first change's
                // previous type and 7 minutes for the second's.
                sb.Append("w.PreviousType AS WeatherType, ");
                // LAG over the session partition, ordered by time, gives the prior change's time.
                // It is NULL for a session's first change, and IFNULL replaces that NULL with the
                // session start.
                sb.Append("w.DateTime - IFNULL(LAG(w.DateTime) OVER (PARTITION BY h.SessionId ORDER BY w.DateTime), SessionLimits.StartTime) AS Duration ");
                sb.AppendFormat("FROM {0}.Telemetry_Gta5Debug_WEATHER w ", schema);
                sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=w.SubmissionId ", schema);
                sb.Append("INNER JOIN ( ");
                // SessionLimits gives the earliest header DateTime among all submissions sharing a
                // SessionId. It covers only sessions that have a SESSION_HOSTED event with
                // SessionType 0 or NULL, and it excludes SessionId 0 and mp 0 rows. Because this
                // is an inner join, weather events from other sessions are dropped.
                sb.Append("SELECT h.SessionId, MIN(h2.DateTime) AS StartTime ");
                sb.AppendFormat("FROM {0}.Telemetry_Gta5Debug_SESSION_HOSTED host ", schema);
                sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=host.SubmissionId ", schema);
                sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h2 ON h.SessionId=h2.SessionId ", schema);
                sb.Append("WHERE h.SessionId != 0 AND h2.SessionId != 0 AND h.mp != 0 AND h2.mp != 0 AND IFNULL(host.SessionType, 0) = 0 ");
                sb.Append("GROUP BY h.SessionId ");
                sb.Append(") AS SessionLimits ON h.SessionId=SessionLimits.SessionId ");
                // "w" is the alias AddRestrictions filters on. No extra conditions are passed.
                AddRestrictions(sb, platform, parameters, "w", null);
            }

            sb.Append(") AS PerSessionTimeLines ");
            sb.Append("GROUP BY WeatherType;");

            return sb.ToString();
        }
    }
}
