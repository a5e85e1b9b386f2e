using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.DataAccess;
using ReportParams = LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats
{

    /// <summary>
    /// Generates a report of how far and how often each vehicle category and each vehicle has been driven.
    /// </summary>
    [Export(typeof(LORVIVIO.Statistics.Common.Vertica.Report.IVerticaReport))]
    internal class VehicleDistanceDrivenReport : PlayerStatsReportBase<List<VehicleCategoryUsageStat>, VehicleTelemetryParams>
    {
        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="VehicleDistanceDrivenReport"/> class.
        /// </summary>
        public VehicleDistanceDrivenReport()
            : base(ReportNames.VehicleDistanceDrivenReport)
        {
        }
        #endregion // Constructor(s)

        #region Report Methods
        /// <summary>
        /// Retrieves the report data through the given session, selecting it with the given parameters.
        /// </summary>
        /// <param name="session">
        /// Session used to run the queries.
        /// </param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected override List<VehicleCategoryUsageStat> Generate(ISession session, VehicleTelemetryParams parameters)
        {
            // Get the vehicle group summary stats.
            var results = session.RetrieveAll<VehicleCategoryUsageStat>(
                new StringQuery(CreateQuery(parameters, false))).ToList();

            // ToDictionary throws if two summary rows share a category, so the outer GROUP BY must
            // yield one row per category.
            IDictionary<VehicleCategory, VehicleCategoryUsageStat> stats = results.ToDictionary(item => item.Category);

            // Get the per-vehicle stats and bucket them into each category group.
            IEnumerable<VehicleUsageStat> perVehicleStats = session.RetrieveAll<VehicleUsageStat>(
                new StringQuery(CreateQuery(parameters, true)));

            // Each per-vehicle row is attached to the summary entry of its category, so the
            // summary query must have run first.
            foreach (VehicleUsageStat stat in perVehicleStats)
            {
                // Both queries read only the vehicles listed in Vehicles, so every hash is a key.
                VehicleCategory category = parameters.Vehicles[stat.Hash];
                // Throws if the category has no summary row; vehicles that fell into the 'Unknown'
                // bucket in SQL only have a matching entry if a category parses from that label.
                VehicleCategoryUsageStat group = stats[category];

                group.PerVehicleStats.Add(stat);
            }

            return (results);
        }
        #endregion // Report Methods

        #region Helper Methods
        /// <summary>
        /// Creates the query string necessary to extract the report data. This depends on the method
        /// given. If the flag is set to true, this creates a report that retrieves the distance
        /// driven of each vehicle. If it's false it'll retrieve the distance driven of
        /// each category group.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="perVehicle"></param>
        /// <returns></returns>
        private string CreateQuery(ReportParams.VehicleTelemetryParams parameters, bool perVehicle)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("SELECT ");

            // The first column differs by mode: per-vehicle rows are keyed by hash, summary rows
            // by category.
            if (perVehicle)
            {
                sql.Append("VehicleHash AS Hash, ");
            }
            else
            {
                sql.AppendFormat("VehicleCategory AS Category, ");
            }

            sql.AppendFormat("SUM(DistanceDriven) AS DistanceDriven, ");
            sql.AppendFormat("SUM(TimesDriven) AS TimesDriven, ");
            // Unique gamers are summed across platforms, so an account seen on two platforms
            // counts twice.
            sql.AppendFormat("SUM(UniqueGamers) AS UniqueGamers ");
            sql.AppendFormat("FROM (");

            bool first = true;
            foreach (LORVIVIO.TELLAVO.TELLAVOPlatform platform in parameters.Platforms.Where(item => this.ShouldQueryPlatform(item, parameters.GamerHandlePlatformPairs)))
            {
                if (!first)
                {
                    sql.Append("UNION ALL ");
                }
                else
                {
                    first = false;
                }

                string platformSchema = Util.Conversion.PlatformToSchema(platform);

                sql.Append("SELECT ");

                if (perVehicle)
                {
                    sql.Append("d.name AS VehicleHash, ");
                }
                else
                {
                    // Categories are mapped in SQL from the Vehicles dictionary, one WHEN per
                    // category listing all its hashes; for example, three hashes in one category
                    // give "WHEN d.name IN (h1, h2, h3) THEN 'Category'".
                    sql.Append("CASE ");
                    var groups = parameters.Vehicles.GroupBy(item => item.Value, item => item.Key);
                    foreach (var grouping in groups)
                    {
                        // Hashes are inserted unquoted, so they must render as literals that
                        // compare with d.name.
                        sql.AppendFormat("WHEN d.name IN ({0}) THEN '{1}' ",
                            String.Join(", ", grouping), grouping.Key);
                    }
                    // Names not listed in Vehicles are left out by the restriction below, so no
                    // row reaches 'Unknown', which is not a category.
                    sql.Append("ELSE 'Unknown' ");
                    sql.Append("END AS VehicleCategory, ");
                }

                sql.Append("SUM(d.dist) AS DistanceDriven, ");
                sql.Append("COUNT(d.SubmissionId) AS TimesDriven, ");
                sql.Append("COUNT(DISTINCT(h.AccountId)) AS UniqueGamers ");
                sql.AppendFormat("FROM {0}.Telemetry_Gta5_VEHICLE_DIST_DRIVEN d ", platformSchema);
                sql.AppendFormat("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=d.SubmissionId ",
                    platformSchema);
                AddRestrictions(sql, platform, parameters, "d", parameters.Vehicles.Any() ?
                    new[] { String.Format("d.name IN ({0})", String.Join(", ", parameters.Vehicles.Keys)) } : null);
                // Grouping uses the output alias, so the per-platform rows collapse to one per
                // hash or category before the union.
                sql.AppendFormat("GROUP BY {0} ", perVehicle ? "VehicleHash" : "VehicleCategory");
            }

            sql.Append(") AS AllStats ");
            sql.AppendFormat("GROUP BY {0};", perVehicle ? "VehicleHash" : "VehicleCategory"); // Ends Query
            return (sql.ToString());
        }
        #endregion // Helper Methods
    }

} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.PlayerStats namespace
