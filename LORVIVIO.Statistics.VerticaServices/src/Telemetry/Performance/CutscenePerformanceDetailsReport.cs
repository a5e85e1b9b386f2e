/*
 * Builds the per-frame report for one cutscene from Vertica. Generate runs two queries with the
 * same filters: one reads frame rows from DRAW_LISTS, and one reads draw-list rows from
 * DRAW_LISTS_DLS joined back to their parent frame. It then attaches each draw-list row to its
 * frame in memory. Both queries filter on the cutscene hash, header version, hashed build config,
 * the th hour window and optional fps percentile clamps. Each reader loop relies on its column
 * order matching its SELECT list exactly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Model.Telemetry.Performance;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Base.Math;


namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Performance
{
    /// <summary>
    /// Performance detail about each frame in a cutscene
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class CutscenePerformanceDetailsReport :
        VerticaReportBase<List<CutscenePerformanceDetails>, CutscenePerformanceDetailsParams>
    {
        #region Constructor(s)
        public CutscenePerformanceDetailsReport()
            : base(ReportNames.CutscenePerformanceDetailsReport)
        {
        }
        #endregion Constructor(s)

        #region VerticaReportBase
        /// <summary>
        /// The returned list keeps the frame query's row order; a frame with no matching draw-list
        /// rows keeps the empty list its constructor created.
        /// </summary>
        protected override List<CutscenePerformanceDetails> Generate(Vertica.Data.VerticaClient.VerticaConnection conn, CutscenePerformanceDetailsParams parameters)
        {
            List<CutscenePerformanceDetails> fullList = this.GatherPerformanceDetails(conn, parameters);
            List<DrawListDetails> trimmedDrawLists = this.GatherDrawListDetails(conn, parameters);

            // Match and merge the draw list details with the rest of the frame stats
            IDictionary<KeyValuePair<long, long>, CutscenePerformanceDetails> keyedList = fullList.ToDictionary(
                item => new KeyValuePair<long, long>(item.SubmissionId, item.TupleId));
            // The dictionary above keys each frame by (SubmissionId, TupleId), and ToDictionary
            // throws ArgumentException if two frame rows share that pair. A draw-list row with
            // SubmissionId 7 and ParentId 42 lands on the frame with SubmissionId 7 and TupleId
            // 42.
            foreach (DrawListDetails drawList in trimmedDrawLists)
            {
                KeyValuePair<long, long> key = new KeyValuePair<long, long>(drawList.SubmissionId, drawList.ParentId);
                // Draw-list rows whose parent frame is not in the frame list are skipped without
                // error.
                if (keyedList.ContainsKey(key))
                {
                    // This adds to the same object held in fullList, so the returned list sees it;
                    // the target list exists because the CutscenePerformanceDetails constructor
                    // creates it.
                    keyedList[key].DrawListDetails.Add(drawList);
                }
            }

            return fullList;
        }

        /// <summary>
        /// Builds and runs the frame query. The outer SELECT fixes the column order the reader loop
        /// consumes, so a column change must be made in both places.
        /// </summary>
        private List<CutscenePerformanceDetails> GatherPerformanceDetails(Vertica.Data.VerticaClient.VerticaConnection conn, CutscenePerformanceDetailsParams parameters)
        {
            // The build configuration is compared with dl.build as its atStringHash value with
            // seed 0, not as text.
            uint buildconfigHash = LORVIVIO.ManagedRage.StringHashUtil.atStringHash(parameters.BuildConfig.ToString(), 0);
            string platformSchema = LORVIVIO.Statistics.VerticaServices.Util.Conversion.PlatformToSchema(parameters.Platform);

            // Percentile conditions are collected here and applied in the outer query, because a
            // window result such as PERCENTILE_DISC cannot be tested in the WHERE of the SELECT
            // that computes it.
            List<string> whereClauses = new List<string>();

            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append("SELECT ");
            sqlQuery.Append("     SubmissionId, TupleId, ");
            sqlQuery.Append("     x, y, z, ");
            sqlQuery.Append("     fps, ut, dt, gt, idx, gidx, oc, dcc, ");
            sqlQuery.Append("     cuf, ctf, ccc ");
            sqlQuery.Append("FROM (");
            sqlQuery.Append("     SELECT ");
            sqlQuery.Append("         dl.* ");
            // A clamp of 5 becomes PERCENTILE_DISC(0.05) over the fps of this cutscene's rows, and
            // only rows with fps strictly above it are kept. A clamp of 0 or less adds nothing.
            if (parameters.LowerPercentileClamp > 0)
            {
                // The invariant culture makes the fraction print as 0.05 with a dot, whatever the
                // thread culture.
                sqlQuery.Append(String.Format(CultureInfo.InvariantCulture, ", PERCENTILE_DISC({0}) WITHIN GROUP(ORDER BY dl.fps) OVER (PARTITION BY dl.cut) AS LowerFpsPercentile ", parameters.LowerPercentileClamp / 100.0));
                whereClauses.Add("fps > LowerFpsPercentile");
            }
            // Likewise, a clamp of 95 keeps rows with fps strictly below the 95th-percentile
            // value, and 100 or more adds nothing. Rows equal to either value fail the strict
            // tests.
            if (parameters.UpperPercentileClamp < 100)
            {
                sqlQuery.Append(String.Format(CultureInfo.InvariantCulture, ", PERCENTILE_DISC({0}) WITHIN GROUP(ORDER BY dl.fps) OVER (PARTITION BY dl.cut) AS UpperFpsPercentile ", parameters.UpperPercentileClamp / 100.0));
                whereClauses.Add("fps < UpperFpsPercentile");
            }
            sqlQuery.Append(String.Format("FROM {0}.Telemetry_Gta5Debug_DRAW_LISTS dl ", platformSchema));
            sqlQuery.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=dl.SubmissionId ", platformSchema));
            sqlQuery.Append(String.Format("WHERE dl.cut={0} AND h.ver={1} AND dl.build={2} AND dl.gp=0 AND dl.ls=0", parameters.CutsceneHash, parameters.Build, buildconfigHash));
            // A window of 3 to 22 keeps th from 3 through 22 inclusive. When StartHour is larger,
            // for example 22 to 3, the OR form keeps th of 22 or more and th of 3 or less, so the
            // window wraps around.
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
                // WHERE is written only when a clamp added a condition; with both clamps on, the
                // conditions are joined by AND.
                sqlQuery.Append(String.Format("WHERE {0} ", String.Join(" AND ", whereClauses)));
            }
            sqlQuery.Append(";");

            Vertica.Data.VerticaClient.VerticaCommand command = conn.CreateCommand();
            command.CommandText = sqlQuery.ToString();
            command.Connection = conn;

            List<CutscenePerformanceDetails> results = new List<CutscenePerformanceDetails>();
            using (Vertica.Data.VerticaClient.VerticaDataReader reader = command.ExecuteReader(CommandBehavior.Default))
            while (reader.Read())
            {
                // Indexes run in SELECT order: 0 SubmissionId, 1 TupleId, 2 to 4 x, y, z, 5 to 8
                // fps, ut, dt, gt, 9 and 10 idx, gidx, then 11 to 15 oc, dcc, cuf, ctf, ccc.
                int fieldIdx = 0;

                CutscenePerformanceDetails stat = new CutscenePerformanceDetails();
                stat.SubmissionId = reader.GetInt64(fieldIdx++);
                stat.TupleId = reader.GetInt64(fieldIdx++);
                stat.Location.X = reader.GetFloat(fieldIdx++);
                stat.Location.Y = reader.GetFloat(fieldIdx++);
                stat.Location.Z = reader.GetFloat(fieldIdx++);
                stat.Fps = reader.GetFloat(fieldIdx++);
                stat.UpdateTime = reader.GetFloat(fieldIdx++);
                stat.DrawTime = reader.GetFloat(fieldIdx++);
                stat.GpuTime = reader.GetFloat(fieldIdx++);
                stat.IndexCount = reader.GetUInt32(fieldIdx++);
                stat.GBufferIndexCount = reader.GetUInt32(fieldIdx++);
                // Columns from oc onward may be NULL, and a NULL leaves the property at 0. The
                // first test reads index 11 as is, and each later test pre-increments, so the five
                // tests cover 11 to 15.
                if (reader[fieldIdx] != DBNull.Value)
                    stat.ObjectCount = reader.GetUInt32(fieldIdx);
                if (reader[++fieldIdx] != DBNull.Value)
                    stat.DrawcallCount = reader.GetUInt32(fieldIdx);
                if (reader[++fieldIdx] != DBNull.Value)
                    stat.CutsceneFrame = reader.GetUInt32(fieldIdx);
                if (reader[++fieldIdx] != DBNull.Value)
                    stat.CutsceneTotalFrames = reader.GetUInt32(fieldIdx);
                if (reader[++fieldIdx] != DBNull.Value)
                    stat.CutsceneCurrentConcatSection = reader.GetUInt32(fieldIdx);
                results.Add(stat);
            }
            command.Dispose();
            return results;
        }

        /// <summary>
        /// Builds and runs the draw-list query. DLS rows are joined to their DRAW_LISTS parent on
        /// TupleId = ParentId and SubmissionId, under the same filters as the frame query.
        /// </summary>
        private List<DrawListDetails> GatherDrawListDetails(Vertica.Data.VerticaClient.VerticaConnection conn, CutscenePerformanceDetailsParams parameters)
        {
            uint buildconfigHash = LORVIVIO.ManagedRage.StringHashUtil.atStringHash(parameters.BuildConfig.ToString(), 0);
            string platformSchema = LORVIVIO.Statistics.VerticaServices.Util.Conversion.PlatformToSchema(parameters.Platform);
            List<string> whereClauses = new List<string>();

            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append("SELECT ");
            sqlQuery.Append("     SubmissionId, ParentId, ");
            sqlQuery.Append("     dln, dlc ");
            sqlQuery.Append("FROM (");
            sqlQuery.Append("     SELECT ");
            // The parent's dl.fps is carried into the subquery because the outer clamp conditions
            // test fps. Here the percentiles are computed over the joined rows, one per draw-list
            // entry.
            sqlQuery.Append("         dls.*, dl.fps ");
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
            sqlQuery.Append(String.Format("FROM {0}.Telemetry_Gta5Debug_DRAW_LISTS_DLS dls ", platformSchema));
            sqlQuery.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5Debug_DRAW_LISTS dl on dl.TupleId=dls.ParentId AND dl.SubmissionId=dls.SubmissionId ", platformSchema));
            sqlQuery.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=dl.SubmissionId ", platformSchema));
            sqlQuery.Append(String.Format("WHERE dl.cut={0} AND h.ver={1} AND dl.build={2} AND dl.gp=0 AND dl.ls=0", parameters.CutsceneHash, parameters.Build, buildconfigHash));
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
            sqlQuery.Append(";");

            Vertica.Data.VerticaClient.VerticaCommand command = conn.CreateCommand();
            command.CommandText = sqlQuery.ToString();
            command.Connection = conn;

            List<DrawListDetails> results = new List<DrawListDetails>();
            using (Vertica.Data.VerticaClient.VerticaDataReader reader = command.ExecuteReader(CommandBehavior.Default))
            while (reader.Read())
            {
                // Columns are read as SubmissionId, ParentId, then dln into Hash and dlc into
                // EntityCount, with no NULL checks.
                int fieldIdx = 0;

                DrawListDetails stat = new DrawListDetails();
                stat.SubmissionId = reader.GetInt64(fieldIdx++);
                stat.ParentId = reader.GetInt64(fieldIdx++);
                stat.Hash = reader.GetUInt32(fieldIdx++);
                stat.EntityCount = reader.GetUInt32(fieldIdx++);
                results.Add(stat);
            }
            command.Dispose();
            return results;
        }
        #endregion // VerticaReportBase
    } // CutscenePerformanceDetailsReport
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Performance
