/*
 * Builds and runs one Vertica SQL query that sorts draw-list sample rows into square grid cells
 * whose side is Resolution, and returns the count, minimum, average and maximum of dls.dlc for
 * each cell. Generate first hashes the build configuration and picks the schema from the platform.
 * It then builds the SELECT, joins and filters into one string and reads each result row by column
 * position into a FpsPerformanceDrawListInfoStat. The order of the SELECT columns and the order of
 * the reader's indexes must stay in step, because nothing matches them by name.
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
    /// The Export attribute lets MEF composition find this class as an IVerticaReport.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class FpsDrawListPerformanceReport :
        VerticaReportBase<List<FpsPerformanceDrawListInfoStat>, FpsDrawListPerformanceParams>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FpsDrawListPerformanceReport"/> class.
        /// </summary>
        public FpsDrawListPerformanceReport()
            :
            base(ReportNames.FpsDrawListPerformanceReport)
        {
        }

        /// <summary>
        /// Generate the report and return the resulting object
        /// containing all of the data.
        /// </summary>
        protected override List<FpsPerformanceDrawListInfoStat> Generate(VerticaConnection conn,
            FpsDrawListPerformanceParams parameters)
        {
            // dl.Build is compared with this hash of the BuildConfig value's string form, not with
            // the text. A row matches only if its stored Build holds the same 32-bit hash.
            UInt32 buildConfigHash = StringHashUtil.atStringHash(parameters.BuildConfig.ToString(), 0);
            String schema = Conversion.PlatformToSchema(parameters.Platform);
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append("SELECT ");
            // Rounds each coordinate down to a multiple of Resolution. With Resolution 100, an x
            // of 250 gives 200 and an x of -30 gives -100, because FLOOR rounds toward negative
            // infinity. The GROUP BY at the end repeats this exact expression, so each result row
            // is one cell.
            sqlQuery.Append(String.Format("FLOOR(dl.x / {0})*{0} AS X, ", parameters.Resolution));
            sqlQuery.Append(String.Format("FLOOR(dl.y / {0})*{0} AS Y, ", parameters.Resolution));
            sqlQuery.Append("COUNT(dls.dlc) AS SampleSize, ");
            sqlQuery.Append("MIN(dls.dlc) AS MinEntityCount, ");
            sqlQuery.Append("AVG(dls.dlc) AS AvgEntityCount, ");
            sqlQuery.Append("MAX(dls.dlc) AS MaxEntityCount ");
            sqlQuery.Append(String.Format("FROM {0}.Telemetry_Gta5Debug_DRAW_LISTS_DLS dls ", schema));
            // Each dls row is tied to its parent dl row by both ParentId = TupleId and
            // SubmissionId, so a row only joins to a parent from the same submission.
            sqlQuery.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5Debug_DRAW_LISTS dl on dl.TupleId=dls.ParentId AND dl.SubmissionId=dls.SubmissionId ", schema));
            sqlQuery.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=dl.SubmissionId ", schema));
            sqlQuery.Append(String.Format("WHERE h.ver={0} AND h.lvl={1} AND dl.Build={2} AND dl.gp=0 AND dl.ls=0 ",
                parameters.Build,
                parameters.Level,
                buildConfigHash));
            // A null AutomatedTestNumber does not remove the filter. It restricts the rows to
            // those where dl.au is 0.
            if (parameters.AutomatedTestNumber.HasValue)
            {
                sqlQuery.Append(String.Format("AND dl.au={0} ", parameters.AutomatedTestNumber));
            }
            else
            {
                sqlQuery.Append(String.Format("AND dl.au=0 "));
            }
            // When this flag is false, no condition on h.mid or dl.cut is added, so rows of both
            // kinds are counted.
            if (parameters.OffMissionAndCutsceneOnly)
            {
                sqlQuery.Append("AND h.mid=0 AND dl.cut=0 ");
            }
            sqlQuery.AppendFormat("GROUP BY FLOOR(dl.x / {0})*{0}, FLOOR(dl.y / {0})*{0};", parameters.Resolution);

            VerticaCommand command = conn.CreateCommand();
            command.CommandText = sqlQuery.ToString();
            command.Connection = conn;

            List<FpsPerformanceDrawListInfoStat> results = new List<FpsPerformanceDrawListInfoStat>();
            // When no rows match, the loop never runs and an empty list is returned, not null.
            VerticaDataReader dr = command.ExecuteReader(CommandBehavior.Default);
            while (dr.Read())
            {
                int i;
                FpsPerformanceDrawListInfoStat stat = new FpsPerformanceDrawListInfoStat();
                i = 0;
                // Columns are read by position: 0 X, 1 Y, 2 SampleSize, 3 min, 4 avg, 5 max. X, Y,
                // min and max are read as 32-bit integers and widened to Double, while the average
                // is read as a float.
                stat.X = ((Double)dr.GetInt32(i++));
                stat.Y = ((Double)dr.GetInt32(i++));
                stat.SampleSize = dr.GetInt32(i++);
                stat.MinEntityCount = (Double)dr.GetInt32(i++);
                stat.AvgEntityCount = dr.GetFloat(i++);
                stat.MaxEntityCount = (Double)dr.GetInt32(i++);
                results.Add(stat);
            }
            return (results);
        }
    } // FpsDrawListPerformanceReport
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Performance
