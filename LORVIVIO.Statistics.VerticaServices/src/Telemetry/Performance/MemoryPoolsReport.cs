/*
 * Runs one Vertica SQL query that groups debug memory-pool peak values (mpp.p) by pool identifier
 * mpp.n and mission identifier mp.m. For each pair it returns the sample count and the minimum,
 * average and maximum peak. Rows are filtered by build version and by a hash of the build
 * configuration. Each result row is copied by column position into a MemoryPoolStat.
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
    /// Implements the functionality used to generate a report about the asset pools used the
    /// by the game.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class MemoryPoolsReport :
        VerticaReportBase<List<MemoryPoolStat>, PerformanceParams>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryPoolsReport"/> class.
        /// </summary>
        public MemoryPoolsReport()
            :
            base(ReportNames.MemoryPoolsReport)
        {
        }

        /// <summary>
        /// Generate the report and return the resulting object
        /// containing all of the data.
        /// </summary>
        protected override List<MemoryPoolStat> Generate(VerticaConnection conn,
            PerformanceParams parameters)
        {
            // mp.build is compared with this hash of the BuildConfig string. Rows only match when
            // they store the same 32-bit hash.
            UInt32 buildConfigHash = StringHashUtil.atStringHash(parameters.BuildConfig.ToString(), 0);
            String schema = Conversion.PlatformToSchema(parameters.Platform);
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append("SELECT ");
            // n and m are read back as 64-bit integers and converted to decimal text. PoolName and
            // MissionName therefore hold numbers written as strings.
            sqlQuery.Append("     mpp.n AS PoolName, ");
            sqlQuery.Append("     mp.m AS MissionName, ");
            sqlQuery.Append("     COUNT(mpp.SubmissionId) AS SampleSize, ");
            sqlQuery.Append("     MIN(mpp.p) AS MinPeak, ");
            sqlQuery.Append("     AVG(mpp.p) AS AvgPeak, ");
            sqlQuery.Append("     MAX(mpp.p) AS MaxPeak ");
            sqlQuery.Append(String.Format("FROM {0}.Telemetry_Gta5Debug_MEMORY_POOL_POOLS mpp ", schema));
            // Pool rows link to their parent memory-pool row through ParentId = TupleId within the
            // same SubmissionId.
            sqlQuery.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5Debug_MEMORY_POOL mp on mp.TupleId=mpp.ParentId AND mp.SubmissionId=mpp.SubmissionId ", schema));
            sqlQuery.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=mp.SubmissionId ", schema));
            // Rows where n or m is 0 are excluded. This query has no level, resolution or
            // automated-test filter.
            sqlQuery.Append(String.Format("WHERE mpp.n != 0 AND mp.m != 0 AND h.ver={0} AND mp.build={1} ",
                parameters.Build,
                buildConfigHash));
            // One result row for each distinct pair of pool and mission.
            sqlQuery.Append("GROUP BY mpp.n, mp.m;");

            VerticaCommand command = conn.CreateCommand();
            command.CommandText = sqlQuery.ToString();
            command.Connection = conn;

            List<MemoryPoolStat> results = new List<MemoryPoolStat>();
            VerticaDataReader dr = command.ExecuteReader(CommandBehavior.Default);
            while (dr.Read())
            {
                int i = 0;
                MemoryPoolStat stat = new MemoryPoolStat();
                // Reads columns by position, in the order of the SELECT. Min and max are read as
                // unsigned 32-bit values, the average as a double.
                stat.PoolName = dr.GetInt64(i++).ToString();
                stat.MissionName = dr.GetInt64(i++).ToString();
                stat.NumSamples = dr.GetInt32(i++);
                stat.MinPeak = dr.GetUInt32(i++);
                stat.AvgPeak = dr.GetDouble(i++);
                stat.MaxPeak = dr.GetUInt32(i++);
                results.Add(stat);
            }
            return (results);
        }
    } // MemoryPoolsReport
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Performance
