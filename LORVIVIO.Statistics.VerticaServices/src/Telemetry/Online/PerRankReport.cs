/*
 * Computes, for each player rank, the average, minimum and maximum playing time and total cash
 * earned from rank-up telemetry, and returns one PerRankStat per rank. CreateQuery writes one
 * inner SELECT for each requested platform that passes ShouldQueryPlatform. Each inner SELECT
 * joins that platform's rank-up rows to their header rows, and the SELECTs are chained with UNION
 * ALL so the outer aggregate groups every platform's rows together. Generate runs the finished SQL
 * through the session, and MEF exports the class as an IVerticaReport.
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
    internal class PerRankReport : PlayerStatsReportBase<List<PerRankStat>, TelemetryParams>
    {
        public PerRankReport()
            : base(ReportNames.PerRankReport)
        {

        }

        protected override List<PerRankStat> Generate(ISession session, TelemetryParams parameters)
        {
            // The SQL text is wrapped in a StringQuery, and every row the session returns is
            // materialized into the list.
            return session.RetrieveAll<PerRankStat>(new StringQuery(CreateQuery(parameters))).ToList();
        }

        private string CreateQuery(TelemetryParams parameters)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("Rank, ");
            sb.Append("AVG(PlayingTime) AS AvgPlayingTime, MIN(PlayingTime) AS MinPlayingTime, MAX(PlayingTime) AS MaxPlayingTime, ");
            sb.Append("AVG(TotalCashEarned) AS AvgCashEarned, MIN(TotalCashEarned) AS MinCashEarned, MAX(TotalCashEarned) AS MaxCashEarned ");
            sb.Append("FROM (");

            // The first flag puts UNION ALL between inner SELECTs but not before the first one.
            // For example, two platforms give "SELECT … UNION ALL SELECT …".
            bool first = true;
            foreach (LORVIVIO.TELLAVO.TELLAVOPlatform platform in parameters.Platforms.Where(item => ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    // UNION ALL keeps identical rows from different platforms, so each rank-up
                    // sample counts in the averages.
                    sb.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                // Each platform's tables live in their own schema, so every table name is
                // qualified with it.
                string schema = Conversion.PlatformToSchema(platform);

                sb.Append("SELECT ru.Rank, ru.PlayingTime, ru.TotalCashEarned ");
                sb.AppendFormat("FROM {0}.Telemetry_Gta5_RANK_UP ru ", schema);
                sb.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=ru.SubmissionId ", schema);
                // The "ru" alias tells AddRestrictions which table the platform filters apply to.
                // Null passes no extra conditions.
                AddRestrictions(sb, platform, parameters, "ru", null);
            }

            // The derived table needs an alias. Grouping by Rank merges the same rank from all
            // platforms into one row.
            sb.Append(") AS AllStats ");
            sb.Append("GROUP BY Rank;");

            return sb.ToString();
        }
    }
}
