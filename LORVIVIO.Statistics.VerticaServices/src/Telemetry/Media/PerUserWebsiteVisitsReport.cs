/*
 * Builds the per-user website visit report. For each distinct platform in the requested gamer
 * handle and platform pairs, one query on that platform's schema counts each user's visits and
 * sums their durations per site hash. The rows are then grouped into one stats entry per user
 * name. GetParameterRestrictions is given the command the query will run on, so the command is
 * created before the text is built. Results from all platforms are appended to one list, so a user
 * name seen on two platforms gets two entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Vertica.Data.VerticaClient;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Common.Model.Telemetry.PerUser;
using LORVIVIO.Statistics.VerticaServices.Util;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Media
{
    /// <summary>
    /// The website visits and durations of WebsiteVisitsReport, for each of the users searched for.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class PerUserWebsiteVisitsReport :
        PerUserReportBase<List<PerUserWebsiteVisitStats>, PerUserTelemetryParams>
    {
        #region Constructor(s)
        public PerUserWebsiteVisitsReport()
            : base(ReportNames.PerUserWebsiteVisitsReport)
        {
        }
        #endregion // Constructor(s)

        #region Overridden Methods
        protected override List<PerUserWebsiteVisitStats> Generate(VerticaConnection conn, PerUserTelemetryParams parameters)
        {
            List<PerUserWebsiteVisitStats> results = new List<PerUserWebsiteVisitStats>();
            // Distinct queries each platform once even when several handles share it. An empty
            // pair list returns an empty result without running any query.
            foreach (TELLAVOPlatform platform in parameters.GamerHandlePlatformPairs.Select(item => item.Item2).Distinct())
            {
                results.AddRange(RetrievePerUserData(conn, platform, parameters));
            }
            return results;
        }
        #endregion // Overridden Methods

        #region Private Methods
        private IList<PerUserWebsiteVisitStats> RetrievePerUserData(VerticaConnection conn, TELLAVOPlatform platform,
            PerUserTelemetryParams parameters)
        {
            VerticaCommand command = conn.CreateCommand();
            command.Connection = conn;
            String schema = Conversion.PlatformToSchema(platform);
            StringBuilder query = new StringBuilder();
            query.Append("SELECT ");
            query.Append("pa.UserName AS Username, ");
            query.Append("wv.id AS Hash, ");
            query.Append("COUNT(wv.SubmissionId) AS Count, ");
            // Whole units of the summed duration, as WebsiteVisitsReport gives them.
            query.Append("IFNULL(SUM(wv.Duration) / 1000, 0) AS Duration ");
            query.AppendFormat("FROM {0}.Telemetry_Gta5_WEBSITE_VISITED wv ", schema);
            query.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=wv.SubmissionId ", schema);
            // The joins added here must supply the pa alias that the SELECT and GROUP BY use for
            // the user name.
            AddAccountJoins(query, parameters, platform, "h.AccountId", true);
            List<String> restrictions = GetParameterRestrictions(command, parameters, platform, "h.DateTime", "wv.DateTime");
            // Rows with a zero site id are dropped. This also means the restriction list is never
            // empty, so the WHERE is always written without the emptiness check the other reports
            // make.
            restrictions.Add("wv.id != 0");
            query.AppendFormat("WHERE {0} ", String.Join(" AND ", restrictions));
            query.Append("GROUP BY pa.UserName, wv.id;");
            command.CommandText = query.ToString();

            // Keyed by user name within this platform only. The first row for a user creates its
            // entry, and later rows add a MediaStat to it. Example: rows (alice, 5), (alice, 9),
            // (bob, 5) give two entries, with alice holding two stats.
            IDictionary<String, PerUserWebsiteVisitStats> perUserStats = new Dictionary<String, PerUserWebsiteVisitStats>();
            using (VerticaDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    String username = reader.GetString(0);
                    PerUserWebsiteVisitStats stats;
                    if (!perUserStats.TryGetValue(username, out stats))
                    {
                        stats = new PerUserWebsiteVisitStats { GamerHandle = username, Platform = platform, Data = new List<MediaStat>() };
                        perUserStats.Add(username, stats);
                    }

                    // One user's visits, so the site's unique gamers are that user.
                    stats.Data.Add(new MediaStat
                    {
                        Hash = reader.GetUInt32(1),
                        Count = reader.GetUInt64(2),
                        Duration = reader.GetUInt64(3),
                        UniqueGamers = 1
                    });
                }
            }
            // The order follows the dictionary's enumeration, not the order of the query rows.
            return perUserStats.Values.ToList();
        }
        #endregion // Private Methods
    } // PerUserWebsiteVisitsReport
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Media
