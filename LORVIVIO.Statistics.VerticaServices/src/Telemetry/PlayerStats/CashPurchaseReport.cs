using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Vertica.Data.VerticaClient;
using LORVIVIO.TELLAVO;
using LORVIVIO.Model.Statistics;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    /// <summary>
    /// Exports a vertica report that calculates the not only the most popular
    /// purchases within the scope of a number of parameters but also what percentage
    /// of all purchase transactions these make up.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class CashPurchaseReport : PlayerStatsReportBase<CashPurchaseData, CashPurchaseParams>
    {
        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="CashPurchaseReport"/> class.
        /// </summary>
        public CashPurchaseReport()
            : base(ReportNames.CashPurchaseReport)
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
        protected override CashPurchaseData Generate(VerticaConnection conn, CashPurchaseParams parameters)
        {
            CashPurchaseData result = new CashPurchaseData();

            // Purchases are grouped by in-game amount, so each amount gets one entry holding a
            // stats value per date bucket.
            IDictionary<uint, HistoricalCashPurchaseStats> historicalPurchases =
                new Dictionary<uint, HistoricalCashPurchaseStats>();

            VerticaCommand command = conn.CreateCommand();
            command.CommandText = CreateValidPurchasesQuery(parameters);
            command.Connection = conn;
            // Each row is one (amount, date bucket) pair with its purchase count and its count of
            // distinct accounts, in the column order of the SELECT list.
            VerticaDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                uint amount = reader.GetUInt32(0);
                HistoricalCashPurchaseStats stats;
                
                // Create the per dataset stats with this amount as the key.
                if (!historicalPurchases.TryGetValue(amount, out stats))
                {
                    stats = new HistoricalCashPurchaseStats();
                    stats.InGameAmount = amount;
                    historicalPurchases[amount] = stats;
                }

                // Add this purchases data set to the list of data sets.
                DateTime date = reader.GetDateTime(1);
                // The range is the date bucket the row was grouped into, given by its start.
                HistoricalCashPurchaseStat historicalStat = new HistoricalCashPurchaseStat()
                {
                    Min = date,
                    Max = date,
                    TimesPurchased = reader.GetUInt64(2),
                    UniqueGamers = reader.GetUInt64(3)
                };
                // The query groups by date and amount, so a date appears once per amount.
                stats.Stats.Add(historicalStat);
            }
            result.CashPackData = historicalPurchases.Values.ToList();

            // Valid purchases are totalled across every amount and date bucket, which gives the
            // numerator of the share of valid purchases.
            decimal validPurchases =
                result.CashPackData.SelectMany(item => item.Stats).Sum(item => (decimal)item.TimesPurchased);
            // This runs a second query against the same connection, so the first reader must no
            // longer block the connection by this point.
            result.TotalPercentage = this.CalculateDataPercentage(conn, parameters, validPurchases);

            return result;
        }
        #endregion // PlayerStatsReportBase Abstract Method Implementation

        #region Valid Purchases SQL Query Creation Methods
        /// <summary>
        /// Creates the SQL query used to pull the data regarding the valid purchases.
        /// </summary>
        /// <param name="parameters">
        /// The query parameters that determine which data to use.
        /// </param>
        /// <returns>
        /// The sql query required to pull the valid purchases.
        /// </returns>
        private String CreateValidPurchasesQuery(CashPurchaseParams parameters)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(
                "SELECT ");
            sb.AppendFormat(
                "Amount, ");
            sb.AppendFormat(
                "{0} AS DateVal, ",
                this.CreateDateTimeGroupQuery(parameters.GroupMode, "DateTime"));
            sb.AppendFormat(
                "COUNT(SubmissionId) AS PurchasesMade, ");
            sb.AppendFormat(
                "COUNT(DISTINCT(AccountId)) AS UniqueGamers ");
            sb.AppendFormat(
                "FROM (");
            // One subquery per platform schema is joined with UNION ALL so that duplicate rows
            // from different platforms are kept and all get counted. If no platform passes the
            // filter, the FROM clause is empty and the SQL is invalid.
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

                String schemaName = Util.Conversion.PlatformToSchema(platform);
                sb.AppendFormat("SELECT p.DateTime, p.Amount, p.SubmissionId, h.AccountId ");
                sb.AppendFormat("FROM {0}.Telemetry_Gta5Online_PURCH p ", schemaName);
                sb.AppendFormat(
                    "INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=p.SubmissionId ",
                    schemaName);

                // The alias "p" must match the purchase table alias above, because the amount and
                // client date restrictions are written against it.
                this.AddRestrictions(sb, platform, parameters, "p");
            }
            sb.AppendFormat(") AS AllStats ");
            // DateVal is the alias from the SELECT list, so the grouping follows whatever date
            // granularity the group mode produces.
            sb.AppendFormat("GROUP BY DateVal, Amount;");

            return sb.ToString();
        }

        /// <summary>
        /// Adds the date and platform restrictions to the x sql statement.
        /// </summary>
        /// <param name="sb">
        /// The string builder to generate the SQL statement in.
        /// </param>
        /// <param name="platform">
        /// The platform this restriction refers to.
        /// </param>
        /// <param name="parameters">
        /// The cash purchase parameters to use to create the restrictions.
        /// </param>
        /// <param name="tableAlias">
        /// The alias to give the table that the platform restrictions and parameter
        /// restrictions apply to.
        /// </param>
        /// <param name="validPurchases">
        /// A value indicating whether the data this is in reference to need taking into
        /// account with the data from scui logs.
        /// </param>
        private void AddRestrictions(
            StringBuilder sb,
            TELLAVOPlatform platform,
            CashPurchaseParams parameters,
            String tableAlias,
            bool validPurchases = true)
        {
            // The player account join is added only when a filter needs it: the age, country and
            // nickname filters refer to "ra" and the gamer handle filter refers to "pa". Leaving
            // it out when no filter applies avoids joins that would otherwise drop purchases with
            // no matching account.
            if (parameters.AgeMin != null || parameters.AgeMax != null ||
                parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any() || 
                parameters.GamerHandlePlatformPairs.Any())
            {
                this.AddPlayerAccountJoin(sb, platform, "h.AccountId");
                if (parameters.AgeMin != null || parameters.AgeMax != null ||
                    parameters.CountryCodes.Any() || parameters.SocialClubUsernames.Any())
                {
                    // The second join is needed only for age, country and nickname, because gamer
                    // handles are matched on the player account table alone.
                    this.AddSolvitraAccountJoin(sb);
                }
            }

            IEnumerable<String> restrictions = this.GetRestrictions(
                parameters, tableAlias, platform, validPurchases);
            
            if (restrictions.Any())
            {
                // Every restriction is joined with AND. The amount and the two date restrictions
                // are always produced, so this WHERE clause is always written.
                sb.Append(String.Format("WHERE {0} ", String.Join(" AND ", restrictions)));
            }
        }

        /// <summary>
        /// Gets all the query restrictions for the specified parameters.
        /// </summary>
        /// <param name="parameters">
        /// The parameters to create the restrictions for.
        /// </param>
        /// <param name="tableAlias">
        /// The alias to give the table that the platform restrictions and parameter
        /// restrictions apply to.
        /// </param>
        /// <param name="platform">
        /// The platform this restriction refers to.
        /// </param>
        /// <param name="validPurchases">
        /// A value indicating whether the data this is in reference to need taking into
        /// account with the data from scui logs.
        /// </param>
        private IEnumerable<String> GetRestrictions(
            CashPurchaseParams parameters, string tableAlias,
            TELLAVOPlatform platform, bool validPurchases)
        {
            // The same restriction builder serves both queries. IN selects valid purchases and NOT
            // IN selects invalid ones, so the two counts never overlap. If ValidAmounts is empty
            // the list renders as "()", which is not valid SQL.
            string amountCompare = (validPurchases ? "IN" : "NOT IN");
            yield return String.Format(
                "{0}.Amount {1} ({2})", 
                tableAlias,
                amountCompare,
                String.Join(", ", parameters.ValidAmounts));

            // Server Date restrictions.
            yield return String.Format(
                "h.DateTime BETWEEN '{0}' AND '{1}'", 
                parameters.StartDate.ToString("u"), 
                parameters.EndDate.ToString("u"));

            // Client Date Params
            yield return String.Format(
                "{0}.DateTime BETWEEN '{1}' AND '{2}'", 
                tableAlias,
                parameters.StartDate.ToString("u"), 
                parameters.EndDate.ToString("u"));

            if (parameters.CountryCodes.Any())
            {
                yield return String.Format(
                    "ra.CountryCode IN ('{0}')", 
                    String.Join("', '", parameters.CountryCodes.Select(item => EscapeSqlString(item))));
            }
            if (parameters.SocialClubUsernames.Any())
            {
                yield return String.Format(
                    "ra.Nickname IN ('{0}')", 
                    String.Join("', '", parameters.SocialClubUsernames.Select(item => EscapeSqlString(item))));
            }
            // Only the handles paired with the current platform are used, so each platform
            // subquery filters on its own users.
            IEnumerable<String> gamerHandles = 
                    parameters.GamerHandlePlatformPairs.Where(item => 
                        item.Item2 == platform).Select(item => item.Item1);
            if (gamerHandles.Any())
            {
                yield return String.Format(
                    "pa.UserName IN ('{0}')", 
                    String.Join("', '", gamerHandles.Select(item => EscapeSqlString(item))));
            }
        }

        /// <summary>
        /// Escapes a value so that it can be placed inside a quoted SQL string literal.
        /// </summary>
        private static String EscapeSqlString(String value)
        {
            // Doubling single quotes stops a value from ending the literal it is placed in. For
            // example, O'Neil becomes O''Neil.
            return (value == null ? null : value.Replace("'", "''"));
        }
        #endregion // Valid Purchases SQL Query Creation Methods

        #region Invalid Purchases Perentage Calculation Methods
        private double CalculateDataPercentage(
            VerticaConnection conn, CashPurchaseParams parameters, decimal validPurchases)
        {
            VerticaCommand command = conn.CreateCommand();
            command.CommandText = CreateInvalidPurchasesQuery(parameters);
            command.Connection = conn;
            VerticaDataReader reader = command.ExecuteReader();
            // The invalid count stays zero if the query returns no rows.
            decimal invalidPurchases = new decimal(0);
            while (reader.Read())
            {
                // COUNT returns one row, so the loop keeps that single value.
                invalidPurchases = reader.GetDecimal(0);
            }

            // The guard avoids dividing by zero when no purchases match at all. For example, 30
            // valid and 10 invalid give 30 / 40 = 0.75.
            if (validPurchases + invalidPurchases > 0)
            {
                return (double)(validPurchases / (validPurchases + invalidPurchases));
            }
            return 0.0;
        }

        /// <summary>
        /// Creates the SQL query used to pull the data regarding the invalid purchases.
        /// </summary>
        /// <param name="parameters">
        /// The query parameters that determine which data to use.
        /// </param>
        /// <returns>
        /// The sql query required to pull the valid and invalid purchases and allow us to 
        /// calculate the ratio.
        /// </returns>
        private String CreateInvalidPurchasesQuery(CashPurchaseParams parameters)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            // Rows from all platforms are counted together into a single total.
            sb.Append("COUNT(SubmissionId) AS PurchasesMade ");
            sb.Append("FROM (");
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

                String schemaName = Util.Conversion.PlatformToSchema(platform);
                sb.Append("SELECT p.SubmissionId ");
                sb.Append(String.Format("FROM {0}.Telemetry_Gta5Online_PURCH p ", schemaName));
                sb.Append(String.Format(
                    "INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=p.SubmissionId ",
                    schemaName));

                // Passing false flips the amount filter to NOT IN while keeping the same date and
                // player filters, so the ratio compares like with like.
                this.AddRestrictions(sb, platform, parameters, "p", false);
            }
            sb.Append(") AS AllStats;");

            return sb.ToString();
        }
        #endregion // Invalid Purchases Perentage Calculation Methods
    }

} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats namespace
