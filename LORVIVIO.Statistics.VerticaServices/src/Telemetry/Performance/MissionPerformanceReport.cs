/*
 * Builds and runs two Vertica queries that turn per-sample draw-list telemetry into framerate and
 * timing statistics. The first groups them per mission and the second per mission checkpoint, and
 * the results are combined into one list of MissionPerformance objects. Generate and
 * QueryCheckpoints assemble near-identical SQL from the same MissionPerformanceParams: samples are
 * filtered by build version, hashed build configuration, an hour window on dl.th and optional
 * percentile clamps on fps. They are then joined to mission-start rows by mid and AccountId to
 * attach a mission name. Generate reads its rows, closes its reader, then calls QueryCheckpoints
 * on the same connection and attaches each checkpoint row to the mission with the same name.
 */
using LORVIVIO.Statistics.VerticaServices.Util;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Performance
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using LORVIVIO.ManagedRage;
    using LORVIVIO.Statistics.Common.Model.Telemetry.Performance;
    using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
    using LORVIVIO.Statistics.Common.Vertica.Report;
    using Vertica.Data.VerticaClient;

    /// <summary>
    /// This class represents all mission framerate statistics as observed from super charger data.
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class MissionPerformanceReport : VerticaReportBase<List<MissionPerformance>, MissionPerformanceParams>
    {
        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="MissionPerformanceReport"/> class.
        /// </summary>
        public MissionPerformanceReport()
            : base(Statistics.Common.Vertica.Report.ReportNames.MissionPerformanceReport)
        {
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Generates the Vertica report and returns the output result.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected override List<MissionPerformance> Generate(VerticaConnection conn,
             MissionPerformanceParams parameters)
        {
            // The build configuration is matched by hash: the enum's string form is hashed with
            // seed 0 and compared with dl.build below, so a change to how BuildConfig converts to
            // a string would change the hash and match different rows.
            uint buildConfigId = StringHashUtil.atStringHash(parameters.BuildConfig.ToString(), 0);
            // The schema name prefixes every table in both queries, so the platform decides which
            // set of tables is read.
            String schemaName = Conversion.PlatformToSchema(parameters.Platform);

            // Collects outer WHERE conditions for the percentile clamps. They cannot go in the
            // inner query because the percentile columns are window results computed there, and
            // SQL does not allow window functions in the WHERE of the same SELECT.
            List<String> framerateClamping = new List<String>();

            StringBuilder command = new StringBuilder();
            // The outer select returns one row per mission name with the sample count and the min,
            // average and max of each metric. The column order here is the order the reader loop
            // below reads by index.
            command.Append("SELECT ");
            command.Append("     MissionStats.Mission AS Mission, ");
            command.Append("     COUNT(fps) AS SampleSize, ");
            command.Append("     MIN(fps) AS MinFps, AVG(fps) AS AvgFps, MAX(fps) AS MaxFps, ");
            command.Append("     MIN(ut) AS MinUpdateTime, AVG(ut) AS AvgUpdateTime, MAX(ut) AS MaxUpdateTime, ");
            command.Append("     MIN(dt) AS MinDrawTime, AVG(dt) AS AvgDrawTime, MAX(dt) AS MaxDrawTime, ");
            command.Append("     MIN(gt) AS MinGpuTime, AVG(gt) AS AvgGpuTime, MAX(gt) AS MaxGpuTime, ");
            command.Append("     MIN(idx) AS MinIndexCount, AVG(idx) AS AvgIndexCount, MAX(idx) AS MaxIndexCount, ");
            command.Append("     MIN(gidx) AS MinGBufferIndexCount, AVG(gidx) AS AvgGBufferIndexCount, MAX(gidx) AS MaxGBufferIndexCount, ");
            command.Append("     MIN(oc) AS MinObjectCount, AVG(oc) AS AvgObjectCount, MAX(oc) AS MaxObjectCount, ");
            command.Append("     MIN(dcc) AS MinDrawcallCount, AVG(dcc) AS AvgDrawcallCount, MAX(dcc) AS MaxDrawcallCount ");

            // Inner query FpsStats yields one row per draw-list sample, carrying the mid and
            // AccountId from its header for the mission join.
            command.Append("FROM (");
            command.Append("     SELECT ");
            command.Append("     h.mid AS mid, h.AccountId AS AccountId, ");
            command.Append("     dl.fps AS fps, dl.ut AS ut, dl.dt AS dt, dl.gt AS gt, dl.idx AS idx, dl.gidx AS gidx, dl.oc AS oc, dl.dcc AS dcc ");

            // A lower clamp of 0 means no lower cut. For example, 5 becomes PERCENTILE_DISC(0.05),
            // the 5th-percentile fps within each dl.cut partition; InvariantCulture keeps the
            // decimal point as "0.05" under any current culture. The later filter is strict, so
            // samples equal to the percentile value are dropped too.
            if (parameters.LowerPercentileClamp > 0)
            {
                command.Append(string.Format(CultureInfo.InvariantCulture, ", PERCENTILE_DISC({0}) WITHIN GROUP(ORDER BY dl.fps) OVER (PARTITION BY dl.cut) AS LowerFpsPercentile ",
                    parameters.LowerPercentileClamp / 100.0));
                framerateClamping.Add("fps > LowerFpsPercentile");
            }

            // The upper cut follows the same pattern, with 100 meaning none: 95 becomes
            // PERCENTILE_DISC(0.95), and only samples strictly below it are kept. Each fragment
            // starts with a comma because it follows the dl.dcc column in the select list.
            if (parameters.UpperPercentileClamp < 100)
            {
                command.Append(string.Format(CultureInfo.InvariantCulture, ", PERCENTILE_DISC({0}) WITHIN GROUP(ORDER BY dl.fps) OVER (PARTITION BY dl.cut) AS UpperFpsPercentile ",
                    parameters.UpperPercentileClamp / 100.0));
                framerateClamping.Add("fps < UpperFpsPercentile");
            }

            command.Append(string.Format("FROM {0}.Telemetry_Gta5Debug_DRAW_LISTS dl ", schemaName));
            command.Append(string.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=dl.SubmissionId ", schemaName));
            // Excludes headers with mid 0 and keeps only samples whose gp and ls are 0. Build is
            // matched against the header's ver, while the config hash is matched against dl.build.
            command.Append(string.Format("WHERE h.mid!=0 AND h.ver={0} AND dl.build={1} AND dl.gp=0 AND dl.ls=0", parameters.Build, buildConfigId));
            // The hour window is inclusive at both ends. When StartHour <= EndHour it is a plain
            // range; otherwise it wraps, e.g. StartHour 22 and EndHour 3 keep th of 22 and above
            // or of 3 and below. Equal values keep a single hour.
            if (parameters.StartHour <= parameters.EndHour)
            {
                command.Append(string.Format(" AND dl.th >= {0} AND dl.th <= {1}", parameters.StartHour, parameters.EndHour));
            }
            else
            {
                command.Append(string.Format(" AND (dl.th >= {0} OR dl.th <= {1})", parameters.StartHour, parameters.EndHour));
            }
            command.Append(") AS FpsStats ");

            // Get name of the Mission
            command.Append("INNER JOIN ");
            // MissionStats gives each (mid, AccountId) pair the names from its mission-start rows,
            // filtered by the same build version but not by config, hour or the gp/ls flags. If a
            // pair has several mission-start rows, each draw-list sample joins once per row and is
            // counted under each of those names.
            command.Append("     (SELECT ");
            command.Append("     h.mid AS mid, h.AccountId AS AccountId, ");
            command.Append("     ms.name AS Mission ");
            command.Append(string.Format("FROM {0}.Telemetry_Gta5Debug_MISSION_STARTED ms ", schemaName));
            command.Append(string.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=ms.SubmissionId ", schemaName));
            command.Append(string.Format("WHERE h.mid!=0 AND h.ver={0} ", parameters.Build));
            command.Append(") AS MissionStats ");
            command.Append("ON FpsStats.mid = MissionStats.mid AND FpsStats.AccountId = MissionStats.AccountId ");

            // Clamp conditions are added only when at least one clamp is active. They apply before
            // GROUP BY, so SampleSize and every aggregate cover only the samples inside the
            // clamps.
            if (framerateClamping.Any())
            {
                command.Append(string.Format("WHERE {0} ", String.Join(" AND ", framerateClamping)));
            }

            // Grouping by mission name alone merges samples from all accounts and mid values into
            // one row per name.
            command.Append("GROUP BY MissionStats.Mission; ");

            // Execute command
            VerticaCommand vertCmd = conn.CreateCommand();
            vertCmd.CommandText = command.ToString();
            vertCmd.Connection = conn;

            List<MissionPerformance> missionStats = new List<MissionPerformance>();
            // GROUP BY sets no ordering, so the list follows whatever order the server returns
            // rows in.
            VerticaDataReader reader = vertCmd.ExecuteReader(CommandBehavior.Default);
            while (reader.Read())
            {
                // idx walks the columns in SELECT order; adding or reordering a column in the
                // query needs the same change to the reads here.
                int idx = 0;
                MissionPerformance entry = new MissionPerformance();
                entry.MissionName = reader.GetString(idx++);
                entry.SampleSize = reader.GetInt32(idx++);
                entry.MinFps = reader.GetFloat(idx++);
                entry.AvgFps = reader.GetFloat(idx++);
                entry.MaxFps = reader.GetFloat(idx++);
                entry.MinUpdateTime = reader.GetFloat(idx++);
                entry.AvgUpdateTime = reader.GetFloat(idx++);
                entry.MaxUpdateTime = reader.GetFloat(idx++);
                entry.MinDrawTime = reader.GetFloat(idx++);
                entry.AvgDrawTime = reader.GetFloat(idx++);
                entry.MaxDrawTime = reader.GetFloat(idx++);
                entry.MinGpuTime = reader.GetFloat(idx++);
                entry.AvgGpuTime = reader.GetFloat(idx++);
                entry.MaxGpuTime = reader.GetFloat(idx++);
                entry.MinIndexCount = reader.GetFloat(idx++);
                entry.AvgIndexCount = reader.GetFloat(idx++);
                entry.MaxIndexCount = reader.GetFloat(idx++);
                entry.MinGBufferIndexCount = reader.GetFloat(idx++);
                entry.AvgGBufferIndexCount = reader.GetFloat(idx++);
                entry.MaxGBufferIndexCount = reader.GetFloat(idx++);

                // Only the object and drawcall aggregates are checked for NULL, which they become
                // when every sample in a group has NULL oc or dcc; such properties keep their
                // default value. The first check uses idx as left by the last idx++, and each
                // later one pre-increments to reach the next column.
                if (reader[idx] != DBNull.Value)
                {
                    entry.MinObjectCount = reader.GetFloat(idx);
                }
                if (reader[++idx] != DBNull.Value)
                {
                    entry.AvgObjectCount = reader.GetFloat(idx);
                }
                if (reader[++idx] != DBNull.Value)
                {
                    entry.MaxObjectCount = reader.GetFloat(idx);
                }
                if (reader[++idx] != DBNull.Value)
                {
                    entry.MinDrawcallCount = reader.GetFloat(idx);
                }
                if (reader[++idx] != DBNull.Value)
                {
                    entry.AvgDrawcallCount = reader.GetFloat(idx);
                }
                if (reader[++idx] != DBNull.Value)
                {
                    entry.MaxDrawcallCount = reader.GetFloat(idx);
                }

                missionStats.Add(entry);
            }
            // The reader is closed and the command disposed before QueryCheckpoints issues a
            // second command on the same connection.
            reader.Close();
            vertCmd.Dispose();

            // Checkpoints are fetched once for all missions, and each mission keeps the rows whose
            // name is equal by ordinal string comparison. A mission with no matching rows gets an
            // empty list, and checkpoint rows whose name matches no mission are not returned.
            IEnumerable<MissionCheckpointPerformance> checkpoints = QueryCheckpoints(conn, parameters);
            foreach (MissionPerformance result in missionStats)
            {
                result.CheckpointPerformances = new List<MissionCheckpointPerformance>();

                foreach (MissionCheckpointPerformance cp in checkpoints.Where(cp => cp.MissionName == result.MissionName))
                {
                    result.CheckpointPerformances.Add(cp);
                }
            }

            return missionStats;
        }

        /// <summary>
        /// Queries the vertica database for a breakdown of framerate for each checkpoint in each mission.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private List<MissionCheckpointPerformance> QueryCheckpoints(VerticaConnection conn,
            MissionPerformanceParams parameters)
        {
            // Repeats Generate's query with the same filters and clamps, adding dl.chk as
            // Checkpoint and grouping by it, so each mission's totals split into one row per
            // checkpoint value. Filter edits belong in both methods, or the per-checkpoint rows
            // stop adding up to the mission rows.
            uint buildConfigId = StringHashUtil.atStringHash(parameters.BuildConfig.ToString(), 0);
            String schemaName = Conversion.PlatformToSchema(parameters.Platform);

            List<String> framerateClamping = new List<String>();

            StringBuilder command = new StringBuilder();
            command.Append("SELECT ");
            command.Append("     MissionStats.Mission AS Mission, ");
            command.Append("     FpsStats.Checkpoint AS Checkpoint, ");
            command.Append("     COUNT(fps) AS SampleSize, ");
            command.Append("     MIN(fps) AS MinFps, AVG(fps) AS AvgFps, MAX(fps) AS MaxFps, ");
            command.Append("     MIN(ut) AS MinUpdateTime, AVG(ut) AS AvgUpdateTime, MAX(ut) AS MaxUpdateTime, ");
            command.Append("     MIN(dt) AS MinDrawTime, AVG(dt) AS AvgDrawTime, MAX(dt) AS MaxDrawTime, ");
            command.Append("     MIN(gt) AS MinGpuTime, AVG(gt) AS AvgGpuTime, MAX(gt) AS MaxGpuTime, ");
            command.Append("     MIN(idx) AS MinIndexCount, AVG(idx) AS AvgIndexCount, MAX(idx) AS MaxIndexCount, ");
            command.Append("     MIN(gidx) AS MinGBufferIndexCount, AVG(gidx) AS AvgGBufferIndexCount, MAX(gidx) AS MaxGBufferIndexCount, ");
            command.Append("     MIN(oc) AS MinObjectCount, AVG(oc) AS AvgObjectCount, MAX(oc) AS MaxObjectCount, ");
            command.Append("     MIN(dcc) AS MinDrawcallCount, AVG(dcc) AS AvgDrawcallCount, MAX(dcc) AS MaxDrawcallCount ");

            command.Append("FROM (");
            command.Append("     SELECT ");
            command.Append("     h.mid AS mid, h.AccountId AS AccountId, ");
            // The trailing comma is needed because Checkpoint follows here as the last plain
            // column, ahead of any percentile fragments.
            command.Append("     dl.fps AS fps, dl.ut AS ut, dl.dt AS dt, dl.gt AS gt, dl.idx AS idx, dl.gidx AS gidx, dl.oc AS oc, dl.dcc AS dcc,");
            command.Append("     dl.chk AS Checkpoint ");

            // Percentiles are still partitioned by dl.cut over the same filtered rows, not by
            // checkpoint, so the clamp thresholds come out the same as in Generate.
            if (parameters.LowerPercentileClamp > 0)
            {
                command.Append(string.Format(CultureInfo.InvariantCulture, ", PERCENTILE_DISC({0}) WITHIN GROUP(ORDER BY dl.fps) OVER (PARTITION BY dl.cut) AS LowerFpsPercentile ",
                    parameters.LowerPercentileClamp / 100.0));
                framerateClamping.Add("fps > LowerFpsPercentile");
            }

            if (parameters.UpperPercentileClamp < 100)
            {
                command.Append(string.Format(CultureInfo.InvariantCulture, ", PERCENTILE_DISC({0}) WITHIN GROUP(ORDER BY dl.fps) OVER (PARTITION BY dl.cut) AS UpperFpsPercentile ",
                    parameters.UpperPercentileClamp / 100.0));
                framerateClamping.Add("fps < UpperFpsPercentile");
            }

            command.Append(string.Format("FROM {0}.Telemetry_Gta5Debug_DRAW_LISTS dl ", schemaName));
            command.Append(string.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=dl.SubmissionId ", schemaName));
            command.Append(string.Format("WHERE h.mid!=0 AND h.ver={0} AND dl.build={1} AND dl.gp=0 AND dl.ls=0", parameters.Build, buildConfigId));
            if (parameters.StartHour <= parameters.EndHour)
            {
                command.Append(string.Format(" AND dl.th >= {0} AND dl.th <= {1}", parameters.StartHour, parameters.EndHour));
            }
            else
            {
                command.Append(string.Format(" AND (dl.th >= {0} OR dl.th <= {1})", parameters.StartHour, parameters.EndHour));
            }
            command.Append(") AS FpsStats ");

            // Get name of the Mission
            command.Append("INNER JOIN ");
            command.Append("     (SELECT ");
            command.Append("     h.mid AS mid, h.AccountId AS AccountId, ");
            command.Append("     ms.name AS Mission ");
            command.Append(string.Format("FROM {0}.Telemetry_Gta5Debug_MISSION_STARTED ms ", schemaName));
            command.Append(string.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=ms.SubmissionId ", schemaName));
            command.Append(string.Format("WHERE h.mid!=0 AND h.ver={0} ", parameters.Build));
            command.Append(") AS MissionStats ");
            command.Append("ON FpsStats.mid = MissionStats.mid AND FpsStats.AccountId = MissionStats.AccountId ");

            if (framerateClamping.Any())
            {
                command.Append(string.Format("WHERE {0} ", String.Join(" AND ", framerateClamping)));
            }

            // Samples with a NULL dl.chk form one group of their own under GROUP BY, which the
            // reader below names.
            command.Append("GROUP BY MissionStats.Mission, FpsStats.Checkpoint; ");

            // Execute command
            VerticaCommand vertCmd = conn.CreateCommand();
            vertCmd.CommandText = command.ToString();
            vertCmd.Connection = conn;

            List<MissionCheckpointPerformance> checkpointStats = new List<MissionCheckpointPerformance>();
            VerticaDataReader reader = vertCmd.ExecuteReader(CommandBehavior.Default);
            while (reader.Read())
            {
                int idx = 0;
                MissionCheckpointPerformance entry = new MissionCheckpointPerformance();
                entry.MissionName = reader.GetString(idx++);

                // The checkpoint column is NULL for the group of samples without a chk value, and
                // that group is reported under the name "0". idx is advanced after the branch
                // because neither branch moves it.
                if (reader[idx] != DBNull.Value)
                {
                    entry.CheckpointName = reader.GetString(idx);
                }
                else
                {
                    entry.CheckpointName = "0";
                }
                idx++;

                // From here the columns follow Generate's order, shifted one place by Checkpoint.
                entry.SampleSize = reader.GetInt32(idx++);
                entry.MinFps = reader.GetFloat(idx++);
                entry.AvgFps = reader.GetFloat(idx++);
                entry.MaxFps = reader.GetFloat(idx++);
                entry.MinUpdateTime = reader.GetFloat(idx++);
                entry.AvgUpdateTime = reader.GetFloat(idx++);
                entry.MaxUpdateTime = reader.GetFloat(idx++);
                entry.MinDrawTime = reader.GetFloat(idx++);
                entry.AvgDrawTime = reader.GetFloat(idx++);
                entry.MaxDrawTime = reader.GetFloat(idx++);
                entry.MinGpuTime = reader.GetFloat(idx++);
                entry.AvgGpuTime = reader.GetFloat(idx++);
                entry.MaxGpuTime = reader.GetFloat(idx++);
                entry.MinIndexCount = reader.GetFloat(idx++);
                entry.AvgIndexCount = reader.GetFloat(idx++);
                entry.MaxIndexCount = reader.GetFloat(idx++);
                entry.MinGBufferIndexCount = reader.GetFloat(idx++);
                entry.AvgGBufferIndexCount = reader.GetFloat(idx++);
                entry.MaxGBufferIndexCount = reader.GetFloat(idx++);

                // NULL handling for the object and drawcall aggregates matches Generate, with the
                // same first read at idx and pre-increments after it.
                if (reader[idx] != DBNull.Value)
                {
                    entry.MinObjectCount = reader.GetFloat(idx);
                }
                if (reader[++idx] != DBNull.Value)
                {
                    entry.AvgObjectCount = reader.GetFloat(idx);
                }
                if (reader[++idx] != DBNull.Value)
                {
                    entry.MaxObjectCount = reader.GetFloat(idx);
                }
                if (reader[++idx] != DBNull.Value)
                {
                    entry.MinDrawcallCount = reader.GetFloat(idx);
                }
                if (reader[++idx] != DBNull.Value)
                {
                    entry.AvgDrawcallCount = reader.GetFloat(idx);
                }
                if (reader[++idx] != DBNull.Value)
                {
                    entry.MaxDrawcallCount = reader.GetFloat(idx);
                }

                checkpointStats.Add(entry);
            }
            reader.Close();
            vertCmd.Dispose();

            return checkpointStats;
        }
        #endregion // Methods
    }
}
