/*
 * Runs one Vertica SQL query over debug draw-list rows joined to their submission headers, grouped
 * into square map cells whose side is Resolution. For each cell it returns the sample count and
 * the minimum, average and maximum of seven per-frame measures: dl.fps, dl.ut, dl.dt, dl.gt,
 * dl.idx, dl.gidx, dl.oc and dl.dcc, minus fps counted separately. Generate builds the SQL text,
 * executes it and copies each row into a FpsPerformanceStat by column index. The last six columns
 * may be null and are checked before reading. All other columns are read without a check.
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
    /// Implements the functionality used to calculate the performance measured within
    /// a defined area.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class FpsPerformanceReport : 
        VerticaReportBase<List<FpsPerformanceStat>, FpsPerformanceParams>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FpsPerformanceReport"/> class.
        /// </summary>
        public FpsPerformanceReport()
            : 
            base(ReportNames.FpsPerformanceReport)
        {
        }

        /// <summary>
        /// Generate the report and return the resulting object
        /// containing all of the data.
        /// </summary>
        protected override List<FpsPerformanceStat> Generate(VerticaConnection conn, 
            FpsPerformanceParams parameters)
        {
            // The WHERE clause compares dl.build with this hash of the build configuration's
            // string form. A row is kept only when its stored value holds the same 32-bit hash.
            UInt32 buildConfigHash = StringHashUtil.atStringHash(parameters.BuildConfig.ToString(), 0);
            String schema = Conversion.PlatformToSchema(parameters.Platform);
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.Append("SELECT ");
            // Cell origin on each axis. With Resolution 50, an x of 120 goes to 100 and an x of
            // -10 goes to -50, since FLOOR rounds down.
            sqlQuery.Append(String.Format("FLOOR(dl.x / {0})*{0} AS X, ", parameters.Resolution));
            sqlQuery.Append(String.Format("FLOOR(dl.y / {0})*{0} AS Y, ", parameters.Resolution));
            // COUNT of a column skips SQL nulls, so SampleSize is the number of rows in the cell
            // that have an fps value, not the raw row count.
            sqlQuery.Append("COUNT(dl.fps) AS SampleSize, ");
            sqlQuery.Append("MIN(dl.fps) AS MinFps, ");
            sqlQuery.Append("AVG(dl.fps) AS AvgFps, ");
            sqlQuery.Append("MAX(dl.fps) AS MaxFps, ");
            sqlQuery.Append("MIN(dl.ut) AS MinUpdateTime, ");
            sqlQuery.Append("AVG(dl.ut) AS AvgUpdateTime, ");
            sqlQuery.Append("MAX(dl.ut) AS MaxUpdateTime, ");
            sqlQuery.Append("MIN(dl.dt) AS MinDrawTime, ");
            sqlQuery.Append("AVG(dl.dt) AS AvgDrawTime, ");
            sqlQuery.Append("MAX(dl.dt) AS MaxDrawTime, ");
            sqlQuery.Append("MIN(dl.gt) AS MinGpuTime, ");
            sqlQuery.Append("AVG(dl.gt) AS AvgGpuTime, ");
            sqlQuery.Append("MAX(dl.gt) AS MaxGpuTime, ");
            sqlQuery.Append("MIN(dl.idx) AS MinIndexCount, ");
            sqlQuery.Append("AVG(dl.idx) AS AvgIndexCount, ");
            sqlQuery.Append("MAX(dl.idx) AS MaxIndexCount, ");
            sqlQuery.Append("MIN(dl.gidx) AS MinGBufferIndexCount, ");
            sqlQuery.Append("AVG(dl.gidx) AS AvgGBufferIndexCount, ");
            sqlQuery.Append("MAX(dl.gidx) AS MaxGBufferIndexCount, ");
            sqlQuery.Append("MIN(dl.oc) AS MinObjectCount, ");
            sqlQuery.Append("AVG(dl.oc) AS AvgObjectCount, ");
            sqlQuery.Append("MAX(dl.oc) AS MaxObjectCount, ");
            sqlQuery.Append("MIN(dl.dcc) AS MinDrawcallCount, ");
            sqlQuery.Append("AVG(dl.dcc) AS AvgDrawcallCount, ");
            sqlQuery.Append("MAX(dl.dcc) AS MaxDrawcallCount ");
            // Every measure comes from the draw-list table itself. The only join is to the header,
            // and it is used for the version, level and mission filters.
            sqlQuery.Append(String.Format("FROM {0}.Telemetry_Gta5Debug_DRAW_LISTS dl ", schema));
            sqlQuery.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=dl.SubmissionId ", schema));
            // dl.gp=0 and dl.ls=0 are always applied, whatever the parameters say.
            sqlQuery.Append(String.Format("WHERE h.ver={0} AND h.lvl={1} AND dl.build={2} AND dl.gp=0 AND dl.ls=0 ",
                parameters.Build,
                parameters.Level,
                buildConfigHash));
			// When AutomatedTestNumber is set, only rows with that exact dl.au are kept. When it
			// is null, only rows with dl.au = 0 are kept. The filter is never dropped.
			if ( parameters.AutomatedTestNumber.HasValue )
			{
				sqlQuery.Append( String.Format( "AND dl.au={0} ", parameters.AutomatedTestNumber ) );
			}
			else
			{
				sqlQuery.Append( String.Format( "AND dl.au=0 " ) );
			}
			// When the flag is set, rows are kept only if both h.mid and dl.cut are 0. Otherwise
			// neither column is filtered.
			if ( parameters.OffMissionAndCutsceneOnly )
			{
				sqlQuery.Append( "AND h.mid=0 AND dl.cut=0 " );
			}
            // Groups by the same FLOOR expressions as the SELECT, so the two must change together,
            // or the query will fail or group differently from the X and Y it returns.
            sqlQuery.AppendFormat("GROUP BY FLOOR(dl.x / {0})*{0}, FLOOR(dl.y / {0})*{0};", parameters.Resolution);

            VerticaCommand command = conn.CreateCommand();
            command.CommandText = sqlQuery.ToString();
            command.Connection = conn;

            List<FpsPerformanceStat> results = new List<FpsPerformanceStat>();
            // When no cell matches, the result is an empty list.
            VerticaDataReader dr = command.ExecuteReader(CommandBehavior.Default);
            while (dr.Read())
            {
                int i;
                FpsPerformanceStat stat = new FpsPerformanceStat();
                i = 0;
                // Indexes 0 to 20 are read unconditionally. These are X, Y, SampleSize at index 2,
                // then six groups of min/avg/max from fps through gidx at 3–20. Every one except
                // SampleSize is read as a float.
                stat.X = dr.GetFloat(i++);
                stat.Y = dr.GetFloat(i++);
                stat.SampleSize = dr.GetInt32(i++);
                stat.MinFps = dr.GetFloat(i++);
                stat.AvgFps = dr.GetFloat(i++);
                stat.MaxFps = dr.GetFloat(i++);
                stat.MinUpdateTime = dr.GetFloat(i++);
                stat.AvgUpdateTime = dr.GetFloat(i++);
                stat.MaxUpdateTime = dr.GetFloat(i++);
                stat.MinDrawTime = dr.GetFloat(i++);
                stat.AvgDrawTime = dr.GetFloat(i++);
                stat.MaxDrawTime = dr.GetFloat(i++);
                stat.MinGpuTime = dr.GetFloat(i++);
                stat.AvgGpuTime = dr.GetFloat(i++);
                stat.MaxGpuTime = dr.GetFloat(i++);
                stat.MinIndexCount = dr.GetFloat(i++);
                stat.AvgIndexCount = dr.GetFloat(i++);
                stat.MaxIndexCount = dr.GetFloat(i++);
                stat.MinGBufferIndexCount = dr.GetFloat(i++);
                stat.AvgGBufferIndexCount = dr.GetFloat(i++);
                stat.MaxGBufferIndexCount = dr.GetFloat(i++);
                // From here each column is tested for DBNull before reading. i is 21 for
                // MinObjectCount, and ++i moves it through 22 to 26 for MaxDrawcallCount, so the
                // test and the read use the same index. A null column leaves the property at
                // whatever value a new FpsPerformanceStat starts with.
                if (dr[i] != DBNull.Value)
                    stat.MinObjectCount = dr.GetFloat(i);
                if (dr[++i] != DBNull.Value)
                    stat.AvgObjectCount = dr.GetFloat(i);
                if (dr[++i] != DBNull.Value)
                    stat.MaxObjectCount = dr.GetFloat(i);
                if (dr[++i] != DBNull.Value)
                    stat.MinDrawcallCount = dr.GetFloat(i);
                if (dr[++i] != DBNull.Value)
                    stat.AvgDrawcallCount = dr.GetFloat(i);
                if (dr[++i] != DBNull.Value)
                    stat.MaxDrawcallCount = dr.GetFloat(i);

                results.Add(stat);
            }
            return (results);
        }
    } // FpsPerformanceReport
} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Performance
