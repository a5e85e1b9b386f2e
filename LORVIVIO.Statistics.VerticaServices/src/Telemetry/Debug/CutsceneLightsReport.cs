/*
 * Aggregates cutscene lighting telemetry for one build into a list with one CutsceneLightStat per
 * cutscene. Generate builds a single grouped query over the platform's schema. The query joins the
 * lights table to the header table on SubmissionId, filters by build and by whichever of the three
 * optional flags the request sets, and groups by cutscene name. Each result row fills the
 * directional, scene, LOD and total light statistics, and any statistic the database returns as
 * NULL keeps its default. The class is exported through MEF as an IVerticaReport.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Text;
using Vertica.Data.VerticaClient;
using LORVIVIO.Statistics.Common.Model.Telemetry.Debug;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.VerticaServices.Util;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Debug
{
    /// <summary>
    /// Cutscene Lights Report.
    /// </summary>
    [Export(typeof(LORVIVIO.Statistics.Common.Vertica.Report.IVerticaReport))]
    internal class CutsceneLightsReport : VerticaReportBase<System.Collections.Generic.List<LORVIVIO.Statistics.Common.Model.Telemetry.Debug.CutsceneLightStat>, CutsceneLightParams>
    {
        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public CutsceneLightsReport()
            : base(ReportNames.CutsceneLightsReport)
        {
        }
        #endregion // Constructor(s)
        #region Controller Methods
        /// <summary>
        /// Generate the report data-structure.
        /// </summary>
        protected override List<CutsceneLightStat> Generate(VerticaConnection conn, CutsceneLightParams parameters)
        {
            // The platform picks the schema, and both the lights table and the header table are
            // qualified with it.
            String schema = Conversion.PlatformToSchema(parameters.Platform);
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("     cl.name AS Cutscene, ");
            // COUNT(cl.SubmissionId) counts the joined rows in each cutscene group. It is used
            // both as SampleSize and as the divisor of each pooled deviation.
            sb.Append("     COUNT(cl.SubmissionId) AS SampleSize, ");
            // Min and max are taken over all samples, and the average is a plain mean of the
            // per-submission averages. Deviation is pooled as the root mean square of the
            // per-submission deviations: for example, deviations 3 and 4 over two samples give
            // SQRT((9 + 16) / 2) ≈ 3.54.
            sb.Append("     MIN(Direct_min) AS DirectMin, MAX(Direct_max) AS DirectMax, AVG(Direct_avg) AS DirectAvg, SQRT(SUM(Direct_std*Direct_std) / COUNT(cl.SubmissionId)) AS DirectStd, ");
            sb.Append("     MIN(Scene_min) AS SceneMin, MAX(Scene_max) AS SceneMax, AVG(Scene_avg) AS SceneAvg, SQRT(SUM(Scene_std*Scene_std) / COUNT(cl.SubmissionId)) AS SceneStd, ");
            sb.Append("     MIN(LOD_min) AS LODMin, MAX(LOD_max) AS LODMax, AVG(LOD_avg) AS LODAvg, SQRT(SUM(LOD_std*LOD_std) / COUNT(cl.SubmissionId)) AS LODStd, ");
            sb.Append("     MIN(Total_min) AS TotalMin, MAX(Total_max) AS TotalMax, AVG(Total_avg) AS TotalAvg, SQRT(SUM(Total_std*Total_std) / COUNT(cl.SubmissionId)) AS TotalStd ");
            sb.Append(String.Format("FROM {0}.Telemetry_Gta5Debug_CUTSCENELIGHTS cl ", schema));
            sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=cl.SubmissionId ", schema));

            // The name check and the build match are always applied. Each of the three flags only
            // adds a condition when the request has a value, so a null flag means no filtering on
            // it.
            IList<String> wheres = new List<String>();
            wheres.Add("cl.Name != 0");
            wheres.Add(String.Format("h.ver = {0}", parameters.Build));
            // For example, with only DepthOfFieldActive set, the clause becomes cl.Name != 0 AND
            // h.ver = <build> AND cl.DOFA = <value>.
            if (parameters.DepthOfFieldActive.HasValue)
                wheres.Add(String.Format("cl.DOFA = {0}", parameters.DepthOfFieldActive.Value));
            if (parameters.CameraApproved.HasValue)
                wheres.Add(String.Format("cl.CAMA = {0}", parameters.CameraApproved.Value));
            if (parameters.LightingApproved.HasValue)
                wheres.Add(String.Format("cl.LGTA = {0}", parameters.LightingApproved.Value));

            sb.Append(String.Format("WHERE {0} ", String.Join(" AND ", wheres)));
            // Grouping by name gives one output row, and so one CutsceneLightStat, per distinct
            // cutscene. An empty result gives an empty list, not null.
            sb.Append("GROUP BY cl.name;");

            VerticaCommand command = conn.CreateCommand();
            command.CommandText = sb.ToString();
            command.Connection = conn;

            List<CutsceneLightStat> stats = new List<CutsceneLightStat>();
            VerticaDataReader dr = command.ExecuteReader(CommandBehavior.Default);
            while (dr.Read())
            {
                int idx = 0;
                CutsceneLightStat stat = new CutsceneLightStat();
                // Column 0 is the cutscene name, read as a 64-bit integer and kept as decimal
                // text; column 1 is the sample count.
                stat.CutsceneName = dr.GetInt64(idx++).ToString();
                stat.SampleSize = dr.GetInt32(idx++);
                // idx is already 2 after the two post-increments, so this first check uses it as
                // is and every later check pre-increments. MIN, MAX, AVG and SQRT give NULL for a
                // group with no non-null inputs, and such a property keeps the value the new
                // CutsceneLightStat gave it.
                if (dr[idx] != System.DBNull.Value)
                    stat.Directional.Min = dr.GetFloat(idx);
                if (dr[++idx] != System.DBNull.Value)
                    stat.Directional.Max = dr.GetFloat(idx);
                if (dr[++idx] != System.DBNull.Value)
                    stat.Directional.Average = dr.GetFloat(idx);
                if (dr[++idx] != System.DBNull.Value)
                    stat.Directional.StandardDeviation = dr.GetFloat(idx);
                if (dr[++idx] != System.DBNull.Value)
                    stat.Scene.Min = dr.GetFloat(idx);
                if (dr[++idx] != System.DBNull.Value)
                    stat.Scene.Max = dr.GetFloat(idx);
                if (dr[++idx] != System.DBNull.Value)
                    stat.Scene.Average = dr.GetFloat(idx);
                if (dr[++idx] != System.DBNull.Value)
                    stat.Scene.StandardDeviation = dr.GetFloat(idx);
                if (dr[++idx] != System.DBNull.Value)
                    stat.LOD.Min = dr.GetFloat(idx);
                if (dr[++idx] != System.DBNull.Value)
                    stat.LOD.Max = dr.GetFloat(idx);
                if (dr[++idx] != System.DBNull.Value)
                    stat.LOD.Average = dr.GetFloat(idx);
                if (dr[++idx] != System.DBNull.Value)
                    stat.LOD.StandardDeviation = dr.GetFloat(idx);
                if (dr[++idx] != System.DBNull.Value)
                    stat.Total.Min = dr.GetFloat(idx);
                if (dr[++idx] != System.DBNull.Value)
                    stat.Total.Max = dr.GetFloat(idx);
                if (dr[++idx] != System.DBNull.Value)
                    stat.Total.Average = dr.GetFloat(idx);
                // This is the last column, ordinal 17. The sixteen checks follow the SELECT order
                // of Directional, Scene, LOD and Total, each read as min, max, average and
                // deviation, so any new column must extend this chain in the same order.
                if (dr[++idx] != System.DBNull.Value)
                    stat.Total.StandardDeviation = dr.GetFloat(idx);
                
                // Rows are added in the order the reader returns them, since the query has no
                // ORDER BY.
                stats.Add(stat);
            }

            return (stats);
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Debug namespace
