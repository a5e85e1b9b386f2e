using System;
using System.ComponentModel.Composition;
using System.Text;
using System.Linq;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.DataAccess;
using LORVIVIO.Statistics.VerticaServices.Util;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    /// <summary>
    /// Exported through MEF as an IVerticaReport so it is picked up with the other reports rather
    /// than created directly.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class ConcurrentUsersReport : PlayerStatsReportBase<HistoricalConcurrentUserStats, HistoricalTelemetryParams>
    {
        public ConcurrentUsersReport()
            : base(ReportNames.ConcurrentUsersReport)
        {
        }

        /// <summary>
        /// The per-period query only runs when the overall count is above zero, so with no players
        /// Stats stays empty and one round trip is saved.
        /// </summary>
        protected override HistoricalConcurrentUserStats Generate(ISession session, HistoricalTelemetryParams parameters)
        {
            HistoricalConcurrentUserStats stats = new HistoricalConcurrentUserStats();
            // The overall figure is a distinct count per platform, summed, so a player on two
            // platforms counts twice; it is not the sum of the per-period values either, since one
            // player can appear in many periods.
            stats.UniqueGamers = session.RetrieveScalar<long>(new StringQuery(this.CreateOverallQuery(parameters)));
            if (stats.UniqueGamers > 0)
            {
                foreach (OnlineGamers count in session.RetrieveAll<OnlineGamers>(new StringQuery(this.CreateHistoricalQuery(parameters))))
                {
                    // DateVal is the grouping key, so each period appears once after the outer
                    // GROUP BY; the range is that period, given by its start.
                    stats.Stats.Add(new ConcurrentUserStat { Min = count.DateVal, Max = count.DateVal, Value = count.UniqueGamers });
                }
            }
            return stats;
        }

        private string CreateOverallQuery(HistoricalTelemetryParams parameters)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("SELECT ");
            // IFNULL turns the NULL that SUM gives over no rows into 0; when no platform
            // passes ShouldQueryPlatform a single zero row stands in for the subquery.
            sb.AppendFormat("IFNULL(SUM(UniqueGamers), 0) AS UniqueGamers ");
            sb.AppendFormat("FROM ( ");

            bool isFirst = true;
            // Loop over all the platforms adding them into the results
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!isFirst)
                {
                    // UNION ALL keeps equal rows from different platforms; plain UNION would merge
                    // two platforms that both returned the same count.
                    sb.Append("UNION ALL ");
                }
                else
                {
                    isFirst = false;
                }

                string schema = Conversion.PlatformToSchema(platform);

                sb.AppendFormat("SELECT COUNT(DISTINCT(h.AccountId)) AS UniqueGamers ");
                sb.AppendFormat("FROM {0}.Telemetry_Gta5_header h ", schema);

                this.AddRestrictions(sb, platform, parameters, null, null);
            }

            if (isFirst)
            {
                sb.Append("SELECT 0 AS UniqueGamers ");
            }

            sb.AppendFormat(") AS AllStats;");

            return sb.ToString();
        }

        private string CreateHistoricalQuery(HistoricalTelemetryParams parameters)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("SELECT ");
            sb.AppendFormat("DateVal, ");
            sb.AppendFormat("IFNULL(SUM(UniqueGamers), 0) AS UniqueGamers ");
            sb.AppendFormat("FROM ( ");

            bool isFirst = true;
            // Loop over all the platforms adding them into the results
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!isFirst)
                {
                    sb.Append("UNION ALL ");
                }
                else
                {
                    isFirst = false;
                }

                string schema = Conversion.PlatformToSchema(platform);

                sb.AppendFormat("SELECT ");
                // The platform subquery groups by this same expression so its periods match the
                // outer GROUP BY across platforms.
                sb.AppendFormat("{0} AS DateVal, ", CreateDateTimeGroupQuery(parameters.GroupMode, "DateTime"));
                sb.AppendFormat("COUNT(DISTINCT(h.AccountId)) AS UniqueGamers ");
                sb.AppendFormat("FROM {0}.Telemetry_Gta5_header h ", schema);

                this.AddRestrictions(sb, platform, parameters, null, null);

                sb.AppendFormat("GROUP BY DateVal ");
            }

            sb.AppendFormat(") AS AllStats ");
            // Each platform yields one row per period; this adds them, e.g. 120 and 80 players in
            // the same hour become 200.
            sb.AppendFormat("GROUP BY DateVal;");

            return sb.ToString();
        }

        private class OnlineGamers
        {
            public DateTime DateVal { get; set; }
            public ulong UniqueGamers { get; set; }
        }
    }
}
