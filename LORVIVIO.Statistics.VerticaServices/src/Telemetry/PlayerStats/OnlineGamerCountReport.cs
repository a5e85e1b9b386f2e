/*
 * Counts the gamers online with one scalar Vertica query run through the session the base report
 * supplies. For each platform in the parameters, the query counts the distinct account ids in that
 * platform's telemetry header table, within the rows AddRestrictions allows. These per-platform
 * counts are stacked with UNION ALL and summed in an outer select. Unlike the tutorial report, it
 * queries every listed platform without passing them through ShouldQueryPlatform.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.DataAccess;
using LORVIVIO.Statistics.VerticaServices.Util;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    /// <summary>
    /// Number of gamers online
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class OnlineGamerCountReport :
        PlayerStatsReportBase<long, TelemetryParams>
    {
        #region Constructor(s)
        public OnlineGamerCountReport()
            : base(ReportNames.OnlineGamerCountReport)
        {
        }
        #endregion // Constructor(s)

        #region Query Methods
        /// <summary>
        /// Performs a query to get the number of gamers online at the time.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected override long Generate(ISession session, TelemetryParams parameters)
        {
            // The query returns exactly one row with one column, which RetrieveScalar reads as a
            // long.
            return session.RetrieveScalar<long>(new StringQuery(CreateQueryString(parameters)));
        }
        #endregion // Query Methods

        #region Query Construction Methods
        /// <summary>
        /// Creates a string representing the SQL query.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private string CreateQueryString(TelemetryParams parameters)
        {
            StringBuilder queryText = new StringBuilder();
            // IFNULL turns the NULL that SUM yields over no rows into 0.
            queryText.Append("SELECT IFNULL(SUM(GamerCount), 0) AS GamerCount ");
            queryText.Append("FROM ( ");

            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms)
            {
                if (!first)
                {
                    queryText.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = Conversion.PlatformToSchema(platform);

                // An account seen on two platforms counts once for each platform, because distinct
                // counts are taken per schema and then added together.
                queryText.Append(String.Format("SELECT COUNT(DISTINCT(h.AccountId)) As GamerCount "));
                queryText.Append(String.Format("FROM {0}.Telemetry_Gta5_header h ", schema));
                // No table alias and no extra restriction are passed, so only what AddRestrictions
                // adds for the platform and parameters limits the header rows.
                AddRestrictions(queryText, platform, parameters, null, null);
            }

            queryText.Append(") AS AllStats;");
            return queryText.ToString();
        }
        #endregion // Query Construction Methods
    } // OnlineGamerCountReport
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
