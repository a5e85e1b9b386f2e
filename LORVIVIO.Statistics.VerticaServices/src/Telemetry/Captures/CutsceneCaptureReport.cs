/*
 * Builds a per-zone cutscene capture report from telemetry in the Vertica schema that the
 * request's platform selects. Generate creates one HistoricalZoneResults for the zone hash and
 * fills its FPS, frametime, CPU, GPU and thread collections from five lazy retrieval methods. Each
 * of those methods joins one capture table to the header table on SubmissionId and filters by
 * zone. Each row carries the header's numeric build version, which ConvertBuildVersionToIdentifier
 * turns into the string key that Generate files the row under. The class is exported through MEF
 * as an IVerticaReport and passes ReportNames.CutsceneCaptureReport to its base as its name.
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
using LORVIVIO.Model.Statistics.Captures;
using LORVIVIO.Model.Statistics.Captures.Historical;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Captures
{
    /// <summary>
    /// Cutscene Capture Report.
    /// </summary>
    [Export(typeof(LORVIVIO.Statistics.Common.Vertica.Report.IVerticaReport))]
    internal class CutsceneCaptureReport : VerticaReportBase<HistoricalZoneResults, CutsceneCaptureParams>
    {
        #region Private Classes

        /// <summary>
        /// Build average/standard deviation result.
        /// </summary>
        private class BasicResult
        {
            /// <summary>
            /// Holds the formatted build identifier from ConvertBuildVersionToIdentifier, not the
            /// raw header version number.
            /// </summary>
            public String Build { get; set; }
            /// <summary>
            /// Average and StandardDeviation come straight from the capture row's avg and std
            /// columns; this class does no aggregation across submissions.
            /// </summary>
            public float Average { get; set; }
            public float StandardDeviation { get; set; }
        }

        /// <summary>
        /// Build CPU Result (with build identifier)
        /// </summary>
        private class BuildCpuResult : CpuResult
        {
            /// <summary>
            /// Carries the build key alongside the inherited CPU fields so Generate can file the
            /// row under it.
            /// </summary>
            public String Build { get; set; }
        }

        /// <summary>
        /// Build GPU Result (with build identifier)
        /// </summary>
        private class BuildGpuResult : GpuResult
        {
            /// <summary>
            /// Carries the build key alongside the inherited GPU fields so Generate can file the
            /// row under it.
            /// </summary>
            public String Build { get; set; }
        }

        /// <summary>
        /// Build Thread Result (with build identifier)
        /// </summary>
        private class BuildThreadResult : ThreadResult
        {
            /// <summary>
            /// Carries the build key alongside the inherited thread fields so Generate can file the
            /// row under it.
            /// </summary>
            public String Build { get; set; }
        }

        #endregion // Private Classes

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public CutsceneCaptureReport()
            : base(ReportNames.CutsceneCaptureReport)
        {
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Generate the report data-structure.
        /// </summary>
        protected override HistoricalZoneResults Generate(VerticaConnection conn, CutsceneCaptureParams parameters)
        {
            // Results are labelled with the zone hash as text, the same value every query below
            // filters on, so each row added here belongs to this zone.
            HistoricalZoneResults results = new HistoricalZoneResults(parameters.ZoneHash.ToString());

            // FPS, MS/Frame
            foreach (BasicResult stat in RetrieveFpsResults(conn, parameters))
            {
                // AddResult is called once per joined row. The queries do not group, so a build
                // with several submissions for this zone is passed here several times.
                results.FpsResults.AddResult(stat.Build, stat.Average, stat.StandardDeviation);
            }
            foreach (BasicResult stat in RetrieveFrametimeResults(conn, parameters))
            {
                results.FrametimeResults.AddResult(stat.Build, stat.Average, stat.StandardDeviation);
            }

            // CPU, GPU and Thread
            foreach (BuildCpuResult stat in RetrieveCpuResults(conn, parameters))
            {
                // The whole row object is handed over, so its name, set, min, max, average and
                // deviation go with it; here Build only serves as the key.
                results.CpuResults.AddResult(stat.Build, stat);
            }
            foreach (BuildGpuResult stat in RetrieveGpuResults(conn, parameters))
            {
                results.GpuResults.AddResult(stat.Build, stat);
            }
            foreach (BuildThreadResult stat in RetrieveThreadResults(conn, parameters))
            {
                results.ThreadResults.AddResult(stat.Build, stat);
            }

            return (results);
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Retrieve FPS results for a cutscene capture request.
        /// </summary>
        private IEnumerable<BasicResult> RetrieveFpsResults(VerticaConnection conn, CutsceneCaptureParams parameters)
        {
            // The platform picks the schema, and both tables in the query are qualified with it,
            // so header and capture data come from the same platform.
            String schema = Conversion.PlatformToSchema(parameters.Platform);
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("     h.ver AS Build, ");
            sb.Append("     c.avg AS Avg, ");
            sb.Append("     c.std AS Std ");
            sb.Append(String.Format("FROM {0}.Telemetry_Gta5Debug_CAPTURE_FPS c ", schema));
            sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=c.SubmissionId ", schema));
            // Only the zone is filtered, so rows from every build are returned and Generate
            // separates them by build key.
            sb.Append(String.Format("WHERE c.zone={0};", parameters.ZoneHash));

            using (VerticaCommand command = conn.CreateCommand())
            {
                command.CommandText = sb.ToString();
                command.Connection = conn;

                // Each yield hands back one row before the next is read, so the command and reader
                // stay open until the caller stops enumerating or finishes.
                using (VerticaDataReader dr = command.ExecuteReader(CommandBehavior.Default))
                {
                    while (dr.Read())
                    {
                        // Ordinals follow the SELECT list: 0 Build, 1 Avg, 2 Std. Reordering the
                        // SELECT columns without changing these reads would put values into the
                        // wrong properties.
                        int idx = 0;
                        BasicResult stat = new BasicResult();
                        // h.ver is read as an unsigned 32-bit value before it is formatted into
                        // the build key.
                        stat.Build = ConvertBuildVersionToIdentifier(dr.GetUInt32(idx++));
                        stat.Average = dr.GetFloat(idx++);
                        stat.StandardDeviation = dr.GetFloat(idx++);
                        yield return (stat);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieve frametime results for a cutscene capture request.
        /// </summary>
        private IEnumerable<BasicResult> RetrieveFrametimeResults(VerticaConnection conn, CutsceneCaptureParams parameters)
        {
            String schema = Conversion.PlatformToSchema(parameters.Platform);
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("     h.ver AS Build, ");
            sb.Append("     c.avg AS Avg, ");
            sb.Append("     c.std AS Std ");
            // This query has the same shape as the FPS query and differs only in the capture
            // table, so the column order and the reads below match RetrieveFpsResults.
            sb.Append(String.Format("FROM {0}.Telemetry_Gta5Debug_CAPTURE_MSPERFRAME c ", schema));
            sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=c.SubmissionId ", schema));
            sb.Append(String.Format("WHERE c.zone={0};", parameters.ZoneHash));

            using (VerticaCommand command = conn.CreateCommand())
            {
                command.CommandText = sb.ToString();
                command.Connection = conn;

                using (VerticaDataReader dr = command.ExecuteReader(CommandBehavior.Default))
                {
                    while (dr.Read())
                    {
                        int idx = 0;
                        BasicResult stat = new BasicResult();
                        stat.Build = ConvertBuildVersionToIdentifier(dr.GetUInt32(idx++));
                        stat.Average = dr.GetFloat(idx++);
                        stat.StandardDeviation = dr.GetFloat(idx++);
                        yield return (stat);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieve CPU results for a cutscene capture request.
        /// </summary>
        private IEnumerable<BuildCpuResult> RetrieveCpuResults(VerticaConnection conn, CutsceneCaptureParams parameters)
        {
            String schema = Conversion.PlatformToSchema(parameters.Platform);
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("     h.ver AS Build, ");
            sb.Append("     c.name AS Name, ");
            sb.Append("     c.set AS Set, ");
            sb.Append("     c.min AS Min, ");
            sb.Append("     c.max AS Max, ");
            sb.Append("     c.avg AS Avg, ");
            sb.Append("     c.std AS Std ");
            // The query returns seven columns in this order: build, name, set, min, max, avg, std.
            // The ordinal reads below depend on that order.
            sb.Append(String.Format("FROM {0}.Telemetry_Gta5Debug_CAPTURE_CPU c ", schema));
            sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=c.SubmissionId ", schema));
            sb.Append(String.Format("WHERE c.zone={0};", parameters.ZoneHash));

            using (VerticaCommand command = conn.CreateCommand())
            {
                command.CommandText = sb.ToString();
                command.Connection = conn;

                using (VerticaDataReader dr = command.ExecuteReader(CommandBehavior.Default))
                {
                    while (dr.Read())
                    {
                        int idx = 0;
                        BuildCpuResult stat = new BuildCpuResult();
                        stat.Build = ConvertBuildVersionToIdentifier(dr.GetUInt32(idx++));
                        // Name and Set are read as unsigned integers and kept as their decimal
                        // text.
                        stat.Name = dr.GetUInt32(idx++).ToString();
                        stat.Set = dr.GetUInt32(idx++).ToString();
                        stat.Min = dr.GetFloat(idx++);
                        stat.Max = dr.GetFloat(idx++);
                        stat.Average = dr.GetFloat(idx++);
                        stat.StandardDeviation = dr.GetFloat(idx++);
                        yield return (stat);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieve GPU results for a cutscene capture request.
        /// </summary>
        private IEnumerable<BuildGpuResult> RetrieveGpuResults(VerticaConnection conn, CutsceneCaptureParams parameters)
        {
            String schema = Conversion.PlatformToSchema(parameters.Platform);
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("     h.ver AS Build, ");
            sb.Append("     c.name AS Name, ");
            sb.Append("     c.time AS Time ");
            // GPU rows have only three columns: build, name and a single time value, with no min,
            // max or deviation.
            sb.Append(String.Format("FROM {0}.Telemetry_Gta5Debug_CAPTURE_GPU c ", schema));
            sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=c.SubmissionId ", schema));
            sb.Append(String.Format("WHERE c.zone={0};", parameters.ZoneHash));

            using (VerticaCommand command = conn.CreateCommand())
            {
                command.CommandText = sb.ToString();
                command.Connection = conn;

                using (VerticaDataReader dr = command.ExecuteReader(CommandBehavior.Default))
                {
                    while (dr.Read())
                    {
                        int idx = 0;
                        BuildGpuResult stat = new BuildGpuResult();
                        stat.Build = ConvertBuildVersionToIdentifier(dr.GetUInt32(idx++));
                        stat.Name = dr.GetUInt32(idx++).ToString();
                        // Time is the third column, at ordinal 2, after the build and the name.
                        stat.Time = dr.GetFloat(idx++);
                        yield return (stat);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieve thread results for a cutscene capture request.
        /// </summary>
        private IEnumerable<BuildThreadResult> RetrieveThreadResults(VerticaConnection conn, CutsceneCaptureParams parameters)
        {
            String schema = Conversion.PlatformToSchema(parameters.Platform);
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            sb.Append("     h.ver AS Build, ");
            sb.Append("     c.name AS Name, ");
            sb.Append("     c.min AS Min, ");
            sb.Append("     c.max AS Max, ");
            sb.Append("     c.avg AS Avg, ");
            sb.Append("     c.std AS Std ");
            // The thread query is like the CPU query but has no set column, so after Name every
            // ordinal is one lower than in RetrieveCpuResults.
            sb.Append(String.Format("FROM {0}.Telemetry_Gta5Debug_CAPTURE_THREAD c ", schema));
            sb.Append(String.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=c.SubmissionId ", schema));
            sb.Append(String.Format("WHERE c.zone={0};", parameters.ZoneHash));

            VerticaCommand command = conn.CreateCommand();
            command.CommandText = sb.ToString();
            command.Connection = conn;

            VerticaDataReader dr = command.ExecuteReader(CommandBehavior.Default);
            while (dr.Read())
            {
                int idx = 0;
                BuildThreadResult stat = new BuildThreadResult();
                stat.Build = ConvertBuildVersionToIdentifier(dr.GetUInt32(idx++));
                // Name is read as an unsigned integer and kept as its decimal text, as in the CPU
                // and GPU rows.
                stat.Name = dr.GetUInt32(idx++).ToString();
                stat.Min = dr.GetFloat(idx++);
                stat.Max = dr.GetFloat(idx++);
                stat.Average = dr.GetFloat(idx++);
                stat.StandardDeviation = dr.GetFloat(idx++);
                yield return (stat);
            }
        }

        /// <summary>
        /// Convert a build number to the build identifier format we use.
        /// </summary>
        private String ConvertBuildVersionToIdentifier(UInt32 version)
        {
            // The low four bits hold the minor part and the remaining bits the major part. For
            // example, 37 gives major 37 >> 4 = 2 and minor 37 - (2 << 4) = 5, so "2.5".
            UInt32 major = version >> 4;
            UInt32 minor = (version - (major << 4));
            // A zero minor is dropped, so 32 yields just "2". Minor ranges from 0 to 15, so "2.10"
            // comes from version 42 and is not the same build as "2.1", which comes from 33.
            if (0 != minor)
                return (String.Format("{0}.{1}", major, minor));
            else
                return (major.ToString());
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Captures namespace
