/*
 * Runs one Vertica SQL query that groups debug memory-skeleton rows by mission identifier ms.m.
 * For each mission it returns the sample count and the minimum, average and maximum of five
 * measures: ms.v, ms.p, ms.o, ms.b and ms.t, which the query names vehicles, peds, objects,
 * buildings and total. Rows are restricted by build version and by a hash of the build
 * configuration, and rows with m equal to 0 are skipped. Generate builds the SQL text, executes it
 * and copies each row by column index into a MemorySkeletonStat. The reads follow the SELECT's
 * triplet layout exactly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Text;
using LORVIVIO.ManagedRage;
using LORVIVIO.Statistics.Common.Model.Telemetry.Performance;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.VerticaServices.Util;
using Vertica.Data.VerticaClient;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Performance
{
    /// <summary>
    /// Implements the functionality used to generate a report about the asset skeletons used the
    /// by the game.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class MemorySkeletonsReport :
        VerticaReportBase<List<MemorySkeletonStat>, PerformanceParams>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MemorySkeletonsReport"/> class.
        /// </summary>
        public MemorySkeletonsReport()
            :
            base(ReportNames.MemorySkeletonsReport)
        {
        }

        /// <summary>
        /// Generate the report and return the resulting object
        /// containing all of the data.
        /// </summary>
        protected override List<MemorySkeletonStat> Generate(VerticaConnection conn,
            PerformanceParams parameters)
        {
            // ms.build is compared with this hash of the BuildConfig string. Only rows that store
            // the same 32-bit hash are included.
            UInt32 buildConfigHash = StringHashUtil.atStringHash(parameters.BuildConfig.ToString(), 0);
            String schema = Conversion.PlatformToSchema(parameters.Platform);
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append("SELECT ");
            // Column 0 is the mission and column 1 the count. After that come five triplets of
            // min, avg and max.
            sqlQuery.Append("     ms.m AS MissionName, ");
            sqlQuery.Append("     COUNT(ms.SubmissionId) AS SampleSize, ");
            sqlQuery.Append("     MIN(ms.v) AS MinVehicles, ");
            sqlQuery.Append("     AVG(ms.v) AS AvgVehicles, ");
            sqlQuery.Append("     MAX(ms.v) AS MaxVehicles, ");
            sqlQuery.Append("     MIN(ms.p) AS MinPeds, ");
            sqlQuery.Append("     AVG(ms.p) AS AvgPeds, ");
            sqlQuery.Append("     MAX(ms.p) AS MaxPeds, ");
            sqlQuery.Append("     MIN(ms.o) AS MinObjects, ");
            sqlQuery.Append("     AVG(ms.o) AS AvgObjects, ");
            sqlQuery.Append("     MAX(ms.o) AS MaxObjects, ");
            sqlQuery.Append("     MIN(ms.b) AS MinBuildings, ");
            sqlQuery.Append("     AVG(ms.b) AS AvgBuildings, ");
            sqlQuery.Append("     MAX(ms.b) AS MaxBuildings, ");
            sqlQuery.Append("     MIN(ms.t) AS MinTotal, ");
            sqlQuery.Append("     AVG(ms.t) AS AvgTotal, ");
            sqlQuery.Append("     MAX(ms.t) AS MaxTotal ");
            sqlQuery.Append(String.Format("FROM {0}.Telemetry_Gta5Debug_MEMORY_SKELETON ms ", schema));
            sqlQuery.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=ms.SubmissionId ", schema));
            // Rows with m equal to 0 are dropped, so no group has a mission value of 0. Level and
            // automated-test number are not filtered here.
            sqlQuery.Append(String.Format("WHERE ms.m != 0 AND h.ver={0} AND ms.build={1} ",
                parameters.Build,
                buildConfigHash));
            // One result row per distinct nonzero mission.
            sqlQuery.Append("GROUP BY ms.m;");

            VerticaCommand command = conn.CreateCommand();
            command.CommandText = sqlQuery.ToString();
            command.Connection = conn;

            List<MemorySkeletonStat> results = new List<MemorySkeletonStat>();
            VerticaDataReader dr = command.ExecuteReader(CommandBehavior.Default);
            // When no row passes the filter, an empty list is returned.
            while (dr.Read())
            {
                int i = 0;
                MemorySkeletonStat stat = new MemorySkeletonStat();
                // The mission identifier is read as a 64-bit integer and stored as its decimal
                // text.
                stat.MissionName = dr.GetInt64(i++).ToString();
                stat.NumSamples = dr.GetInt32(i++);
                // Each triplet is read as min by GetUInt32, avg by GetDouble and max by GetUInt32.
                // Vehicles sit at indexes 2–4, peds at 5–7, objects at 8–10, buildings at 11–13
                // and total at 14–16. The properties end in Peak although the query columns do
                // not.
                stat.MinVehiclesPeak = dr.GetUInt32(i++);
                stat.AvgVehiclesPeak = dr.GetDouble(i++);
                stat.MaxVehiclesPeak = dr.GetUInt32(i++);
                stat.MinPedsPeak = dr.GetUInt32(i++);
                stat.AvgPedsPeak = dr.GetDouble(i++);
                stat.MaxPedsPeak = dr.GetUInt32(i++);
                stat.MinObjectsPeak = dr.GetUInt32(i++);
                stat.AvgObjectsPeak = dr.GetDouble(i++);
                stat.MaxObjectsPeak = dr.GetUInt32(i++);
                stat.MinBuildingsPeak = dr.GetUInt32(i++);
                stat.AvgBuildingsPeak = dr.GetDouble(i++);
                stat.MaxBuildingsPeak = dr.GetUInt32(i++);
                stat.MinTotalPeak = dr.GetUInt32(i++);
                stat.AvgTotalPeak = dr.GetDouble(i++);
                stat.MaxTotalPeak = dr.GetUInt32(i++);
                results.Add(stat);
            }
            return (results);
        }
    } // MemorySkeletonsReport
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Performance
