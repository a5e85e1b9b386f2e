/*
 * Builds the freemode expenditure report in two phases. First it groups each vehicle's numeric
 * identifier under its parsed category and collects the shop hashes. It sends both, with the
 * default parameters, to the Vertica expenditure report and receives TransactionStat rows. Then it
 * loads shop items, properties, vehicles and weapons into hash-keyed dictionaries. It walks each
 * row and its SubStats tree recursively, copying names from the matching asset onto the row in
 * place. A hash with no match keeps the names the query returned and, apart from one hard-coded
 * weapon value, is logged as a warning.
 */
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Repository;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Online
{

    /// <summary>
    /// Stats report for freemode expenditure.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class VerticaMPExpenditureReport : VerticaTelemetryReportBase<List<TransactionStat>>
    {
        #region Constants

        /// <summary>
        /// The name of this report.
        /// </summary>
        private const string c_name = "VerticaMPExpenditure";

        #endregion // Constants

        #region Constructor(s)

        /// <summary>
        /// Constructor. Defines the name of this report.
        /// </summary>
        public VerticaMPExpenditureReport()
            : base(c_name)
        {
        }

        #endregion // Constructor(s)

        #region VerticaTelemetryReportBase Methods

        /// <summary>
        /// Runs this report.
        /// </summary>
        /// <param name="locator">
        /// Repository locator.
        /// </param>
        /// <param name="log">
        /// Log object used to log any errors.
        /// </param>
        /// <param name="server">
        /// Report server instance guaranteed to be a Vertica server.
        /// </param>
        /// <returns>
        /// The report results.
        /// </returns>
        protected override List<TransactionStat> Generate(IRepositoryLocator locator, LORVIVIO.Base.Logging.ILog log, IServer server)
        {
            // Get the vehicle info for all the different vehicle types
            IList<Vehicle> vehicles = locator.CreateCriteria<Vehicle>().List<Vehicle>();
            // Maps each category to its vehicles' hashes. Unlike the lookups in ResolveHashes,
            // these lists are not deduplicated, so two vehicles with the same identifier add the
            // hash twice.
            IDictionary<VehicleCategory, IList<UInt32>> vehicleLookup = new Dictionary<VehicleCategory, IList<UInt32>>();
            VehicleCategory category;
            UInt32 hashcode;
            foreach (Vehicle v in vehicles)
            {
                // This parse is case-sensitive. A vehicle whose Category text names no
                // VehicleCategory, such as "Foo", is filed under VehicleCategory.None rather than
                // skipped.
                if (!Enum.TryParse<VehicleCategory>(v.Category, out category))
                {
                    category = VehicleCategory.None;
                }
                
                // The key is created before the identifier is checked, so a category whose
                // vehicles all have non-numeric identifiers still appears, with an empty list.
                if (!vehicleLookup.ContainsKey(category))
                {
                    vehicleLookup[category] = new List<UInt32>();
                }

                // The identifier must be decimal text in the range 0 to 4294967295; "abc" or "-1"
                // fails, and that vehicle adds no hash.
                if (UInt32.TryParse(v.Identifier, out hashcode))
                {
                    vehicleLookup[category].Add(hashcode);
                }
            }

            // Get the shop info that describes what is a valid shop vs a website transaction
            IGameAssetRepository<Shop> shopRepo = (IGameAssetRepository<Shop>)locator.GetRepository<Shop>();
            // Only this lookup's keys are used: they become the ShopHashes list sent with the
            // query.
            IDictionary<UInt32, Shop> shopItemLookup = shopRepo.CreateAssetLookup();
            
            // Set the report params
            MPExpenditureParams parameters = new MPExpenditureParams();
            parameters.VehicleLookup = vehicleLookup;
            parameters.ShopHashes = shopItemLookup.Keys.ToList<UInt32>();
            SetDefaultParams(locator, parameters);
            
            // Run the expenditure report
            List<TransactionStat> results;
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // The cast requires a List<TransactionStat>; any other type throws
                // InvalidCastException. The client is disposed before the repository lookups in
                // ResolveHashes begin.
                results = (List<TransactionStat>)client.RunReport(ReportNames.MPExpenditureReport, parameters);
            }

            // Update the hash codes in the results with proper names and friendly names
            ResolveHashes(locator, log, results);
            return results;
        }

        /// <summary>
        /// Loads the four asset tables once per run and reuses them for every row and sub-row.
        /// </summary>
        private void ResolveHashes(IRepositoryLocator locator, ILog log, List<TransactionStat> stats)
        {
            // Get the repositories
            IGameAssetRepository<ShopItem> shopItemRepo = (IGameAssetRepository<ShopItem>)locator.GetRepository<ShopItem>();
            IGameAssetRepository<Property> propertyRepo = (IGameAssetRepository<Property>)locator.GetRepository<Property>();

            // Get the vehicles and weapons
            IList<Vehicle> vehicles = locator.CreateCriteria<Vehicle>().List<Vehicle>();
            IList<Weapon> weapons = locator.CreateCriteria<Weapon>().List<Weapon>();
            
            // Get the asset lookups
            IDictionary<UInt32, ShopItem> shopItemLookup = shopItemRepo.CreateAssetLookup();
            // Shop items and properties use the repository's own lookup, while vehicles and
            // weapons are keyed below from their string identifiers.
            IDictionary<UInt32, Property> propertyLookup = propertyRepo.CreateAssetLookup();
            // As with the TryParse in Generate, a non-numeric identifier is skipped. Only the
            // first row with a given hash is kept.
            IDictionary<UInt32, Vehicle> vehicleLookup = CreateHashLookup(vehicles, item => item.Identifier);
            IDictionary<UInt32, Weapon> weaponLookup = CreateHashLookup(weapons, item => item.Identifier);

            // Only top-level rows are visited here; the overload below descends into SubStats
            // itself.
            foreach (TransactionStat stat in stats)
            {
                ResolveHashes(stat, log, shopItemLookup, propertyLookup, vehicleLookup, weaponLookup);
            }
        }

        /// <summary>
        /// At most one branch applies to a row, chosen by HashType. Any other type leaves the names
        /// untouched, but that row's SubStats are still resolved.
        /// </summary>
        private void ResolveHashes(TransactionStat stat, ILog log, IDictionary<UInt32, ShopItem> shopItemLookup, 
            IDictionary<UInt32, Property> propertyLookup, IDictionary<UInt32, Vehicle> vehicleLookup, IDictionary<UInt32, Weapon> weaponLookup)
        {
            if (stat.HashType == TransactionStat.TransactionHashType.ShopItem)
            {
                ShopItem shopItem;
                // On a hit, both Name and FriendlyName are overwritten; on a miss, they keep what
                // the query returned.
                if (shopItemLookup.TryGetValue(stat.Hash, out shopItem))
                {
                    stat.Name = shopItem.Name;
                    stat.FriendlyName = shopItem.FriendlyName;
                }
                else
                {
                    log.Warning("Unknown shop item hash encountered in data returned from Vertica. Hash: {0}", stat.Hash);
                }
            }
            else if (stat.HashType == TransactionStat.TransactionHashType.Vehicle)
            {
                Vehicle vehicle;
                if (vehicleLookup.TryGetValue(stat.Hash, out vehicle))
                {
                    stat.Name = vehicle.Name;
                    stat.FriendlyName = vehicle.FriendlyName;
                }
                else
                {
                    log.Warning("Unknown vehicle hash encountered in data returned from Vertica. Hash: {0}", stat.Hash);
                }
            }
            else if (stat.HashType == TransactionStat.TransactionHashType.Property)
            {
                Property property;
                if (propertyLookup.TryGetValue(stat.Hash, out property))
                {
                    stat.Name = property.Name;
                    // Both fields take the property's Name.
                    stat.FriendlyName = property.Name;
                }
                else
                {
                    log.Warning("Unknown property hash encountered in data returned from Vertica. Hash: {0}", stat.Hash);
                }
            }
            else if (stat.HashType == TransactionStat.TransactionHashType.Weapon)
            {
                Weapon weapon;
                if (weaponLookup.TryGetValue(stat.Hash, out weapon))
                {
                    stat.Name = weapon.Name;
                    stat.FriendlyName = weapon.FriendlyName;
                }
                else
                {
                    // A weapon hash missing from the weapon table gets hard-coded names for this
                    // single value only; every other missing weapon hash is logged as unknown.
                    if (stat.Hash == 701173564)
                    {
                        stat.Name = "PROP_ARMOUR_PICKUP";
                        stat.FriendlyName = "Armor";
                    }
                    else
                    {
                        log.Warning("Unknown weapon hash encountered in data returned from Vertica. Hash: {0}", stat.Hash);
                    }
                }
            }
            
            // Recursion runs after the row itself is resolved and follows the SubStats tree to its
            // full depth, passing the same lookups down so nothing is reloaded.
            foreach (TransactionStat subStat in stat.SubStats)
            {
                ResolveHashes(subStat, log, shopItemLookup, propertyLookup, vehicleLookup, weaponLookup);
            }
        }

        /// <summary>
        /// Builds a lookup keyed by the parsed identifier, skipping unparsable and duplicate ones.
        /// </summary>
        private static IDictionary<UInt32, T> CreateHashLookup<T>(IEnumerable<T> items, Func<T, string> identifier)
        {
            IDictionary<UInt32, T> lookup = new Dictionary<UInt32, T>();
            UInt32 hashcode;
            foreach (T item in items)
            {
                // The indexer would overwrite an earlier entry, so the ContainsKey test is what
                // keeps the first one. For example, two weapons with identifier "42" leave the
                // earlier one under key 42.
                if (UInt32.TryParse(identifier(item), out hashcode) && !lookup.ContainsKey(hashcode))
                {
                    lookup[hashcode] = item;
                }
            }
            return lookup;
        }

        #endregion // VerticaTelemetryReportBase Methods
    }
} // LORVIVIO.Statistics.Server.Report.Telemetry.Online
