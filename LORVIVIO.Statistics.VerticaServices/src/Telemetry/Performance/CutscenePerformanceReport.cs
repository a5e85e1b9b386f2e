/*
 * Builds a per-cutscene summary from Vertica with one query. The inner SELECT reads DRAW_LISTS
 * rows joined to the header for the requested version and hashed build config. It keeps rows with
 * a nonzero cut and applies the th hour window and optional fps percentile clamps. The outer query
 * groups by cutscene and returns a sample count plus MIN, AVG and MAX of each frame metric. These
 * are read in SELECT order into one CutscenePerformance per cutscene.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Model.Telemetry.Performance;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.ManagedRage;
using System.Data;
using Vertica.Data.Internal.ADO.Net;
using LORVIVIO.Statistics.VerticaServices.Util;


namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Performance
{
    /// <summary>
    /// Performance details about each cutscene
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class CutscenePerformanceReport :
        VerticaReportBase<List<CutscenePerformance>, CutscenePerformanceParams>
    {
        #region Constructor(s)
        public CutscenePerformanceReport()
            : base(ReportNames.CutscenePerformanceReport)
        {
        }
        #endregion Constructor(s)

        #region VerticaReportBase
        /// <summary>
        /// Returns one entry per cut value that still has rows after filtering, or an empty list
        /// when none remain.
        /// </summary>
        protected override List<CutscenePerformance> Generate(Vertica.Data.VerticaClient.VerticaConnection conn, CutscenePerformanceParams parameters)
        {
            uint buildconfigHash = LORVIVIO.ManagedRage.StringHashUtil.atStringHash(parameters.BuildConfig.ToString(), 0);
            string platformSchema = LORVIVIO.Statistics.VerticaServices.Util.Conversion.PlatformToSchema(parameters.Platform);

            List<string> whereClauses = new List<string>();
            
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append("SELECT ");
            sqlQuery.Append("     Cutscene, ");
            sqlQuery.Append("     COUNT(fps) AS SampleSize, ");
            sqlQuery.Append("     MIN(fps) AS MinFps, AVG(fps) AS AvgFps, MAX(fps) AS MaxFps, ");
            sqlQuery.Append("     MIN(ut) AS MinUpdateTime, AVG(ut) AS AvgUpdateTime, MAX(ut) AS MaxUpdateTime, ");
            sqlQuery.Append("     MIN(dt) AS MinDrawTime, AVG(dt) AS AvgDrawTime, MAX(dt) AS MaxDrawTime, ");
            sqlQuery.Append("     MIN(gt) AS MinGpuTime, AVG(gt) AS AvgGpuTime, MAX(gt) AS MaxGpuTime, ");
            sqlQuery.Append("     MIN(idx) AS MinIndexCount, AVG(idx) AS AvgIndexCount, MAX(idx) AS MaxIndexCount, ");
            sqlQuery.Append("     MIN(gidx) AS MinGBufferIndexCount, AVG(gidx) AS AvgGBufferIndexCount, MAX(gidx) AS MaxGBufferIndexCount, ");
            sqlQuery.Append("     MIN(oc) AS MinObjectCount, AVG(oc) AS AvgObjectCount, MAX(oc) AS MaxObjectCount, ");
            sqlQuery.Append("     MIN(dcc) AS MinDrawcallCount, AVG(dcc) AS AvgDrawcallCount, MAX(dcc) AS MaxDrawcallCount ");
            sqlQuery.Append("FROM (");
            sqlQuery.Append("     SELECT ");
            // Inner columns are aliased to the names that the outer aggregates and the percentile
            // conditions refer to.
            sqlQuery.Append("         dl.cut AS Cutscene, ");
            sqlQuery.Append("         dl.fps AS fps, dl.ut AS ut, dl.dt AS dt, dl.gt AS gt, dl.idx AS idx, dl.gidx AS gidx, dl.oc AS oc, dl.dcc AS dcc ");
            // The percentile is partitioned by dl.cut, so each cutscene is clamped against its own
            // fps values before grouping. For example, a clamp of 10 drops each cutscene's rows
            // with fps at or below that cutscene's 10th-percentile value.
            if (parameters.LowerPercentileClamp > 0)
            {
                sqlQuery.Append(String.Format(CultureInfo.InvariantCulture, ", PERCENTILE_DISC({0}) WITHIN GROUP(ORDER BY dl.fps) OVER (PARTITION BY dl.cut) AS LowerFpsPercentile ", parameters.LowerPercentileClamp / 100.0));
                whereClauses.Add("fps > LowerFpsPercentile");
            }
            if (parameters.UpperPercentileClamp < 100)
            {
                sqlQuery.Append(String.Format(CultureInfo.InvariantCulture, ", PERCENTILE_DISC({0}) WITHIN GROUP(ORDER BY dl.fps) OVER (PARTITION BY dl.cut) AS UpperFpsPercentile ", parameters.UpperPercentileClamp / 100.0));
                whereClauses.Add("fps < UpperFpsPercentile");
            }
            sqlQuery.Append(String.Format("FROM {0}.Telemetry_Gta5Debug_DRAW_LISTS dl ", platformSchema));
            sqlQuery.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=dl.SubmissionId ", platformSchema));
            // No single cutscene is selected here. Every nonzero cut value is kept and becomes its
            // own group.
            sqlQuery.Append(String.Format("WHERE dl.cut!=0 AND h.ver={0} AND dl.build={1} AND dl.gp=0 AND dl.ls=0", parameters.Build, buildconfigHash));
            // If StartHour exceeds EndHour, the OR form keeps th at or above the start or at or
            // below the end, so the window wraps around.
            if (parameters.StartHour <= parameters.EndHour)
            {
                sqlQuery.Append(String.Format(" AND dl.th >= {0} AND dl.th <= {1}", parameters.StartHour, parameters.EndHour));
            }
            else
            {
                sqlQuery.Append(String.Format(" AND (dl.th >= {0} OR dl.th <= {1})", parameters.StartHour, parameters.EndHour));
            }
            sqlQuery.Append(") AS AllStats ");

            // Where clauses
            if (whereClauses.Any())
            {
                sqlQuery.Append(String.Format("WHERE {0} ", String.Join(" AND ", whereClauses)));
            }
            // GROUP BY is appended after the optional outer WHERE, so the clamps remove rows
            // before the aggregates are taken.
            sqlQuery.Append("GROUP BY Cutscene;");
            
            Vertica.Data.VerticaClient.VerticaCommand command = conn.CreateCommand();
            command.CommandText = sqlQuery.ToString();
            command.Connection = conn;
            
            List<CutscenePerformance> results = new List<CutscenePerformance>();
            Vertica.Data.VerticaClient.VerticaDataReader reader = command.ExecuteReader(CommandBehavior.Default);
            while (reader.Read())
            {
                int fieldIdx = 0;

                CutscenePerformance stat = new CutscenePerformance();
                // The cutscene column is the int64 cut value, so CutsceneName holds that number as
                // decimal text.
                stat.CutsceneName = reader.GetInt64(fieldIdx++).ToString();
                // COUNT(fps) counts only rows whose fps is not NULL.
                stat.SampleSize = reader.GetInt32(fieldIdx++);
                stat.MinFps = reader.GetFloat(fieldIdx++);
                stat.AvgFps = reader.GetFloat(fieldIdx++);
                stat.MaxFps = reader.GetFloat(fieldIdx++);
                stat.MinUpdateTime = reader.GetFloat(fieldIdx++);
                stat.AvgUpdateTime = reader.GetFloat(fieldIdx++);
                stat.MaxUpdateTime = reader.GetFloat(fieldIdx++);
                stat.MinDrawTime = reader.GetFloat(fieldIdx++);
                stat.AvgDrawTime = reader.GetFloat(fieldIdx++);
                stat.MaxDrawTime = reader.GetFloat(fieldIdx++);
                stat.MinGpuTime = reader.GetFloat(fieldIdx++);
                stat.AvgGpuTime = reader.GetFloat(fieldIdx++);
                stat.MaxGpuTime = reader.GetFloat(fieldIdx++);
                // All aggregates, counts included, are read as floats, since AVG can give
                // fractional values.
                stat.MinIndexCount = reader.GetFloat(fieldIdx++);
                stat.AvgIndexCount = reader.GetFloat(fieldIdx++);
                stat.MaxIndexCount = reader.GetFloat(fieldIdx++);
                stat.MinGBufferIndexCount = reader.GetFloat(fieldIdx++);
                stat.AvgGBufferIndexCount = reader.GetFloat(fieldIdx++);
                stat.MaxGBufferIndexCount = reader.GetFloat(fieldIdx++);
                // MIN, AVG and MAX return NULL for a cutscene whose oc or dcc values are all NULL,
                // and those properties then keep their defaults. fieldIdx is 20 for the first test
                // and is pre-incremented for the rest, covering columns 20 to 25.
                if (reader[fieldIdx] != DBNull.Value)
                    stat.MinObjectCount = reader.GetFloat(fieldIdx);
                if (reader[++fieldIdx] != DBNull.Value)
                    stat.AvgObjectCount = reader.GetFloat(fieldIdx);
                if (reader[++fieldIdx] != DBNull.Value)
                    stat.MaxObjectCount = reader.GetFloat(fieldIdx);
                if (reader[++fieldIdx] != DBNull.Value)
                    stat.MinDrawcallCount = reader.GetFloat(fieldIdx);
                if (reader[++fieldIdx] != DBNull.Value)
                    stat.AvgDrawcallCount = reader.GetFloat(fieldIdx);
                if (reader[++fieldIdx] != DBNull.Value)
                    stat.MaxDrawcallCount = reader.GetFloat(fieldIdx);
                results.Add(stat);
            }
            return results;
        }
        #endregion // VerticaReportBase
    } // CutscenePerformanceReport
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Performance
