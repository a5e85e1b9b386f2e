/*
 * Runs one Vertica SQL query over debug heatmap rows joined to their submission headers and groups
 * them into square map cells whose side is Resolution. For each cell it returns the row count and
 * the minimum, average and maximum of hm.msf and hm.vsf, which the query labels physical and
 * virtual shortfall. Only the build version and level filter the rows. Generate builds the SQL
 * text, runs it and copies each row by column position into a MemoryShortfallStat.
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
    /// Implements the functionality used to retrieve a list of memory shortfall
    /// values for a list of definedpoint positions.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class MemoryShortfallReport :
        VerticaReportBase<List<MemoryShortfallStat>, MemoryShortfallParams>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryShortfallReport"/> class.
        /// </summary>
        public MemoryShortfallReport()
            :
            base(ReportNames.MemoryShortfallReport)
        {
        }

        /// <summary>
        /// Generate the report and return the resulting object
        /// containing all of the data.
        /// </summary>
        protected override List<MemoryShortfallStat> Generate(VerticaConnection conn,
            MemoryShortfallParams parameters)
        {
            // Unlike the draw-list queries, no build-configuration hash is computed here, because
            // the query does not filter on a build column.
            String schema = Conversion.PlatformToSchema(parameters.Platform);
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append("SELECT ");
            // Cell origin on each axis. With Resolution 200, a y of 450 goes to 400 and a y of -1
            // goes to -200, because FLOOR rounds toward negative infinity.
            sqlQuery.Append(String.Format("FLOOR(hm.x / {0})*{0} AS X, ", parameters.Resolution));
            sqlQuery.Append(String.Format("FLOOR(hm.y / {0})*{0} AS Y, ", parameters.Resolution));
            // The inner join is on SubmissionId, so every joined row has a non-null SubmissionId
            // and this counts every heatmap row in the cell.
            sqlQuery.Append("COUNT(hm.SubmissionId) AS SampleSize, ");
            // msf feeds the physical columns and vsf the virtual ones. Their order here has to
            // match the order of the reads in the loop below.
            sqlQuery.Append("MIN(hm.msf) AS MinPhysicalShortfall, ");
            sqlQuery.Append("AVG(hm.msf) AS AvgPhysicalShortfall, ");
            sqlQuery.Append("MAX(hm.msf) AS MaxPhysicalShortfall, ");
            sqlQuery.Append("MIN(hm.vsf) AS MinVirtualShortfall, ");
            sqlQuery.Append("AVG(hm.vsf) AS AvgVirtualShortfall, ");
            sqlQuery.Append("MAX(hm.vsf) AS MaxVirtualShortfall ");
            sqlQuery.Append(String.Format("FROM {0}.Telemetry_Gta5Debug_HEATMAP hm ", schema));
            sqlQuery.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=hm.SubmissionId ", schema));
            sqlQuery.Append(String.Format("WHERE h.ver={0} AND h.lvl={1} ",
                parameters.Build,
                parameters.Level));
            // Repeats the SELECT's FLOOR expressions, so one result row is one cell.
            sqlQuery.AppendFormat("GROUP BY FLOOR(hm.x / {0})*{0}, FLOOR(hm.y / {0})*{0};", parameters.Resolution);
            VerticaCommand command = conn.CreateCommand();
            command.CommandText = sqlQuery.ToString();
            command.Connection = conn;

            List<MemoryShortfallStat> results = new List<MemoryShortfallStat>();
            VerticaDataReader dr = command.ExecuteReader(CommandBehavior.Default);
            // When nothing matches the version and level, the list comes back empty.
            while (dr.Read())
            {
                int i = 0;
                MemoryShortfallStat stat = new MemoryShortfallStat();
                // Position 0 is X, 1 is Y and 2 is SampleSize. Positions 3–5 are physical min, avg
                // and max, and positions 6–8 are virtual min, avg and max. All shortfall values
                // are read as doubles.
                stat.X = dr.GetFloat(i++);
                stat.Y = dr.GetFloat(i++);
                stat.SampleSize = dr.GetInt32(i++);
                stat.MinPhysicalShortfall = dr.GetDouble(i++);
                stat.AvgPhysicalShortfall = dr.GetDouble(i++);
                stat.MaxPhysicalShortfall = dr.GetDouble(i++);
                stat.MinVirtualShortfall = dr.GetDouble(i++);
                stat.AvgVirtualShortfall = dr.GetDouble(i++);
                stat.MaxVirtualShortfall = dr.GetDouble(i++);
                results.Add(stat);
            }
            return (results);
        }
    } // MemoryShortfallReport
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Performance
