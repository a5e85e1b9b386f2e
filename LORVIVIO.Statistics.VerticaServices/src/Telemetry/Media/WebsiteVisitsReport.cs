using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.DataAccess;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Media
{
    /// <summary>
    /// Report that gets all information about how many times players visited a specific
    /// website via the in-game website visited telemetry event.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class WebsiteVisitsReport :
        PlayerStats.PlayerStatsReportBase<List<MediaStat>, TelemetryParams>
    {
        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="WebsiteVisitsReport"/> class.
        /// </summary>
        public WebsiteVisitsReport()
            : base(ReportNames.WebsiteVisitsReport)
        {
        }
        #endregion Constructor(s)

        #region Overridable Methods

        /// <summary>
        /// Executes the telemetry query contained within the specified session using the custom
        /// parameters specified in the parameters, mapping the retrieved data into a list of
        /// website visited stat objects.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected override List<MediaStat> Generate(ISession session, TelemetryParams parameters)
        {
            // The query unions one sub-select per queried platform and then re-groups by Hash, so
            // each website id appears once with totals summed across platforms.
            return session.RetrieveAll<MediaStat>(
                new StringQuery(CreateQuery(parameters))).ToList();
        }
        #endregion  // Overridable Methods

        #region Query Creation Methods
        /// <summary>
        /// Using the given telemetry parameters object, creates the query string for getting
        /// all the website visited events.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private string CreateQuery(TelemetryParams parameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("SELECT ");
            builder.AppendFormat("Hash, ");
            builder.AppendFormat("SUM(Count) AS Count, ");
            // Durations may be null for a hash, so the outer sum falls back to zero rather than
            // returning null to the mapped stat.
            builder.AppendFormat("IFNULL(SUM(Duration), 0) AS Duration, ");
            // Summing per-platform distinct counts means an account seen on two platforms is
            // counted twice here.
            builder.AppendFormat("SUM(UniqueGamers) AS UniqueGamers ");
            builder.AppendFormat("FROM (");
            // Tracks whether a platform sub-select has already been written, so UNION ALL is
            // placed only between sub-selects, never before the first.
            bool first = true;
            foreach (TELLAVO.TELLAVOPlatform platform in
                parameters.Platforms.Where(item =>
                    this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    builder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string platformSchema = Util.Conversion.PlatformToSchema(platform);
                builder.Append("SELECT ");
                builder.Append("wv.id AS Hash, ");
                builder.Append("COUNT(wv.SubmissionId) AS Count, ");
                // Integer division by 1000 converts the summed duration to whole units, e.g. 2500
                // becomes 2 and any remainder is dropped.
                builder.Append("SUM(wv.Duration) / 1000 AS Duration, ");
                builder.Append("COUNT(DISTINCT h.AccountId) AS UniqueGamers ");
                builder.AppendFormat(
                    "FROM {0}.Telemetry_Gta5_WEBSITE_VISITED wv ", platformSchema);
                builder.AppendFormat(
                    "INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=wv.SubmissionId ",
                    platformSchema);
                // Add the query restrictions
                AddRestrictions(builder, platform, parameters, "wv", new string[]{
                    "wv.id != 0"
                });
                // Grouping inside each platform keeps one row per id per platform, which the outer
                // GROUP BY then merges.
                builder.AppendFormat("GROUP BY wv.id ");
            }

            builder.Append(") AS AllStats ");
            // If no platform passes the filter, the FROM clause is empty and the generated SQL is
            // not valid.
            builder.Append("GROUP BY Hash;");

            return builder.ToString();
        }
        #endregion // Query Creation Methods
    }


} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Media
