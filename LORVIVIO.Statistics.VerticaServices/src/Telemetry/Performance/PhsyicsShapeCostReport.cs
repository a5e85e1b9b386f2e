/*
 * Builds one Vertica query that buckets shape-test cost samples into a square grid on their x and
 * y coordinates and returns, for each grid cell, the sample count and the minimum, average and
 * maximum cost. Samples are limited to the requested build version and level, and tables are taken
 * from the platform's schema.
 */
using LORVIVIO.Statistics.VerticaServices.Util;

namespace LORVIVIO.Statistics.VerticaServices.Report.Telemetry.Performance
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Data;
    using System.Text;
    using LORVIVIO.Statistics.Common.Model.Telemetry.Performance;
    using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
    using LORVIVIO.Statistics.Common.Vertica.Report;
    using Vertica.Data.VerticaClient;

    /// <summary>
    /// Running the Physics Shape Cost report through a connection and parameters will return an IList of PhysicsShapeTestStatDto
    /// </summary>
    [Export(typeof(IVerticaReport))]
    internal class PhsyicsShapeCostReport : VerticaReportBase<List<PhysicsShapeTestStat>, PhysicsShapeCostParams>
    {
        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="PhsyicsShapeCostReport"/> class.
        /// </summary>
        public PhsyicsShapeCostReport()
            : base(Statistics.Common.Vertica.Report.ReportNames.PhsyicsShapeCostReport)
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
        protected override List<PhysicsShapeTestStat> Generate(VerticaConnection conn,
            PhysicsShapeCostParams parameters)
        {
            string schemaName = Conversion.PlatformToSchema(parameters.Platform);

            StringBuilder command = new StringBuilder();
            command.Append("SELECT ");
            // Each coordinate is snapped down to a multiple of Resolution, so X and Y give the
            // lower corner of a cell; e.g. Resolution 50 and x 123 gives FLOOR(2.46)*50 = 100.
            command.Append(string.Format("FLOOR(psc.x / {0})*{0} AS X, ", parameters.Resolution));
            command.Append(string.Format("FLOOR(psc.y / {0})*{0} AS Y, ", parameters.Resolution));
            command.Append("COUNT(psc.SubmissionId) AS SampleSize, ");
            // Min and Max are taken over each sample's own min and max columns, while Avg is the
            // plain mean of the per-sample averages, so every sample's average counts equally.
            command.Append("MIN(psc.min) AS Min, AVG(psc.avg) AS Avg, MAX(psc.max) AS Max ");
            command.Append(string.Format("FROM {0}.Telemetry_Gta5Debug_SHAPETEST_COST psc ", schemaName));
            command.Append(string.Format("INNER JOIN {0}.Telemetry_Gta5_header h on h.SubmissionId=psc.SubmissionId ", schemaName));
            command.Append(string.Format("WHERE h.ver={0} AND h.lvl={1} ", parameters.Build, parameters.Level));
            // The GROUP BY repeats the bucket expressions exactly, so any change to the formula in
            // the SELECT needs the same change here.
            command.Append(string.Format("GROUP BY FLOOR(psc.x / {0})*{0}, FLOOR(psc.y / {0})*{0};", parameters.Resolution));

            VerticaCommand vertCmd = conn.CreateCommand();
            vertCmd.CommandText = command.ToString();
            vertCmd.Connection = conn;

            List<PhysicsShapeTestStat> stats = new List<PhysicsShapeTestStat>();
            VerticaDataReader reader = vertCmd.ExecuteReader(CommandBehavior.Default);
            // Columns are read by position in SELECT order: X, Y, SampleSize, Min, Avg, Max.
            while (reader.Read())
            {
                int idx = 0;
                PhysicsShapeTestStat phys = new PhysicsShapeTestStat();
                phys.X = reader.GetFloat(idx++);
                phys.Y = reader.GetFloat(idx++);
                phys.SampleSize = reader.GetInt32(idx++);
                phys.Min = reader.GetFloat(idx++);
                phys.Avg = reader.GetFloat(idx++);
                phys.Max = reader.GetFloat(idx++);
                stats.Add(phys);
            }

            return stats;
        }
        #endregion // Methods
    }
}
