/*
 * Totals how often each clip and dictionary hash pair was played in the requested builds, across
 * all valid platforms. Unlike the session-based reports, Generate works on a raw
 * VerticaConnection. For each platform it builds the SQL with CreateSqlQueryString, and
 * RetrieveClipUsageStats executes it and reads the rows by column position. Generate then merges
 * the per-platform rows in memory, keyed by clip and dictionary name, so each pair appears once
 * with its summed play count.
 */
using LORVIVIO.TELLAVO;
using LORVIVIO.Statistics.Common.Model.Telemetry.Debug;
using LORVIVIO.Statistics.Common.Vertica;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Text;
using Vertica.Data.VerticaClient;
using LORVIVIO.Statistics.VerticaServices.Util;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Performance
{
    [Export(typeof(IVerticaReport))]
    internal class ClipUsageReport : VerticaReportBase<List<ClipUsageStat>, ClipUsageParams>
    {
        public ClipUsageReport()
            : base(ReportNames.ClipUsageReport)
        {
        }
        
        protected override List<ClipUsageStat> Generate(VerticaConnection conn, ClipUsageParams parameters)
        {
            // Multiple platforms will result in multiple entries for the same stat thus we need to combine the results
            IDictionary<KeyValuePair<String, String>, ClipUsageStat> finalList = new Dictionary<KeyValuePair<String, String>, ClipUsageStat>();
            
            // Platforms come from TELLAVOPlatformUtils.GetValidPlatforms, not from the parameters,
            // and each one is queried separately.
            foreach (TELLAVOPlatform platform in TELLAVOPlatformUtils.GetValidPlatforms())
            {
                String sql = CreateSqlQueryString(platform, parameters);
                IList<ClipUsageStat> stats = RetrieveClipUsageStats(conn, sql);

                foreach (ClipUsageStat stat in stats)
                {
                    // KeyValuePair equality compares both strings, so a clip counts as the same
                    // only when its dictionary also matches.
                    KeyValuePair<String, String> key = new KeyValuePair<string, string>(stat.ClipName, stat.DictionaryName);
                    
                    if (!finalList.ContainsKey(key))
                    {
                        // The first occurrence is stored as-is, and later ones add into that
                        // stored object. For example, counts of 4 and 6 on two platforms give one
                        // stat with 10.
                        finalList[key] = stat;
                    }
                    else
                    {
                        ClipUsageStat existingStat = finalList[key];
                        existingStat.TimesPlayed += stat.TimesPlayed;
                    }
                }
            }
            
            // Dictionary value order is unspecified, so the list order is arbitrary.
            return finalList.Values.ToList();
        }

        private String CreateSqlQueryString(TELLAVOPlatform platform, ClipUsageParams parameters)
        {
            String schema = LORVIVIO.Statistics.VerticaServices.Util.Conversion.PlatformToSchema(platform);
            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT ");
            sb.Append("     c.cn AS ClipHash, ");
            sb.Append("     c.dn AS DictionaryHash, ");
            sb.Append("     SUM(c.tp) AS TimesPlayed ");
            sb.Append(String.Format("FROM {0}.Telemetry_Gta5Debug_CLIP c ", schema));
            sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=c.SubmissionId ", schema));
            // Builds are joined into the IN list; for example, builds 100 and 101 give "h.ver IN
            // (100, 101)". Rows with a zero clip hash or a zero dictionary hash are excluded.
            sb.Append(String.Format("WHERE c.cn != 0 AND c.dn != 0 AND h.ver IN ({0})", String.Join(", ", parameters.Builds)));
            // Grouping here works only within one platform; Generate combines the platforms
            // afterwards.
            sb.Append("GROUP BY c.cn, c.dn;");
            return sb.ToString();
        }

        private IList<ClipUsageStat> RetrieveClipUsageStats(VerticaConnection conn, String sql)
        {
            IList<ClipUsageStat> stats = new List<ClipUsageStat>();

            // The using blocks dispose the command and the reader. The connection itself stays
            // with the caller.
            using (VerticaCommand command = conn.CreateCommand())
            {
                command.CommandText = sql;
                command.Connection = conn;
                using (VerticaDataReader results = command.ExecuteReader())
                {
                    while (results.Read())
                    {
                        // The offset restarts for each row, so the columns are read in SELECT
                        // order: clip hash, dictionary hash, play count.
                        Int32 offset = 0;
                        
                        ClipUsageStat stat = new ClipUsageStat();
                        // The hashes are read as Int64 and stored as decimal text, so the names
                        // hold numeric hash strings.
                        stat.ClipName = results.GetInt64(offset++).ToString();
                        stat.DictionaryName = results.GetInt64(offset++).ToString();
                        stat.TimesPlayed = results.GetUInt32(offset++);
                        stats.Add(stat);
                    }
                }
            }

            return stats;
        }
    }
}
