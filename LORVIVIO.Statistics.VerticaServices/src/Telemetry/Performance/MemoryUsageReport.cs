/*
 * Aggregates memory-usage samples for one platform, build version and build configuration into one
 * MemoryUsageStat per pair of resource name and mission value. The platform selects the schema,
 * the hashed configuration is written into the SQL as a literal, and the version is bound as @ver.
 * Usage rows join their parent on TupleId and SubmissionId, then the header on SubmissionId. The
 * grouped rows are read back by position, so the column order matters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.Configuration;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Model.Telemetry.Performance;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.ManagedRage;
using LORVIVIO.Statistics.VerticaServices.Util;
using Vertica.Data.VerticaClient;
using System.Data.Common;
using LORVIVIO.Base.Logging;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Performance
{
    /// <summary>
    /// The MEF export makes this report discoverable as an IVerticaReport, under the name passed to
    /// the base constructor.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class MemoryUsageReport : VerticaReportBase<List<MemoryUsageStat>, PerformanceParams>
    {
        public MemoryUsageReport()
            : base(ReportNames.MemoryUsageReport)
        {
        }

        protected override List<MemoryUsageStat> Generate(VerticaConnection conn, PerformanceParams parameters)
        {
            // The configuration's string form is hashed with seed 0 and compared with mu.build.
            uint buildconfig = StringHashUtil.atStringHash(parameters.BuildConfig.ToString(), 0);
            string schema = Conversion.PlatformToSchema(parameters.Platform);            
            
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("     muu.name AS ResourceName, ");
            sb.Append("     mu.m AS MissionName, ");
            sb.Append("     COUNT(muu.SubmissionId) AS SampleSize, ");
            sb.Append("     MIN(muu.used) AS MinUsed, AVG(muu.used) AS AvgUsed, MAX(muu.used) AS MaxUsed, ");
            sb.Append("     MIN(muu.free) AS MinFree, AVG(muu.free) AS AvgFree, MAX(muu.free) AS MaxFree, ");
            sb.Append("     MIN(muu.peak) AS MinPeak, AVG(muu.peak) AS AvgPeak, MAX(muu.peak) AS MaxPeak ");
            sb.Append(String.Format("FROM {0}.Telemetry_Gta5Debug_MEMORY_USAGE_USAGE muu ", schema));
            sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5Debug_MEMORY_USAGE mu ON mu.TupleId=muu.ParentId AND mu.SubmissionId=muu.SubmissionId ", schema));
            sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h ON h.SubmissionId=mu.SubmissionId ", schema));
            // Samples with a zero name or a zero mission value are dropped before grouping.
            sb.Append(String.Format("WHERE muu.name != 0 AND mu.m != 0 AND h.ver=@ver AND mu.build={0} ", buildconfig));
            // Grouping on both columns gives one row per combination, so one resource seen under
            // two missions produces two stats.
            sb.Append("GROUP BY muu.name, mu.m;");

            VerticaCommand cmd = conn.CreateCommand();
            cmd.CommandText = sb.ToString();
            cmd.Connection = conn;
            cmd.Parameters.Add(new VerticaParameter("ver", parameters.Build));

            List<MemoryUsageStat> stats = new List<MemoryUsageStat>();
            VerticaDataReader dr = cmd.ExecuteReader();
            
            while (dr.Read())
            {
                // The index advances with each read; note that the SELECT order here is used,
                // free, peak, which differs from the store report.
                int i = 0;
                MemoryUsageStat stat = new MemoryUsageStat();
                // Both key columns are read as 64-bit integers and turned into decimal strings, so
                // 17 becomes "17".
                stat.ResourceName = dr.GetInt64(i++).ToString();
                stat.MissionName = dr.GetInt64(i++).ToString();
                stat.NumSamples = dr.GetInt32(i++);
                stat.MinUsed = dr.GetInt64(i++);
                // Averages are read at single precision, while minimums and maximums are read as
                // 64-bit integers.
                stat.AvgUsed = dr.GetFloat(i++);
                stat.MaxUsed = dr.GetInt64(i++);
                stat.MinFree = dr.GetInt64(i++);
                stat.AvgFree = dr.GetFloat(i++);
                stat.MaxFree = dr.GetInt64(i++);
                stat.MinPeak = dr.GetInt64(i++);
                stat.AvgPeak = dr.GetFloat(i++);
                stat.MaxPeak = dr.GetInt64(i++);
                stats.Add(stat);
            }

            // If nothing matches, the caller gets an empty list.
            return stats;
        }
    }
}
