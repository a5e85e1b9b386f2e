/*
 * Builds a multiplayer spending report for the requested gamers as a list of TransactionStat
 * entries, one per spend category, by running a series of SQL queries over one Vertica connection.
 * Generate calls one Get method per category in a fixed order, and each Get method asks a matching
 * Create method for SQL text, executes it, then copies the row columns into a category total and,
 * for most categories, per-item, per-action or per-type sub-stats. Every Create method builds the
 * same shape of SQL. For each platform that ShouldQueryPlatform accepts, it emits a subquery
 * against that platform's schema, joins the spend rows to the header table for AccountId, and
 * hands its restriction list to AddRestrictions. The subqueries are joined with UNION ALL under an
 * outer SELECT that sums them across platforms. No state is kept between calls except the
 * connection and parameters passed in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.Model.Common;
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Util;
using Vertica.Data.VerticaClient;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{
    /// <summary>
    /// Multiplayer Expenditure Report: produces a list of statistics reflecting the amount of
    /// cash spent by the requested gamers, one per spend category.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class MPExpenditureReport :
        PlayerStatsReportBase<List<TransactionStat>, MPExpenditureParams>
    {
        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="MPExpenditureReport"/> class.
        /// </summary>
        public MPExpenditureReport()
            : base(ReportNames.MPExpenditureReport)
        {
        }

        #endregion Constructor(s)

        #region Overridden Methods

        /// <summary>
        /// Runs every category query in turn on the same connection and returns the stats in this
        /// order, which is the order the report's consumers receive. Each Get method here
        /// contributes exactly one stat except GetDebugAndBettingStats, which contributes one stat
        /// per row its grouped query returns. The list therefore holds eleven entries plus however
        /// many debug and betting rows exist.
        /// </summary>
        protected override List<TransactionStat> Generate(VerticaConnection conn,
            MPExpenditureParams parameters)
        {
            List<TransactionStat> stats = new List<TransactionStat>();
            stats.Add(GetShoppingStats(conn, parameters));
            stats.Add(GetCoronaPurchaseStats(conn, parameters));
            stats.Add(GetPropertyStats(conn, parameters));
            stats.Add(GetVehicleStats(conn, parameters));
            stats.Add(GetFoodStats(conn, parameters));
            stats.Add(GetPhoneContactStats(conn, parameters));
            stats.Add(GetMatchEntranceFeeStats(conn, parameters));
            stats.Add(GetEntertainmentStats(conn, parameters));
            stats.Add(GetPenaltyStats(conn, parameters));
            stats.Add(GetChargeStats(conn, parameters));
            // GetDebugAndBettingStats is an iterator, so its query only executes when AddRange
            // enumerates it here. That keeps it after the charge query and before the cash gift
            // query, and places its stats ahead of the cash gift stat.
            stats.AddRange(GetDebugAndBettingStats(conn, parameters));
            stats.Add(GetCashGiftStats(conn, parameters));

            return stats;
        }
        #endregion Overridden Methods

        #region Shopping Stats

        /// <summary>
        /// Top level shopping transaction stats
        /// </summary>
        /// <param name="conn">The VT connection to use</param>
        /// <param name="parameters">The parameters used for this report</param>
        /// <returns></returns>
        private TransactionStat GetShoppingStats(VerticaConnection conn, MPExpenditureParams parameters)
        {
            // The stat is created before the query runs, so if the reader had no row the category
            // would still be returned with whatever Amount, Count and UniqueGamers the constructor
            // leaves.
            TransactionStat shoppingStat = new TransactionStat(SpendCategory.Shopping);

            // generate a list of the purchase types that are considered as shopping
            ShopPurchaseType[] purchaseTypes = new ShopPurchaseType[]{
                ShopPurchaseType.Clothing,
                ShopPurchaseType.Gun,
                ShopPurchaseType.Barber,
                ShopPurchaseType.Make_Up,
                ShopPurchaseType.Tattoo,
                ShopPurchaseType.Weapon_Upgrade,
                ShopPurchaseType.Airstrip_Customisation,
                ShopPurchaseType.Office_Upgrade,
                ShopPurchaseType.Weapon_Stock,
                ShopPurchaseType.Gunrunning_Customisation,
                ShopPurchaseType.New_Nightclub_Style};

            VerticaCommand cmd = conn.CreateCommand();
            // The outer SELECT has no GROUP BY, so it yields one row even when nothing matches.
            // Each platform subquery also lacks GROUP BY and returns one row with a NULL sum and
            // zero counts. The row read below then holds 0 spent through IFNULL, 0 count and 0
            // gamers.
            cmd.CommandText = CreateShoppingQuery(parameters, purchaseTypes);
            cmd.Connection = conn;
            VerticaDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult);
            if (reader.HasRows)
            {
                reader.Read();
                // Column order follows the outer SELECT: 0 is TotalSpent, 1 is TotalCount and 2 is
                // GamerCount. GamerCount is the sum of per-platform distinct AccountId counts, so
                // an account that spends on two platforms adds 1 from each, giving 2.
                shoppingStat.Amount = reader.GetDecimal(0);
                shoppingStat.Count = reader.GetDecimal(1);
                shoppingStat.UniqueGamers = reader.GetUInt64(2);
            }

            return shoppingStat;
        }

        /// <summary>
        /// Selects SHOP spend rows whose shop item type is one of the given purchase types and
        /// whose ShopName is non-zero. CreateCoronaPurchaseQuery takes the ShopName = 0 rows for
        /// Barber and Make_Up, so the two categories never count the same shop row. For example, a
        /// Barber purchase with ShopName 0 is counted under Corona only, while one with ShopName 3
        /// is counted under Shopping only.
        /// </summary>
        private string CreateShoppingQuery(MPExpenditureParams parameters, IEnumerable<ShopPurchaseType> purchaseTypes)
        {
            List<string> restrictions = new List<string>();
            restrictions.Add("s.action = 'SHOP'");
            // Each enum member is cast to its integer value and the values are joined with a comma
            // and a space, producing text of the form shop.ItemType IN (a, b, c) in which a, b and
            // c are the members' numeric values.
            restrictions.Add(String.Format("shop.ItemType IN ({0})", String.Join(", ", purchaseTypes.Select(item => (int)item))));
            restrictions.Add("shop.ShopName != 0");

            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("SELECT ");
            queryBuilder.Append("IFNULL(SUM(Spent), 0) AS TotalSpent, ");
            queryBuilder.Append("SUM(Count) AS TotalCount, ");
            queryBuilder.Append("SUM(GamerCount) AS GamerCount ");
            queryBuilder.Append("FROM (");
            // The first flag makes UNION ALL appear only between platform subqueries and never
            // before the first one. With platforms A and B the text reads FROM (SELECT ... A ...
            // UNION ALL SELECT ... B ...) AS AllTelemetry.
            bool first = true;
            // Only platforms that ShouldQueryPlatform accepts for the requested gamer handle and
            // platform pairs contribute a subquery. The outer sums therefore cover just those
            // platforms.
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    queryBuilder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                // Each platform's telemetry tables live in their own schema, so this schema name
                // prefixes every table in the subquery. The same table names are reused for every
                // platform.
                string schema = platform.PlatformToSchema();
                queryBuilder.Append("SELECT SUM(s.Amount) AS Spent, COUNT(*) AS Count, COUNT(DISTINCT(h.AccountId)) AS GamerCount ");
                queryBuilder.Append(String.Format("FROM {0}.Telemetry_Gta5Online_SPEND_SHOP shop ", schema));
                // A shop detail row is tied to its parent spend row by TupleId = ParentId within
                // the same SubmissionId. The header join then supplies the AccountId used for the
                // distinct gamer count.
                queryBuilder.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5Online_SPEND s ON s.TupleId=shop.ParentId AND s.SubmissionId=shop.SubmissionId ", schema));
                queryBuilder.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=s.SubmissionId ", schema));
                // The alias s and this method's restriction list go to AddRestrictions for this
                // platform. The restriction strings refer to the s and shop aliases declared in
                // the joins above, so the join text must be appended before this call.
                AddRestrictions(queryBuilder, platform, parameters, "s", restrictions);
            }

            // The outer SELECT reads from the unioned platform rows as a derived table, which
            // needs the AllTelemetry alias. The trailing semicolon ends the statement.
            queryBuilder.Append(") AS AllTelemetry;");
            return queryBuilder.ToString();
        }

        #endregion

        #region Corona Card Purchase Stats

        /// <summary>
        /// Top level corona card purchase transaction stats
        /// </summary>
        /// <param name="conn">The VT connection to use</param>
        /// <param name="parameters">The parameters used for this report</param>
        /// <returns></returns>
        private TransactionStat GetCoronaPurchaseStats(VerticaConnection conn, MPExpenditureParams parameters)
        {
            // generate a list of the purchase types that are considered as corona purchases
            ShopPurchaseType[] purchaseTypes = new ShopPurchaseType[]{
                ShopPurchaseType.Barber, 
                ShopPurchaseType.Make_Up};

            // Two queries build this stat. The first gives the category total over Barber and
            // Make_Up purchases with ShopName 0. The second groups the same rows by shop.Item to
            // produce one sub-stat per item.
            TransactionStat shoppingStat = new TransactionStat(SpendCategory.Corona);

            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = CreateCoronaPurchaseQuery(parameters, purchaseTypes, false);
            cmd.Connection = conn;
            VerticaDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow);
            if (reader.HasRows)
            {
                reader.Read();
                shoppingStat.Amount = reader.GetDecimal(0);
                shoppingStat.Count = reader.GetDecimal(1);
                shoppingStat.UniqueGamers = reader.GetUInt64(2);
            }

            // A new command runs the per-item variant, which returns one row per distinct item
            // across all platforms. The item hash is at column 0, ahead of the amount, count and
            // gamer columns.
            cmd = conn.CreateCommand();
            cmd.CommandText = CreateCoronaPurchaseQuery(parameters, purchaseTypes, true);
            cmd.Connection = conn;
            reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default);
            while (reader.Read())
            {
                // The item value is read as an unsigned 32-bit hash and tagged with the Corona
                // hash type, which sets it apart from the vehicle, property and inventory hashes
                // built elsewhere in this class.
                TransactionStat itemStat = new TransactionStat(reader.GetUInt32(0), TransactionStat.TransactionHashType.Corona);
                itemStat.Amount = reader.GetDecimal(1);
                itemStat.Count = reader.GetDecimal(2);
                itemStat.UniqueGamers = reader.GetUInt64(3);
                shoppingStat.SubStats.Add(itemStat);
            }

            return shoppingStat;
        }

        /// <summary>
        /// Shares the layout of CreateShoppingQuery but requires ShopName = 0. When perItem is
        /// true, the Item column is added to the inner and outer SELECT and a GROUP BY is added at
        /// both levels, so each item is re-summed across platforms. For example, item H with 100
        /// spent in two purchases by two gamers on one platform and 50 by one gamer on another
        /// gives one row: H, 150, 3, 3.
        /// </summary>
        private string CreateCoronaPurchaseQuery(MPExpenditureParams parameters, IEnumerable<ShopPurchaseType> purchaseTypes, bool perItem)
        {
            List<string> restrictions = new List<string>();
            restrictions.Add("s.action = 'SHOP'");
            restrictions.Add(String.Format("shop.ItemType IN ({0})", String.Join(", ", purchaseTypes.Select(item => (int)item))));
            // This ShopName condition is the only restriction that differs from the shopping query
            // for these purchase types.
            restrictions.Add("shop.ShopName = 0");

            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("SELECT ");
            if (perItem)
            {
                queryBuilder.Append("Item, ");
            }

            queryBuilder.Append("IFNULL(SUM(Spent), 0) AS TotalSpent, ");
            queryBuilder.Append("SUM(Count) AS TotalCount, ");
            queryBuilder.Append("SUM(GamerCount) AS GamerCount ");
            queryBuilder.Append("FROM (");
            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    queryBuilder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = platform.PlatformToSchema();
                queryBuilder.Append("SELECT ");
                if (perItem)
                {
                    queryBuilder.Append("shop.Item, ");
                }

                queryBuilder.Append("SUM(s.Amount) AS Spent, COUNT(*) AS Count, COUNT(DISTINCT(h.AccountId)) AS GamerCount ");
                queryBuilder.Append(String.Format("FROM {0}.Telemetry_Gta5Online_SPEND_SHOP shop ", schema));
                queryBuilder.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5Online_SPEND s ON s.TupleId=shop.ParentId AND s.SubmissionId=shop.SubmissionId ", schema));
                queryBuilder.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=s.SubmissionId ", schema));
                AddRestrictions(queryBuilder, platform, parameters, "s", restrictions);
                if (perItem)
                {
                    // The inner GROUP BY is appended before the next UNION ALL, so each platform
                    // subquery returns one row per item rather than one row in total.
                    queryBuilder.Append("GROUP BY shop.Item ");
                }
            }

            queryBuilder.Append(") AS AllTelemetry ");
            if (perItem)
            {
                // The outer GROUP BY merges rows for the same item from different platforms.
                // Without it, the selected Item column would not be grouped alongside the summed
                // columns.
                queryBuilder.Append("GROUP BY Item");
            }

            queryBuilder.Append(";");
            return queryBuilder.ToString();
        }
        #endregion

        #region Property Stats

        /// <summary>
        /// Generates the property related spending statistics
        /// </summary>
        /// <param name="conn">The VT connection to use</param>
        /// <param name="parameters">The parameters used for this report</param>
        /// <returns></returns>
        private TransactionStat GetPropertyStats(VerticaConnection conn, TelemetryParams parameters)
        {
            // Property totals come from the property detail table instead of the shop table. No
            // action or item-type restriction list is passed, so every property spend row that
            // AddRestrictions lets through for the platform and parameters is counted.
            TransactionStat property = new TransactionStat(SpendCategory.Property);
            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = CreatePropertyQuery(parameters, false);
            cmd.Connection = conn;
            VerticaDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow);
            if (reader.HasRows)
            {
                reader.Read();
                property.Amount = reader.GetDecimal(0);
                property.Count = reader.GetDecimal(1);
                property.UniqueGamers = reader.GetUInt64(2);
            }

            cmd = conn.CreateCommand();
            cmd.CommandText = CreatePropertyQuery(parameters, true);
            cmd.Connection = conn;
            reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default);
            while (reader.Read())
            {
                // Property ids are read from column 0 as unsigned 32-bit hashes and marked with
                // the Property hash type. The next three columns are the summed amount, count and
                // gamer count.
                TransactionStat propertyStat = new TransactionStat(reader.GetUInt32(0), TransactionStat.TransactionHashType.Property);
                propertyStat.Amount = reader.GetDecimal(1);
                propertyStat.Count = reader.GetDecimal(2);
                propertyStat.UniqueGamers = reader.GetUInt64(3);
                property.SubStats.Add(propertyStat);
            }

            return property;
        }

        /// <summary>
        /// Joins property detail rows to their parent spend rows and the header, using the same
        /// platform union and outer sums as the other Create methods. When perProperty is true,
        /// each property id becomes a row at both levels.
        /// </summary>
        private string CreatePropertyQuery(TelemetryParams parameters, bool perProperty)
        {
            StringBuilder fullQueryBuilder = new StringBuilder();
            
            // build the query 
            fullQueryBuilder.Append("SELECT ");
            if (perProperty)
            {
                fullQueryBuilder.Append("Property, ");
            }

            fullQueryBuilder.Append("IFNULL(SUM(Spent), 0) AS TotalSpent, ");
            fullQueryBuilder.Append("SUM(Count) AS TotalCount, ");
            fullQueryBuilder.Append("SUM(GamerCount) AS GamerCount ");
            fullQueryBuilder.Append("FROM (");
            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    fullQueryBuilder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = platform.PlatformToSchema();
                fullQueryBuilder.Append("SELECT ");
                if (perProperty)
                {
                    // p.id is aliased Property so the outer query can select and group by the same
                    // name in both the per-platform and the combined step.
                    fullQueryBuilder.Append("p.id AS Property, ");
                }

                fullQueryBuilder.Append("SUM(s.Amount) AS Spent, COUNT(*) AS Count, COUNT(DISTINCT(h.AccountId)) AS GamerCount ");
                fullQueryBuilder.Append(String.Format("FROM {0}.Telemetry_Gta5Online_SPEND_PROPERTY p ", schema));
                fullQueryBuilder.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5Online_SPEND s ON s.TupleId=p.ParentId AND s.SubmissionId=p.SubmissionId ", schema));
                fullQueryBuilder.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=s.SubmissionId ", schema));
  
                // Passing null hands AddRestrictions no extra conditions, so this subquery carries
                // no filter on action or item type of its own.
                AddRestrictions(fullQueryBuilder, platform, parameters, "s", null);
                if (perProperty)
                {
                    fullQueryBuilder.Append("GROUP BY p.id ");
                }
            }

            fullQueryBuilder.Append(") AS AllTelemetry ");
            if (perProperty)
            {
                fullQueryBuilder.Append("GROUP BY Property");
            }

            fullQueryBuilder.Append(";");
            return fullQueryBuilder.ToString();
        }

        #endregion

        #region Vehicle Stats

        /// <summary>
        /// Generates the vehicle related spending statistics
        /// </summary>
        /// <param name="conn">The VT connection to use</param>
        /// <param name="parameters">The parameters used for this report</param>
        /// <returns></returns>
        private TransactionStat GetVehicleStats(VerticaConnection conn, MPExpenditureParams parameters)
        {
            // The category total uses every hash in VehicleLookup flattened into one list. The
            // four sub-stats then split those hashes into Car, Plane, Boat and all remaining
            // categories.
            TransactionStat vehicles = new TransactionStat(SpendCategory.Vehicle);

            VerticaCommand cmd = conn.CreateCommand();
            // SelectMany flattens the per-category hash lists into one sequence. A hash listed
            // under two categories would appear twice in the IN list, but SQL IN still matches
            // each purchase row only once.
            cmd.CommandText = CreateVehicleCategoryShoppingQuery(parameters, parameters.VehicleLookup.SelectMany(item => item.Value), false);
            cmd.Connection = conn;
            VerticaDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult);
            if (reader.HasRows)
            {
                reader.Read();
                vehicles.Amount = reader.GetDecimal(0);
                vehicles.Count = reader.GetDecimal(1);
                vehicles.UniqueGamers = reader.GetUInt64(2);
            }

            // Car, Plane and Boat are read by key, so VehicleLookup is expected to hold all three
            // categories before this runs.
            vehicles.SubStats.Add(
                GetVehicleCategoryStats(conn, parameters, parameters.VehicleLookup[VehicleCategory.Car], "Car", "Car Purchases"));
            vehicles.SubStats.Add(
                GetVehicleCategoryStats(conn, parameters, parameters.VehicleLookup[VehicleCategory.Plane], "Plane", "Plane Purchases"));
            vehicles.SubStats.Add(
                GetVehicleCategoryStats(conn, parameters, parameters.VehicleLookup[VehicleCategory.Boat], "Boat", "Boat Purchases"));
            // Other gathers every category apart from the three above, so the four sub-stats cover
            // each key in VehicleLookup once. If no hash is shared between categories, their
            // Amount and Count add up to the total's. UniqueGamers need not add up, because a
            // gamer who bought a car and a boat counts in both sub-stats.
            var other = parameters.VehicleLookup.Where(item => item.Key != VehicleCategory.Car &&
                item.Key != VehicleCategory.Plane && item.Key != VehicleCategory.Boat);
            // otherHashes is a lazy sequence, so it is enumerated again each time
            // GetVehicleCategoryStats builds a query from it, which happens twice.
            var otherHashes = other.SelectMany(item => item.Value);
            vehicles.SubStats.Add(
                GetVehicleCategoryStats(conn, parameters, otherHashes, "Other", "Other Purchases"));

            return vehicles;
        }

        /// <summary>
        /// Builds one named sub-stat for a group of vehicle hashes. A total row comes from the
        /// aggregated query, then one nested sub-stat is added for each vehicle hash bought, which
        /// makes the Vehicle category a three-level tree: category, vehicle group, vehicle.
        /// </summary>
        private TransactionStat GetVehicleCategoryStats(VerticaConnection conn, MPExpenditureParams parameters,
            IEnumerable<uint> vehicleHashes, String name, String friendlyName)
        {
            // Unlike the category stats, this sub-stat is built from a plain name and a display
            // name instead of a SpendCategory or a hash.
            TransactionStat vehicleCategory = new TransactionStat(name, friendlyName);

            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = CreateVehicleCategoryShoppingQuery(parameters, vehicleHashes, false);
            cmd.Connection = conn;
            VerticaDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleResult);
            if (reader.HasRows)
            {
                reader.Read();
                vehicleCategory.Amount = reader.GetDecimal(0);
                vehicleCategory.Count = reader.GetDecimal(1);
                vehicleCategory.UniqueGamers = reader.GetUInt64(2);
            }

            cmd = conn.CreateCommand();
            cmd.CommandText = CreateVehicleCategoryShoppingQuery(parameters, vehicleHashes, true);
            cmd.Connection = conn;
            reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default);
            while (reader.Read())
            {
                // Each row's VehicleHash column becomes a sub-stat tagged with the Vehicle hash
                // type, carrying that vehicle's amount, count and gamer count summed across
                // platforms.
                TransactionStat vehicleStat = new TransactionStat(reader.GetUInt32(0), TransactionStat.TransactionHashType.Vehicle);
                vehicleStat.Amount = reader.GetDecimal(1);
                vehicleStat.Count = reader.GetDecimal(2);
                vehicleStat.UniqueGamers = reader.GetUInt64(3);
                vehicleCategory.SubStats.Add(vehicleStat);
            }

            return vehicleCategory;
        }

        /// <summary>
        /// Create the shopping query for a category of vehicles
        /// </summary>
        /// <param name="parameters">The parameters used for this report</param>
        /// <param name="vehicleHashes">The vehicle hashes to capture</param>
        /// <param name="perVehicle">Whether the query should be aggregated on the vehicle hash</param>
        /// <returns></returns>
        private string CreateVehicleCategoryShoppingQuery(TelemetryParams parameters, IEnumerable<uint> vehicleHashes, bool perVehicle)
        {
            // Matches only SHOP spend rows whose shop item type is Vehicle_Purchase and whose item
            // hash is in the given list. The same filter serves both the group total and the
            // per-vehicle breakdown.
            List<string> restrictions = new List<string>();
            restrictions.Add("s.action = 'SHOP'");
            restrictions.Add(String.Format("shop.ItemType = {0}", (int)ShopPurchaseType.Vehicle_Purchase));
            // The hashes are written as plain unsigned numbers. For example, hashes 10 and 20 give
            // shop.Item IN (10, 20).
            restrictions.Add(String.Format("shop.Item IN ({0})", String.Join(", ", vehicleHashes)));

            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("SELECT ");
            if (perVehicle)
            {
                queryBuilder.Append("VehicleHash, ");
            }

            queryBuilder.Append("IFNULL(SUM(Spent), 0) AS TotalSpent, ");
            queryBuilder.Append("SUM(Count) AS TotalCount, ");
            queryBuilder.Append("SUM(GamerCount) AS GamerCount ");
            queryBuilder.Append("FROM (");

            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    queryBuilder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = platform.PlatformToSchema();
                queryBuilder.Append("SELECT ");
                if (perVehicle)
                {
                    // shop.Item is aliased VehicleHash so the outer SELECT and GROUP BY can refer
                    // to it by one name across the unioned platform rows.
                    queryBuilder.Append("shop.Item AS VehicleHash, ");
                }

                queryBuilder.Append("SUM(s.Amount) AS Spent, COUNT(*) AS Count, COUNT(DISTINCT(h.AccountId)) AS GamerCount ");
                queryBuilder.Append(String.Format("FROM {0}.Telemetry_Gta5Online_SPEND_SHOP shop ", schema));
                queryBuilder.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5Online_SPEND s ON s.TupleId=shop.ParentId AND s.SubmissionId=shop.SubmissionId ", schema));
                queryBuilder.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=s.SubmissionId ", schema));
                AddRestrictions(queryBuilder, platform, parameters, "s", restrictions);
                if (perVehicle)
                {
                    queryBuilder.Append("GROUP BY shop.Item ");
                }
            }

            queryBuilder.Append(") AS AllTelemetry ");
            if (perVehicle)
            {
                // The outer GROUP BY re-aggregates each vehicle hash across platforms, so a
                // vehicle bought on two platforms yields one row with summed totals.
                queryBuilder.Append("GROUP BY VehicleHash");
            }

            queryBuilder.Append(";");
            return queryBuilder.ToString();
        }
        #endregion

        #region Food Stats

        /// <summary>
        /// Generates the food related spending statistics
        /// </summary>
        /// <param name="conn">The VT connection to use</param>
        /// <param name="parameters">The parameters used for this report</param>
        /// <returns></returns>
        private TransactionStat GetFoodStats(VerticaConnection conn, TelemetryParams parameters)
        {   
            // Food is every SHOP purchase of the Inventory_Items type. The sub-stats break it down
            // by item hash.
            TransactionStat food = new TransactionStat(SpendCategory.Food);
            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = CreateFoodQuery(parameters, false);
            cmd.Connection = conn;
            VerticaDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow);
            if (reader.HasRows)
            {
                reader.Read();
                food.Amount = reader.GetDecimal(0);
                food.Count = reader.GetDecimal(1);
                food.UniqueGamers = reader.GetUInt64(2);
            }

            cmd = conn.CreateCommand();
            cmd.CommandText = CreateFoodQuery(parameters, true);
            cmd.Connection = conn;
            reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default);
            while (reader.Read())
            {
                // Item hashes from column 0 are tagged with the Inventory hash type, which matches
                // the Inventory_Items filter used by CreateFoodQuery.
                TransactionStat itemStat = new TransactionStat(reader.GetUInt32(0), TransactionStat.TransactionHashType.Inventory);
                itemStat.Amount = reader.GetDecimal(1);
                itemStat.Count = reader.GetDecimal(2);
                itemStat.UniqueGamers = reader.GetUInt64(3);
                food.SubStats.Add(itemStat);
            }

            return food;
        }


        /// <summary>
        /// Create the shopping query for food
        /// </summary>
        /// <param name="parameters">The parameters used for this report</param>
        /// <param name="perItem">Whether the query should be aggregated on the item ID</param>
        /// <returns></returns>
        private string CreateFoodQuery(TelemetryParams parameters, bool perItem)
        {
            // Only two restrictions apply here: the SHOP action and the Inventory_Items type. No
            // item list is given, so every inventory item bought is included.
            List<string> restrictions = new List<string>();
            restrictions.Add("s.action = 'SHOP'");
            restrictions.Add(String.Format("shop.ItemType = {0}", (int)ShopPurchaseType.Inventory_Items));

            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("SELECT ");
            if (perItem)
            {
                queryBuilder.Append("Item, ");
            }

            queryBuilder.Append("IFNULL(SUM(Spent), 0) AS TotalSpent, ");
            queryBuilder.Append("SUM(Count) AS TotalCount, ");
            queryBuilder.Append("SUM(GamerCount) AS GamerCount ");
            queryBuilder.Append("FROM (");

            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    queryBuilder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = platform.PlatformToSchema();
                queryBuilder.Append("SELECT ");
                if (perItem)
                {
                    // The lower-case shop.item is the same column as shop.Item elsewhere, because
                    // unquoted SQL identifiers are not case-sensitive.
                    queryBuilder.Append("shop.item AS Item, ");
                }

                queryBuilder.Append("SUM(s.Amount) AS Spent, COUNT(*) AS Count, COUNT(DISTINCT(h.AccountId)) AS GamerCount ");
                queryBuilder.AppendFormat("FROM {0}.Telemetry_Gta5Online_SPEND_SHOP shop ", schema);
                queryBuilder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5Online_SPEND s ON s.TupleId=shop.ParentId AND s.SubmissionId=shop.SubmissionId ", schema);
                queryBuilder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=s.SubmissionId ", schema);
                AddRestrictions(queryBuilder, platform, parameters, "s", restrictions);
                if (perItem)
                {
                    queryBuilder.Append("GROUP BY shop.item ");
                }
            }

            queryBuilder.Append(") AS AllTelemetry ");
            if (perItem)
            {
                queryBuilder.Append("GROUP BY Item");
            }

            queryBuilder.Append(";");
            return queryBuilder.ToString();
        }

        #endregion

        #region Generic Spend Stat

        /// <summary>
        /// Create the spend query for a set of spend actions
        /// </summary>
        /// <param name="parameters">The parameters used for this report</param>
        /// <param name="actions">The spend actions to capture</param>
        /// <param name="perAction">Whether the query should be aggregated on the action</param>
        /// <returns></returns>
        private string CreateGenericSpendQuery(TelemetryParams parameters, IEnumerable<string> actions, bool perAction)
        {
            // Reads only the spend table joined to the header, with no detail-table join, so it
            // can cover any spend action by name alone. Phone contact, entertainment, penalty,
            // charge, and debug and betting stats all use this query.
            List<string> restrictions = new List<string>();
            // The action names are wrapped in quotes and joined with ',', so { "WAGE", "HEALTH" }
            // gives s.Action IN ('WAGE','HEALTH').
            restrictions.Add(String.Format("s.Action IN ('{0}')", String.Join("','", actions)));

            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("SELECT ");
            if (perAction)
            {
                queryBuilder.Append("Action, ");
            }

            queryBuilder.Append("IFNULL(SUM(Spent), 0) AS TotalSpent, ");
            queryBuilder.Append("SUM(Count) AS TotalCount, ");
            queryBuilder.Append("SUM(GamerCount) AS GamerCount ");
            queryBuilder.Append("FROM (");
            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    queryBuilder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = platform.PlatformToSchema();
                queryBuilder.Append("SELECT ");
                if (perAction)
                {
                    // When perAction is true, each platform groups by action and the outer query
                    // groups again by Action. Callers then read the action name as a string from
                    // column 0, followed by amount, count and gamers.
                    queryBuilder.Append("s.Action AS Action, ");
                }

                queryBuilder.Append("SUM(s.Amount) AS Spent, COUNT(*) AS Count, COUNT(DISTINCT(h.AccountId)) AS GamerCount ");
                queryBuilder.Append(String.Format("FROM {0}.Telemetry_Gta5Online_SPEND s ", schema));
                queryBuilder.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=s.SubmissionId ", schema));
                AddRestrictions(queryBuilder, platform, parameters, "s", restrictions);
                if (perAction)
                {
                    queryBuilder.Append("GROUP BY s.Action ");
                }
            }

            queryBuilder.Append(") AS AllTelemetry ");
            if (perAction)
            {
                queryBuilder.Append("GROUP BY Action");
            }

            queryBuilder.Append(";");
            return queryBuilder.ToString();
        }
        #endregion

        #region Phone Contact Stats

        /// <summary>
        /// Generates the phone contact related spending statistics
        /// </summary>
        /// <param name="conn">The VT connection to use</param>
        /// <param name="parameters">The parameters used for this report</param>
        /// <returns></returns>
        private TransactionStat GetPhoneContactStats(VerticaConnection conn, TelemetryParams parameters)
        {
            // there are a couple of different methods with which to get phone contact spent
            // HOWEVER they all pretty much end up in reporting against the same actions in the 
            // telemetry tables, but by different means.
            TransactionStat phoneContact = new TransactionStat(SpendCategory.PhoneContact);
            // These actions get per-action sub-stats through CreateGenericSpendQuery. GANG is left
            // out because its breakdown comes from the gang table, grouped by gang id.
            string[] expensePhoneActions = new string[]{
                "BULLSHARK", 
                "HIRE_MUGGER", 
                "BOUNTY", 
                "WANTED_LEVEL",
                "PASSIVE_MODE", 
                "OFF_RADAR", 
                "REVEAL_PLAYERS", 
                "AIR_STRIKE", 
                "AMMO_DROP", 
                "HELI_STRIKE", 
                "BOAT_PICKUP", 
                "MERCENARY", 
                "HELI_PICKUP",
                "TAXI"};

            VerticaCommand cmd = conn.CreateCommand();
            // LINQ Union appends GANG to the list, dropping any duplicate, so gang backup spend is
            // counted in the total while the per-action query below does not list GANG.
            cmd.CommandText = CreatePhoneContactAggregatedQuery(parameters, expensePhoneActions.Union(new string[] { "GANG" }));
            cmd.Connection = conn;            
            VerticaDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default);
            if (reader.HasRows)
            {
                reader.Read();
                // The total's UniqueGamers counts each account once per platform across both the
                // action spend rows and the drop-off shop rows. It can therefore be smaller than
                // the sum of the sub-stats' gamer counts.
                phoneContact.Amount = reader.GetDecimal(0);
                phoneContact.Count = reader.GetDecimal(1);
                phoneContact.UniqueGamers = reader.GetUInt64(2);
            }

            cmd = conn.CreateCommand();
            // perAction is true here, so each returned row is one action from expensePhoneActions
            // with its totals summed across platforms.
            cmd.CommandText = CreateGenericSpendQuery(parameters, expensePhoneActions, true);
            cmd.Connection = conn;
            reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default);
            while (reader.Read())
            {
                String action = reader.GetString(0);
                // The raw action code becomes the sub-stat name, and ConvertActionToString
                // supplies its display text, e.g. TAXI shows as Taxi Fares.
                TransactionStat actionStat = new TransactionStat(action, ConvertActionToString(action));
                actionStat.Amount = reader.GetDecimal(1);
                actionStat.Count = reader.GetDecimal(2);
                actionStat.UniqueGamers = reader.GetUInt64(3);
                phoneContact.SubStats.Add(actionStat);
            }

            // the Gang calls are coupled with the gang id and so force a new query here:
            cmd = conn.CreateCommand();
            // The gang query is grouped by gang id, so each row becomes one sub-stat per gang. The
            // gang id is read as an unsigned 32-bit value from column 0.
            cmd.CommandText = CreateGangBackupQuery(parameters);
            cmd.Connection = conn;
            reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default);
            while (reader.Read())
            {
                // The GangId is an enum value, but it exists on the object
                // as a uint so it should always be passed up in that form.
                TransactionStat actionStat = new TransactionStat(reader.GetUInt32(0).ToString(), ConvertGangIdToString(reader.GetUInt32(0)));
                actionStat.Amount = reader.GetDecimal(1);
                actionStat.Count = reader.GetDecimal(2);
                actionStat.UniqueGamers = reader.GetUInt64(3);
                phoneContact.SubStats.Add(actionStat);
            }

            // the Car dropoff is also reported over two command types, needing a new query here:
            cmd = conn.CreateCommand();
            cmd.CommandText = CreateCarDropOffQuery(parameters);
            cmd.Connection = conn;
            reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default);
            while (reader.Read())
            {
                // The item label hash can be optional, so check for that:
                uint hash = 0;
                // A NULL label hash is turned into 0 before lookup. SQL GROUP BY puts all NULLs in
                // one group, so at most one such row reaches this branch.
                if (reader[0] != DBNull.Value)
                {
                    hash = reader.GetUInt32(0);
                }

                // A hash that matches neither known name gets the name UNKONWN and a display
                // string that includes the numeric hash, so distinct unknown hashes stay
                // distinguishable in the display text.
                TransactionStat actionStat = new TransactionStat(ConvertCarDropoffIdentifierToName(hash),
                    ConvertCarDropoffIdentifierToString(hash));
                actionStat.Amount = reader.GetDecimal(1);
                actionStat.Count = reader.GetDecimal(2);
                actionStat.UniqueGamers = reader.GetUInt64(3);
                phoneContact.SubStats.Add(actionStat);
            }

            return phoneContact;
        }

        /// <summary>
        /// Each platform subquery first unions raw amount and account rows from two sources, the
        /// listed spend actions and the Drop_Off shop purchases, and only then counts and sums
        /// them. An account found in both sources therefore counts as one gamer per platform. For
        /// example, one TAXI spend of 20 and one drop-off of 30 by the same account gives Spent 50,
        /// Count 2 and GamerCount 1.
        /// </summary>
        private string CreatePhoneContactAggregatedQuery(TelemetryParams parameters, IEnumerable<string> expensePhoneActions)
        {
            List<string> spendRestrictions = new List<string>();
            spendRestrictions.Add(String.Format("s.Action IN ('{0}')", String.Join("','", expensePhoneActions)));

            List<string> shopRestrictions = new List<string>();
            shopRestrictions.Add("s.action = 'SHOP'");
            shopRestrictions.Add(String.Format("shop.ItemType = {0}", (int)ShopPurchaseType.Drop_Off));

            // Ultimately, this is what needs to be run against both tables to combine both sets of results.
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("SELECT ");
            queryBuilder.Append("IFNULL(SUM(Spent), 0) AS TotalSpent, ");
            queryBuilder.Append("SUM(Count) AS TotalCount, ");
            queryBuilder.Append("SUM(GamerCount) AS GamerCount ");
            queryBuilder.Append("FROM (");
            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    queryBuilder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = platform.PlatformToSchema();
                queryBuilder.Append("SELECT SUM(Amount) AS Spent, COUNT(*) AS Count, COUNT(DISTINCT(AccountId)) AS GamerCount ");
                queryBuilder.Append("FROM ( ");

                queryBuilder.Append("SELECT s.Amount, h.AccountId ");
                queryBuilder.AppendFormat("FROM {0}.Telemetry_Gta5Online_SPEND s ", schema);
                queryBuilder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=s.SubmissionId ", schema);
                AddRestrictions(queryBuilder, platform, parameters, "s", spendRestrictions);
                // This UNION ALL joins the two sources inside one platform's derived table. It is
                // separate from the platform-level UNION ALL controlled by first.
                queryBuilder.Append("UNION ALL ");

                queryBuilder.Append("SELECT s.Amount, h.AccountId ");
                queryBuilder.AppendFormat("FROM {0}.Telemetry_Gta5Online_SPEND_SHOP shop ", schema);
                queryBuilder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5Online_SPEND s ON s.TupleId=shop.ParentId AND s.SubmissionId=shop.SubmissionId ", schema);
                queryBuilder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=s.SubmissionId ", schema);
                AddRestrictions(queryBuilder, platform, parameters, "s", shopRestrictions);

                // Every platform's derived table reuses the alias PlatformStats, which is allowed
                // because each alias is scoped to its own subquery.
                queryBuilder.Append(") AS PlatformStats ");
            }
            queryBuilder.Append(") AS AllTelemetry;");

            return queryBuilder.ToString();
        }

        /// <summary>
        /// Maps raw spend action codes to display labels for every category that builds per-action
        /// sub-stats. Codes not listed fall to the default, which keeps the raw code in the label,
        /// e.g. XYZ becomes Unknown (XYZ).
        /// </summary>
        private string ConvertActionToString(String action)
        {
            switch (action)
            {
                case "BULLSHARK":
                    return "Brucie - Bullshark Testosterone";
                case "HIRE_MUGGER":
                    return "Lamar - Muggers";
                case "BOUNTY":
                    return "Lester - Setting Bounties";
                case "WANTED_LEVEL":
                    return "Lester - Remove Wanted Level";
                case "OFF_RADAR":
                    return "Lester - Off The Radar";
                case "REVEAL_PLAYERS":
                    return "Lester - Reveal Players";
                case "AIR_STRIKE":
                    return "Merryweather - Airstrike";
                case "AMMO_DROP":
                    return "Merryweather - Ammo Drop";
                case "HELI_STRIKE":
                    return "Merryweather - Backup Heli";
                case "BOAT_PICKUP":
                    return "Merryweather - Boat Pickup";
                case "MERCENARY":
                    return "Merryweather - Call Mercenaries";
                case "HELI_PICKUP":
                    return "Merryweather - Heli Pickup";
                case "TELESCOPE":
                    return "Telescopes";
                case "CINEMA":
                    return "Cinema";
                case "MUGGED":
                    return "Cash taken by muggers";
                case "TAXI":
                    return "Taxi Fares";
                case "CASH_DROP":
                    return "Penalty for Dying";
                case "WAGE":
                    return "Employee Wages";
                case "HEALTH":
                    return "Healthcare";
                case "ARREST_BAIL":
                    return "Bail";
                case "GIVE":
                    return "Cash Gifted";
                case "CIGS":
                    return "Cigarettes";
                case "CAR_WASH":
                    return "Car Wash";
                case "PASSIVE_MODE":
                    return "Passive Mode";
                case "UTILITY_BILL":
                    return "Utility Bill";
                case "VEHICLE_INSURANCE":
                    return "Vehicle Insurance Premium";
                case "PHONE_CALL":
                    return "Phone Call";
                case "PROSTITUTES":
                    return "Prostitutes";
                default:
                    return String.Format("Unknown ({0})", action);
            }
        }
        
        /// <summary>
        /// Reads the gang detail table linked to its parent spend row and groups by g.gid at both
        /// levels, giving one row per gang id with the id in column 0. No restriction list is
        /// passed, so no action filter is added.
        /// </summary>
        private string CreateGangBackupQuery(TelemetryParams parameters)
        {   
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("SELECT ");
            queryBuilder.Append("GangId, ");
            queryBuilder.Append("SUM(Spent) AS TotalSpent, ");
            queryBuilder.Append("SUM(Count) AS TotalCount, ");
            queryBuilder.Append("SUM(GamerCount) AS GamerCount ");
            queryBuilder.Append("FROM (");
            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    queryBuilder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = platform.PlatformToSchema();
                queryBuilder.Append("SELECT g.gid AS GangId, SUM(s.Amount) AS Spent, COUNT(*) AS Count, COUNT(DISTINCT(h.AccountId)) AS GamerCount ");
                queryBuilder.Append(String.Format("FROM {0}.Telemetry_Gta5Online_SPEND_GANG g ", schema));
                queryBuilder.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5Online_SPEND s ON s.TupleId=g.ParentId AND s.SubmissionId=g.SubmissionId ", schema));
                queryBuilder.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=s.SubmissionId ", schema));
                AddRestrictions(queryBuilder, platform, parameters, "s", null);
                // The per-platform GROUP BY comes before the next UNION ALL, so each platform
                // contributes one row per gang id for the outer query to re-sum.
                queryBuilder.Append("GROUP BY g.gid ");
            }
            queryBuilder.Append(") AS AllTelemetry ");
            queryBuilder.Append("GROUP BY GangId;");
            return queryBuilder.ToString();
        }

        /// <summary>
        /// Only ids 0, 1 and 2 have labels, and any other id shows as Unknown. The sub-stat name
        /// still carries the numeric id, so two unknown gangs remain separate entries.
        /// </summary>
        private string ConvertGangIdToString(uint gangId)
        {
            switch (gangId)
            {
                case 0:
                    return "Edgar Claros - Gang Backup";
                case 1:
                    return "Al Carter - Gang Backup";
                case 2:
                    return "Lamar - Gang Backup";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Uses the same Drop_Off shop filter as the drop-off half of the aggregated phone contact
        /// query, grouped by ItemLabelHash. These sub-stats therefore break down that half of the
        /// phone contact total.
        /// </summary>
        private string CreateCarDropOffQuery(TelemetryParams parameters)
        {            
            List<string> restrictions = new List<string>();
            restrictions.Add("s.action = 'SHOP'");
            restrictions.Add(String.Format("shop.ItemType = {0}", (int)ShopPurchaseType.Drop_Off));

            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("SELECT ");
            queryBuilder.Append("ItemLabelHash, ");
            queryBuilder.Append("SUM(Spent) AS TotalSpent, ");
            queryBuilder.Append("SUM(Count) AS TotalCount, ");
            queryBuilder.Append("SUM(GamerCount) AS GamerCount ");
            queryBuilder.Append("FROM (");

            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    queryBuilder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = platform.PlatformToSchema();
                queryBuilder.Append("SELECT shop.ItemLabelHash AS ItemLabelHash, SUM(s.Amount) AS Spent, COUNT(*) AS Count, COUNT(DISTINCT(h.AccountId)) AS GamerCount ");
                queryBuilder.Append(String.Format("FROM {0}.Telemetry_Gta5Online_SPEND_SHOP shop ", schema));
                queryBuilder.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5Online_SPEND s ON s.TupleId=shop.ParentId AND s.SubmissionId=shop.SubmissionId ", schema));
                queryBuilder.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=s.SubmissionId ", schema));
                AddRestrictions(queryBuilder, platform, parameters, "s", restrictions);
                queryBuilder.Append("GROUP BY shop.ItemLabelHash ");
            }

            queryBuilder.Append(") AS AllTelemetry ");
            queryBuilder.Append("GROUP BY ItemLabelHash;");

            return queryBuilder.ToString();
        }

        /// <summary>
        /// The hashes of the two known names are recomputed with OneAtATime on every call and
        /// compared with the telemetry value. The result is a short identifier used as the sub-stat
        /// name.
        /// </summary>
        private string ConvertCarDropoffIdentifierToName(uint identifier)
        {
            // The car dropoffs have no telemetry reference to a fixed frontend Id, so the
            // hashes of the known dropoff names are hardcoded here.
            if (identifier == LORVIVIO.Base.Security.Cryptography.OneAtATime.ComputeHash("PEGASUS"))
            {
                return "PEGASUS";
            }
            else if (identifier == LORVIVIO.Base.Security.Cryptography.OneAtATime.ComputeHash("LESTER"))
            {
                return "LESTER";
            }

            return "UNKONWN";
        }

        /// <summary>
        /// Uses the same two hash comparisons as ConvertCarDropoffIdentifierToName but returns
        /// display text. Any other value, including the 0 used for a NULL hash, gets a label
        /// carrying the number.
        /// </summary>
        private string ConvertCarDropoffIdentifierToString(uint identifier)
        {
            // We need to display a human readable name for the car dropoff. We can use the hashes defined above
            // and display them as something useful.
            if (identifier == LORVIVIO.Base.Security.Cryptography.OneAtATime.ComputeHash("PEGASUS"))
            {
                return "Pegasus - Vehicle Delivery";
            }
            else if (identifier == LORVIVIO.Base.Security.Cryptography.OneAtATime.ComputeHash("LESTER"))
            {
                return "Lester - Vehicle Locate";
            }
            return String.Format("Unknown Vehicle Dropoff ({0})", identifier);
        }

        #endregion Phone Contacts

        #region Match Entrance Fee Stats

        /// <summary>
        /// The top level stat representing entrance fees
        /// </summary>
        /// <param name="conn">The VT connection to use</param>
        /// <param name="parameters">The parameters used for this report</param>
        /// <returns></returns>
        private TransactionStat GetMatchEntranceFeeStats(VerticaConnection conn, TelemetryParams parameters)
        {
            // The total counts every MATCH_FEE spend. The breakdown groups the same rows by the
            // mission's generic type and subtype, producing one sub-stat per pair.
            TransactionStat matchFee = new TransactionStat(SpendCategory.MatchEntranceFee);

            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = CreateMatchFeeQuery(parameters, false);
            cmd.Connection = conn;
            VerticaDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow);
            if (reader.HasRows)
            {
                reader.Read();
                matchFee.Amount = reader.GetDecimal(0);
                matchFee.Count = reader.GetDecimal(1);
                matchFee.UniqueGamers = reader.GetUInt64(2);
            }

            cmd = conn.CreateCommand();
            cmd.CommandText = CreateMatchFeeQuery(parameters, true);
            cmd.Connection = conn;
            reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default);
            while (reader.Read())
            {
                // Columns 0 and 1 are the mission's generic type and subtype as integers. The type
                // is cast to MatchType, and the ConvertMatchTypes methods decide how to read the
                // subtype from that type.
                int matchType = reader.GetInt32(0);
                int subType = reader.GetInt32(1);

                // Each row produces two labels: an identifier built from enum names and a friendly
                // string built from GetFriendlyNameValue. The amount, count and gamer columns
                // start at 2 because this query has two key columns.
                TransactionStat matchTypeStat = new TransactionStat(ConvertMatchTypesToString((LORVIVIO.Statistics.Common.MatchType)matchType, subType),
                    ConvertMatchTypesToFriendlyString((LORVIVIO.Statistics.Common.MatchType)matchType, subType));
                
                matchTypeStat.Amount = reader.GetDecimal(2);
                matchTypeStat.Count = reader.GetDecimal(3);
                matchTypeStat.UniqueGamers = reader.GetUInt64(4);
                matchFee.SubStats.Add(matchTypeStat);
            }

            return matchFee;
        }

        /// <summary>
        /// Counts MATCH_FEE spend rows joined to their match detail rows and to the header. When
        /// perMatchType is true, results are grouped by the mission's generic type and subtype at
        /// both levels.
        /// </summary>
        private string CreateMatchFeeQuery(TelemetryParams parameters, bool perMatchType)
        {
            List<string> restrictions = new List<string>();
            restrictions.Add("s.Action = 'MATCH_FEE'");

            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("SELECT ");
            if (perMatchType)
            {
                queryBuilder.Append("MatchType AS MatchType, ");
                queryBuilder.Append("MatchSubType AS MatchSubType, ");
            }
            queryBuilder.Append("IFNULL(SUM(Spent), 0) AS TotalSpent, ");
            queryBuilder.Append("SUM(Count) AS TotalCount, ");
            queryBuilder.Append("SUM(GamerCount) AS GamerCount ");
            queryBuilder.Append("FROM (");

            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    queryBuilder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = platform.PlatformToSchema();
                queryBuilder.Append("SELECT ");
                if (perMatchType)
                {
                    // The ugcm alias is not declared in this method's text. It must come from the
                    // join that AddUGCMissionJoin appends below for these columns and the GROUP BY
                    // to resolve.
                    queryBuilder.Append("ugcm.Data_Gen_Type AS MatchType, ugcm.Data_Gen_Subtype AS MatchSubType, ");
                }
                queryBuilder.Append("SUM(s.Amount) AS Spent, COUNT(*) AS Count, COUNT(DISTINCT(h.AccountId)) AS GamerCount ");
                queryBuilder.AppendFormat("FROM {0}.Telemetry_Gta5Online_SPEND_MATCH mf ", schema);
                queryBuilder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5Online_SPEND s ON s.TupleId=mf.ParentId AND s.SubmissionId=mf.SubmissionId ", schema);
                queryBuilder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=s.SubmissionId ", schema);
                // The mission join, keyed on mf.mid, is appended after the header join and before
                // AddRestrictions, so all joins sit ahead of the restriction text for this
                // platform.
                AddUGCMissionJoin(queryBuilder, "mf.mid", "*");
                AddRestrictions(queryBuilder, platform, parameters, "s", restrictions);
                if (perMatchType)
                {
                    queryBuilder.Append("GROUP BY ugcm.Data_Gen_Type, ugcm.Data_Gen_Subtype ");
                }
            }

            queryBuilder.Append(") AS AllTelemetry ");
            if (perMatchType)
            {
                queryBuilder.Append("GROUP BY MatchType, MatchSubType");
            }
            queryBuilder.Append(";");

            return queryBuilder.ToString();
        }

        /// <summary>
        /// Freemode, DM and Race cast the subtype to their own subtype enum, so the name reads like
        /// Race - X. Other types ignore the subtype, so rows differing only by subtype get the same
        /// name. Casting an integer that is not a defined member makes the enum's ToString print
        /// the number, e.g. race subtype 99 gives Race - 99.
        /// </summary>
        private string ConvertMatchTypesToString(MatchType matchType, int subTypeVal)
        {
            if (matchType == LORVIVIO.Statistics.Common.MatchType.Freemode)
            {
                MissionSubType subType = (MissionSubType)subTypeVal;
                return String.Format("{0} - {1}", matchType, subType);
            }
            else if (matchType == LORVIVIO.Statistics.Common.MatchType.DM)
            {
                DeathmatchSubType subType = (DeathmatchSubType)subTypeVal;
                return String.Format("{0} - {1}", matchType, subType);
            }
            else if (matchType == LORVIVIO.Statistics.Common.MatchType.Race)
            {
                RaceSubType subType = (RaceSubType)subTypeVal;
                return String.Format("{0} - {1}", matchType, subType);
            }
            else
            {
                return matchType.ToString();
            }
        }

        /// <summary>
        /// Mirrors ConvertMatchTypesToString but uses friendly names for both parts. For types
        /// other than Freemode, DM and Race, it falls back to the plain enum name, which is the
        /// same text as the identifier.
        /// </summary>
        private string ConvertMatchTypesToFriendlyString(MatchType matchType, int subTypeVal)
        {
            if (matchType == LORVIVIO.Statistics.Common.MatchType.Freemode)
            {
                MissionSubType subType = (MissionSubType)subTypeVal;
                return String.Format("{0} - {1}", matchType.GetFriendlyNameValue(), subType.GetFriendlyNameValue());
            }
            else if (matchType == LORVIVIO.Statistics.Common.MatchType.DM)
            {
                DeathmatchSubType subType = (DeathmatchSubType)subTypeVal;
                return String.Format("{0} - {1}", matchType.GetFriendlyNameValue(), subType.GetFriendlyNameValue());
            }
            else if (matchType == LORVIVIO.Statistics.Common.MatchType.Race)
            {
                RaceSubType subType = (RaceSubType)subTypeVal;
                return String.Format("{0} - {1}", matchType.GetFriendlyNameValue(), subType.GetFriendlyNameValue());
            }
            else
            {
                return matchType.ToString();
            }
        }

        #endregion

        #region Entertainment Stats

        /// <summary>
        /// Generates the entertainment related spending statistics
        /// </summary>
        /// <param name="conn">The VT connection to use</param>
        /// <param name="parameters">The parameters used for this report</param>
        /// <returns></returns>
        private TransactionStat GetEntertainmentStats(VerticaConnection conn, TelemetryParams parameters)
        {
            // The total covers four actions, including STRIP. The per-action breakdown omits
            // STRIP, and strip club spend is broken down by club type from its detail table
            // instead.
            TransactionStat entertainment = new TransactionStat(SpendCategory.Entertainment);

            VerticaCommand cmd = conn.CreateCommand();
            // This total query has no GROUP BY, so it returns one row, and the single Read below
            // takes it.
            cmd.CommandText = CreateGenericSpendQuery(parameters, new String[] { "TELESCOPE", "CINEMA", "PROSTITUTES", "STRIP" }, false);
            cmd.Connection = conn;
            VerticaDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default);
            if (reader.HasRows)
            {
                reader.Read();
                entertainment.Amount = reader.GetDecimal(0);
                entertainment.Count = reader.GetDecimal(1);
                entertainment.UniqueGamers = reader.GetUInt64(2);
            }

            cmd = conn.CreateCommand();
            // STRIP is absent from this list, so it gets no action-level sub-stat and is
            // represented only by the strip club type rows added next.
            cmd.CommandText = CreateGenericSpendQuery(parameters, new String[] { "TELESCOPE", "CINEMA", "PROSTITUTES" }, true);
            cmd.Connection = conn;
            reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default);
            while (reader.Read())
            {
                String action = reader.GetString(0);
                TransactionStat actionStat = new TransactionStat(reader.GetString(0), ConvertActionToString(action));
                actionStat.Amount = reader.GetDecimal(1);
                actionStat.Count = reader.GetDecimal(2);
                actionStat.UniqueGamers = reader.GetUInt64(3);
                entertainment.SubStats.Add(actionStat);
            }

            // the Strip Club is also reported over a different command, needing a new query here:
            cmd = conn.CreateCommand();
            cmd.CommandText = CreateStripClubQuery(parameters);
            cmd.Connection = conn;
            reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default);
            while (reader.Read())
            {
                // The club type is used twice: its decimal text is the sub-stat name and its value
                // is the key for the display label, e.g. type 1 is named 1 and shown as Watching
                // the Pole.
                TransactionStat actionStat = new TransactionStat(reader.GetUInt32(0).ToString(),
                    ConvertStripClubActionToString(reader.GetUInt32(0)));
                actionStat.Amount = reader.GetDecimal(1);
                actionStat.Count = reader.GetDecimal(2);
                actionStat.UniqueGamers = reader.GetUInt64(3);
                entertainment.SubStats.Add(actionStat);
            }
            return entertainment;
        }

        /// <summary>
        /// Joins strip club detail rows to their parent spend rows and the header, then groups by
        /// sc.Type per platform and again overall. No restriction list is passed, so no action
        /// filter is added.
        /// </summary>
        private string CreateStripClubQuery(TelemetryParams parameters)
        {   
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("SELECT ");
            queryBuilder.Append("Type, ");
            queryBuilder.Append("SUM(Spent) AS TotalSpent, ");
            queryBuilder.Append("SUM(Count) AS TotalCount, ");
            queryBuilder.Append("SUM(GamerCount) AS GamerCount ");
            queryBuilder.Append("FROM (");
            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    queryBuilder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = platform.PlatformToSchema();
                queryBuilder.Append("SELECT sc.Type AS Type, SUM(s.Amount) AS Spent, COUNT(*) AS Count, COUNT(DISTINCT(h.AccountId)) AS GamerCount ");
                queryBuilder.Append(String.Format("FROM {0}.Telemetry_Gta5Online_SPEND_STRIP_CLUB sc ", schema));
                queryBuilder.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5Online_SPEND s ON s.TupleId=sc.ParentId AND s.SubmissionId=sc.SubmissionId ", schema));
                queryBuilder.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=s.SubmissionId ", schema));                
                AddRestrictions(queryBuilder, platform, parameters, "s", null);
                queryBuilder.Append("GROUP BY sc.Type ");
            }
            queryBuilder.Append(") AS AllTelemetry ");
            queryBuilder.Append("GROUP BY Type;");

            return queryBuilder.ToString();
        }

        /// <summary>
        /// Only types 0, 1 and 2 have labels, and any other value shows as Unknown. The sub-stat
        /// name keeps the number, so separate unknown types stay as separate entries.
        /// </summary>
        private string ConvertStripClubActionToString(uint action)
        {
            switch (action)
            {
                case 0:
                    return "Lap Dance";
                case 1:
                    return "Watching the Pole";
                case 2:
                    return "Drinking at Bar";
                default:
                    return "Unknown";
            }
        }
        
        #endregion Entertainment Stats
        
        #region Penalty Stats

        /// <summary>
        /// Generates the penalty related spending statistics
        /// </summary>
        /// <param name="conn">The VT connection to use</param>
        /// <param name="parameters">The parameters used for this report</param>
        /// <returns></returns>
        private TransactionStat GetPenaltyStats(VerticaConnection conn, TelemetryParams parameters)
        {
            TransactionStat penalty = new TransactionStat(SpendCategory.Penalty);

            // These four actions make up the penalty total, and each gets its own sub-stat
            // labelled by ConvertActionToString, e.g. CASH_DROP shows as Penalty for Dying.
            String[] penaltyActions = new String[] { "MUGGED", "CASH_DROP", "HEALTH", "ARREST_BAIL" };

            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = CreateGenericSpendQuery(parameters, penaltyActions, false);
            cmd.Connection = conn;
            VerticaDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow);
            if (reader.HasRows)
            {
                reader.Read();
                penalty.Amount = reader.GetDecimal(0);
                penalty.Count = reader.GetDecimal(1);
                penalty.UniqueGamers = reader.GetUInt64(2);
            }

            cmd = conn.CreateCommand();
            cmd.CommandText = CreateGenericSpendQuery(parameters, penaltyActions, true);
            cmd.Connection = conn;
            reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default);
            while (reader.Read())
            {
                String action = reader.GetString(0);
                TransactionStat actionStat = new TransactionStat(reader.GetString(0), ConvertActionToString(action));
                actionStat.Amount = reader.GetDecimal(1);
                actionStat.Count = reader.GetDecimal(2);
                actionStat.UniqueGamers = reader.GetUInt64(3);
                penalty.SubStats.Add(actionStat);
            }
            return penalty;
        }
        #endregion Penalty Stats

        #region Charge Stats

        /// <summary>
        /// Generates the charge related spending statistics
        /// </summary>
        /// <param name="conn">The VT connection to use</param>
        /// <param name="parameters">The parameters used for this report</param>
        /// <returns></returns>
        private TransactionStat GetChargeStats(VerticaConnection conn, TelemetryParams parameters)
        {
            TransactionStat charges = new TransactionStat(SpendCategory.Charge);

            // These five actions make up the charge total. The same array drives both queries, so
            // the sub-stats cover exactly the actions that form the total.
            String[] chargeActions = new String[] { "WAGE", "UTILITY_BILL", "CAR_WASH", "VEHICLE_INSURANCE", "PHONE_CALL" };

            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = CreateGenericSpendQuery(parameters, chargeActions, false);
            cmd.Connection = conn;
            VerticaDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow);
            if (reader.HasRows)
            {
                reader.Read();
                charges.Amount = reader.GetDecimal(0);
                charges.Count = reader.GetDecimal(1);
                charges.UniqueGamers = reader.GetUInt64(2);
            }

            cmd = conn.CreateCommand();
            cmd.CommandText = CreateGenericSpendQuery(parameters, chargeActions, true);
            cmd.Connection = conn;
            reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default);
            while (reader.Read())
            {
                String action = reader.GetString(0);
                TransactionStat actionStat = new TransactionStat(reader.GetString(0), ConvertActionToString(action));
                actionStat.Amount = reader.GetDecimal(1);
                actionStat.Count = reader.GetDecimal(2);
                actionStat.UniqueGamers = reader.GetUInt64(3);
                charges.SubStats.Add(actionStat);
            }
            return charges;
        }

        #endregion Charge Stats

        #region Debug and Betting Stats

        /// <summary>
        /// Generates the debug and betting spending statistics
        /// </summary>
        /// <param name="conn">The VT connection to use</param>
        /// <param name="parameters">The parameters used for this report</param>
        /// <returns></returns>
        private IEnumerable<TransactionStat> GetDebugAndBettingStats(VerticaConnection conn, TelemetryParams parameters)
        {
            // we need to capture a couple of other spend actions that we aren't interested in accessing
            // via any special form of sub-stat.. so we just query the sum for those actions here:
            String[] actions = new String[] { "DEBUG", "MATCH_BET" };
            // Only the grouped query is run, so each action becomes its own top-level stat with no
            // sub-stats. No separate combined total is produced.
            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = CreateGenericSpendQuery(parameters, actions, true);
            cmd.Connection = conn;
            VerticaDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.Default);
            while (dr.Read())
            {
                String action = dr.GetString(0);
                // Only DEBUG maps to the Debug category. Any other returned action becomes
                // MatchBetting, which with this action list means MATCH_BET.
                SpendCategory category = (action == "DEBUG") ? SpendCategory.Debug : SpendCategory.MatchBetting;
                TransactionStat stat = new TransactionStat(category);
                stat.Amount = dr.GetDecimal(1);
                stat.Count = dr.GetDecimal(2);
                stat.UniqueGamers = dr.GetUInt64(3);
                // An action with no matching rows yields no stat at all, unlike the other
                // categories, which always add one entry.
                yield return stat;
            }
        }
        #endregion Debug and Betting Stats

        #region Cash Gift Stats

        /// <summary>
        /// Generates the cash gift related spending statistics
        /// </summary>
        /// <param name="conn">The VT connection to use</param>
        /// <param name="parameters">The parameters used for this report</param>
        /// <returns></returns>
        private TransactionStat GetCashGiftStats(VerticaConnection conn, TelemetryParams parameters)
        {
            // The total comes from the GIVE and GIVE_JOB tables combined per platform. Each table
            // is then queried on its own to produce the two sub-stats.
            TransactionStat give = new TransactionStat(SpendCategory.CashGift);

            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = CreateGiveJoinedQuery(parameters);
            cmd.Connection = conn;
            VerticaDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow);
            if (reader.HasRows)
            {
                reader.Read();
                give.Amount = reader.GetDecimal(0);
                give.Count = reader.GetDecimal(1);
                give.UniqueGamers = reader.GetUInt64(2);
            }

            cmd = conn.CreateCommand();
            cmd.CommandText = CreateGiveQuery(parameters, "GIVE");
            cmd.Connection = conn;
            reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default);
            // The aggregate query returns one row even when no gifts match, so Read succeeds and
            // this sub-stat is added with 0 amount, 0 count and 0 gamers in that case.
            if (reader.Read())
            {
                TransactionStat subStat = new TransactionStat("GIVE", "Gifted Cash");
                subStat.Amount = reader.GetDecimal(0);
                // The count column is read with GetUInt64 and assigned to Count, which the other
                // categories fill from GetDecimal.
                subStat.Count = reader.GetUInt64(1);
                subStat.UniqueGamers = reader.GetUInt64(2);
                give.SubStats.Add(subStat);
            }

            cmd = conn.CreateCommand();
            cmd.CommandText = CreateGiveQuery(parameters, "GIVE_JOB");
            cmd.Connection = conn;
            reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default);
            if (reader.Read())
            {
                TransactionStat subStat = new TransactionStat("GIVE_JOB", "Gifted Cash (from Jobs)");
                subStat.Amount = reader.GetDecimal(0);
                subStat.Count = reader.GetUInt64(1);
                subStat.UniqueGamers = reader.GetUInt64(2);
                give.SubStats.Add(subStat);
            }

            return give;
        }

        /// <summary>
        /// Each platform subquery unions amount and account rows from both gift tables before
        /// counting, so an account using both is counted once per platform. For example, 100 given
        /// through GIVE and 40 through GIVE_JOB by one account gives a total of 140, 2 and 1 gamer.
        /// The sub-stats then show 100, 1, 1 and 40, 1, 1, whose gamer counts sum to 2.
        /// </summary>
        private string CreateGiveJoinedQuery(TelemetryParams parameters)
        {
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.AppendFormat("SELECT ");
            queryBuilder.AppendFormat("IFNULL(SUM(TotalAmount), 0) AS TotalAmount, ");
            queryBuilder.AppendFormat("SUM(TotalCount) AS TotalCount, ");
            queryBuilder.AppendFormat("SUM(NumGamers) AS NumGamers ");
            queryBuilder.AppendFormat("FROM (");

            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    queryBuilder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = platform.PlatformToSchema();
                queryBuilder.Append("SELECT ");
                queryBuilder.Append("SUM(Amount) AS TotalAmount, ");
                queryBuilder.Append("COUNT(*) AS TotalCount, ");
                queryBuilder.Append("COUNT(DISTINCT AccountId) AS NumGamers ");
                queryBuilder.Append("FROM ( ");
                queryBuilder.Append("SELECT g.Amount, h.AccountId ");
                queryBuilder.AppendFormat("FROM {0}.Telemetry_Gta5Online_GIVE g ", schema);
                queryBuilder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=g.SubmissionId ", schema);
                // The gift rows are filtered through the alias g rather than s, because no spend
                // table is joined in this query.
                AddRestrictions(queryBuilder, platform, parameters, "g", null);
                queryBuilder.Append("UNION ALL ");

                queryBuilder.Append("SELECT g.Amount, h.AccountId ");
                queryBuilder.AppendFormat("FROM {0}.Telemetry_Gta5Online_GIVE_JOB g ", schema);
                queryBuilder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=g.SubmissionId ", schema);
                AddRestrictions(queryBuilder, platform, parameters, "g", null);

                queryBuilder.Append(") AS PerPlatformStats ");
            }
            queryBuilder.Append(") AS AllStats;");

            return queryBuilder.ToString();
        }

        /// <summary>
        /// tableName is appended to the table prefix, so GIVE and GIVE_JOB select the two gift
        /// tables. Each produces its own sum, count and distinct gamer count with the same outer
        /// aggregation as the combined query.
        /// </summary>
        private string CreateGiveQuery(TelemetryParams parameters, String tableName)
        {
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.AppendFormat("SELECT ");
            queryBuilder.AppendFormat("IFNULL(SUM(TotalAmount), 0) AS TotalAmount, ");            
            queryBuilder.AppendFormat("SUM(TotalCount) AS TotalCount, ");
            queryBuilder.AppendFormat("SUM(NumGamers) AS NumGamers ");
            queryBuilder.AppendFormat("FROM (");
            
            bool first = true;
            foreach (TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    queryBuilder.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string schema = platform.PlatformToSchema();
                queryBuilder.Append("SELECT ");
                queryBuilder.Append("SUM(Amount) AS TotalAmount, ");
                queryBuilder.Append("COUNT(*) AS TotalCount, ");
                queryBuilder.Append("COUNT(DISTINCT h.AccountId) AS NumGamers ");
                // tableName goes into the SQL text as part of the table name. GetCashGiftStats
                // passes only the fixed values GIVE and GIVE_JOB.
                queryBuilder.AppendFormat("FROM {0}.Telemetry_Gta5Online_{1} g ", schema, tableName);
                queryBuilder.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=g.SubmissionId ", schema);
                AddRestrictions(queryBuilder, platform, parameters, "g", null);
            }
            queryBuilder.Append(") AS AllStats;");

            return queryBuilder.ToString();
        }
        #endregion Cash Gift Stats
    }
}
