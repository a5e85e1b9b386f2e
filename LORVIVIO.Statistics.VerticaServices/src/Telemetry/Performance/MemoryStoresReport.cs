/*
 * Builds and runs one aggregate query over memory-store samples for a single platform, build
 * version and build configuration, returning one MemoryStoreStat per distinct store name. The
 * platform selects the schema, the configuration is hashed and written into the SQL as a literal,
 * and the version is bound as @ver. Rows are read back by position, so the SELECT column order and
 * the reader calls below must stay in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Vertica.Data.VerticaClient;
using System.Data.Common;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Model.Telemetry.Performance;
using LORVIVIO.ManagedRage;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Configuration;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.VerticaServices.Util;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Performance
{
    /// <summary>
    /// The MEF export makes this report discoverable as an IVerticaReport, under the name given to
    /// the base constructor.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class MemoryStoresReport : VerticaReportBase<List<MemoryStoreStat>, PerformanceParams>
    {
        public MemoryStoresReport()
            : base(ReportNames.MemoryStoresReport)
        {
        }

        protected override List<MemoryStoreStat> Generate(VerticaConnection conn, PerformanceParams parameters)
        {
            // The configuration's string form is hashed with seed 0 and matched against ms.build.
            uint buildconfig = StringHashUtil.atStringHash(parameters.BuildConfig.ToString(), 0);
            string schema =  Conversion.PlatformToSchema(parameters.Platform);

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("     mss.name AS StoreName, ");
            sb.Append("     COUNT(mss.SubmissionId) AS SampleSize, ");
            sb.Append("     MIN(mss.peak) AS MinPeak, AVG(mss.peak) AS AvgPeak, MAX(mss.peak) AS MaxPeak, ");
            sb.Append("     MIN(mss.used) AS MinUsed, AVG(mss.used) AS AvgUsed, MAX(mss.used) AS MaxUsed, ");
            sb.Append("     MIN(mss.free) AS MinFree, AVG(mss.free) AS AvgFree, MAX(mss.free) AS MaxFree ");
            sb.Append(String.Format("FROM {0}.Telemetry_Gta5Debug_MEMORY_STORE_STORE mss ", schema));
            // Both TupleId/ParentId and SubmissionId must match, tying each store row to its own
            // parent in the same submission.
            sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5Debug_MEMORY_STORE ms on ms.TupleId=mss.ParentId AND ms.SubmissionId=mss.SubmissionId ", schema));
            sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=ms.SubmissionId ", schema));
            // Rows whose name is 0 are excluded; only the version goes in as a parameter.
            sb.Append(String.Format("WHERE mss.name != 0 AND h.ver=@ver AND ms.build={0} ", buildconfig));
            sb.Append("GROUP BY mss.name;");

            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = sb.ToString();
            cmd.Connection = conn;
            cmd.Parameters.Add(new VerticaParameter("ver", parameters.Build));

            List<MemoryStoreStat> stats = new List<MemoryStoreStat>();
            VerticaDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                // The index advances with each read, so reordering SELECT columns means reordering
                // these reads.
                int i = 0;
                MemoryStoreStat stat = new MemoryStoreStat();
                // The name column is read as a 64-bit integer and formatted as decimal text, so
                // 4096 becomes "4096".
                stat.StoreName = dr.GetInt64(i++).ToString();
                stat.NumSamples = dr.GetInt32(i++);
                stat.MinPeak = dr.GetUInt32(i++);
                stat.AvgPeak = dr.GetDouble(i++);
                stat.MaxPeak = dr.GetUInt32(i++);
                stat.MinUsed = dr.GetUInt32(i++);
                stat.AvgUsed = dr.GetDouble(i++);
                stat.MaxUsed = dr.GetUInt32(i++);
                stat.MinFree = dr.GetUInt32(i++);
                stat.AvgFree = dr.GetDouble(i++);
                stat.MaxFree = dr.GetUInt32(i++);
                stats.Add(stat);
            }
            // If no rows match, the list is returned empty rather than null.
            return stats;
        }
    }
}
