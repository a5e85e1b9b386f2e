/*
 * Totals purchases of the requested weapon mod hashes for each mod and weapon pair: times bought,
 * distinct buyers and money spent. For each platform passing ShouldQueryPlatform,
 * CreateQueryString pools single player shop rows and online spend rows into one AllShopping table
 * with matching columns and groups it. The per-platform groups are then unioned and summed in an
 * outer query. GameTypeRestriction picks which of the two sources are included, and Generate hands
 * the finished SQL to the session and returns the rows as a list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportResults;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Util;
using LORVIVIO.Statistics.VerticaServices.DataAccess;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Common;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{

    /// <summary>
    /// Generates a report for a set of weapon mod hashes giving the amount of times purchased,
    /// how many unique players purchased that weapon mod, and how much money it's worth overall.
    /// </summary>
    [Export(typeof(LORVIVIO.Statistics.Common.Vertica.Report.IVerticaReport))]
    internal class WeaponModPurchaseReport : PlayerStatsReportBase<List<WeaponModPurchaseResult>, WeaponModPurchaseParams>
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="WeaponModPurchaseReport"/> class.
        /// </summary>
        public WeaponModPurchaseReport()
            : base(ReportNames.WeaponModPurchaseReport)
        {
        }
        #endregion // Constructor(s)

        #region Report Method
        /// <summary>
        /// Retrieves the report data through the given session, selecting it with the given parameters.
        /// </summary>
        /// <param name="session">
        /// Session used to run the query.
        /// </param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected override List<WeaponModPurchaseResult> Generate(ISession session, WeaponModPurchaseParams parameters)
        {
            // The whole query string is built before anything runs; each returned row becomes one
            // WeaponModPurchaseResult in the list.
            return
                session.RetrieveAll<WeaponModPurchaseResult>(new StringQuery(CreateQueryString(parameters))).ToList();
        }
        #endregion // Report Method

        #region Helper Methods
        /// <summary>
        /// Creates the SQL query string that will be used to retrieve the report data from the database.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private String CreateQueryString(WeaponModPurchaseParams parameters)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("SELECT ");
            sql.AppendFormat("WeaponModHash, ");
            sql.AppendFormat("WeaponHash, ");
            sql.AppendFormat("SUM(TimesPurchased) AS TimesPurchased, ");
            sql.AppendFormat("SUM(UniqueGamers) AS UniqueGamers, ");
            sql.AppendFormat("SUM(TotalSpent) AS TotalSpent ");
            sql.AppendFormat("FROM (");
            // The flag places UNION ALL between platform subqueries only, never before the first
            // one.
            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    sql.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                String platformSchema = Conversion.PlatformToSchema(platform);

                sql.Append("SELECT ");
                sql.Append("WeaponModHash, ");
                sql.Append("WeaponHash, ");
                sql.Append("COUNT(*) AS TimesPurchased, ");
                // Buyers are counted distinct across both sources of one platform, because the
                // sources are pooled in AllShopping first; e.g. one account buying twice in single
                // player and once online counts as 1.
                sql.Append("COUNT(DISTINCT AccountId) AS UniqueGamers, ");
                sql.Append("SUM(Amount) AS TotalSpent ");
                sql.Append("FROM (");

                // Records whether the single player branch was written, so that the online branch
                // knows whether it must prefix UNION ALL.
                bool queriedSolvitraEdition = false;
                // With no restriction both branches are written; SinglePlayer keeps only this
                // branch.
                if (!parameters.GameTypeRestriction.HasValue ||
                    (parameters.GameTypeRestriction.HasValue &&
                     parameters.GameTypeRestriction == GameType.SinglePlayer))
                {
                    sql.Append("SELECT ");
                    sql.Append("s.id AS WeaponModHash, ");
                    sql.Append("s.ExtraItemHash AS WeaponHash, ");
                    // Both branches must yield WeaponModHash, WeaponHash, Amount and AccountId in
                    // this order for UNION ALL to line the columns up.
                    sql.Append("s.as AS Amount, ");
                    sql.Append("h.AccountId ");
                    sql.AppendFormat("FROM {0}.Telemetry_Gta5_SHOP s ", platformSchema);
                    sql.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=s.SubmissionId ",
                                     platformSchema);
                    // Besides the shared filters, only the requested mod hashes are kept, and rows
                    // whose ExtraItemHash is null or 0 are dropped, with IFNULL first turning null
                    // into 0.
                    AddRestrictions(sql, platform, parameters, "s",
                                    String.Format("s.id IN ({0})", String.Join(", ", parameters.WeaponModHashes)),
                                    "IFNULL(s.ExtraItemHash, 0) != 0");
                    queriedSolvitraEdition = true;
                }

                // With no restriction both branches are written; MultiPlayer keeps only this
                // branch.
                if (!parameters.GameTypeRestriction.HasValue ||
                    (parameters.GameTypeRestriction.HasValue &&
                     parameters.GameTypeRestriction == GameType.MultiPlayer))
                {
                    // UNION ALL is needed only when the single player branch came first; with
                    // MultiPlayer alone, this SELECT opens the derived table.
                    if (queriedSolvitraEdition)
                    {
                        sql.Append("UNION ALL ");
                    }
                    sql.Append("SELECT ");
                    sql.Append("shop.ItemLabelHash AS WeaponModHash, ");
                    sql.Append("shop.Item AS WeaponHash, ");
                    sql.Append("s.Amount, ");
                    sql.Append("h.AccountId ");
                    sql.AppendFormat("FROM {0}.Telemetry_Gta5Online_SPEND_SHOP shop ", platformSchema);
                    // Spend rows are matched to their shop item by TupleId to ParentId within the
                    // same submission, which is where Amount comes from.
                    sql.AppendFormat(
                        "INNER JOIN {0}.Telemetry_Gta5Online_SPEND s ON s.TupleId=shop.ParentId AND s.SubmissionId=shop.SubmissionId ",
                        platformSchema);
                    sql.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=s.SubmissionId ",
                                     platformSchema);
                    // Filters apply to the shop alias and keep only the requested mod hashes,
                    // matched on ItemLabelHash.
                    AddRestrictions(sql, platform, parameters, "shop",
                                    String.Format("shop.ItemLabelHash IN ({0})",
                                                  String.Join(", ", parameters.WeaponModHashes)));
                }


                sql.Append(") AS AllShopping ");
                // Gives per-platform totals for each pair; e.g. amounts of 100 and 150 in single
                // player plus 200 online for one pair give TimesPurchased 3 and TotalSpent 450.
                sql.AppendFormat("GROUP BY WeaponHash, WeaponModHash ");
            }

            sql.Append(") AS AllStats ");
            // Adds the per-platform rows for the same mod and weapon pair, so UniqueGamers is a
            // sum of per-platform distinct counts.
            sql.Append("GROUP BY WeaponModHash, WeaponHash;");
            return sql.ToString();
        }
        #endregion // Helper Methods
    }

} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats namespace
