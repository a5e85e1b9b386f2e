namespace LORVIVIO.Statistics.Server.Report.Telemetry.Performance
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using LORVIVIO.Base.Logging;
    using LORVIVIO.Statistics.Common.Config;
    using LORVIVIO.Statistics.Common.Dto.GameAssets;
    using LORVIVIO.Statistics.Common.Model.Telemetry.Performance;
    using LORVIVIO.Statistics.Common.Report;
    using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
    using LORVIVIO.Statistics.Common.Vertica.Report;
    using LORVIVIO.Statistics.Server.Repository;

    /// <summary>
    /// Runs the &quot;Physics Shape Cost&quot; report off the vertica database.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class VerticaPhysicsShapeCostReport : VerticaReportBase<List<PhysicsShapeTestStat>>
    {
        #region Constants

        /// <summary>
        /// The friendly name for this report.
        /// </summary>
        private const string c_name = "VerticaPhysicsShapeCost";

        #endregion Constants

        #region Properties

        /// <summary>
        /// Gets or sets the build identifier for the build we want to generate this
        /// report for.
        /// </summary>
        [ReportParameter(Required = true)]
        public string BuildIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the platform name for the platform we want to generate this
        /// report for.
        /// </summary>
        [ReportParameter(Required = true)]
        public string PlatformName { get; set; }

        /// <summary>
        /// Gets the platform we want to generate this report for in its proper
        /// form.
        /// </summary>
        public LORVIVIO.Platform.Platform Platform
        {
            // An unrecognised or null platform name falls back to Independent instead of failing
            // the report.
            get
            {
                LORVIVIO.Platform.Platform result;
                if (Enum.TryParse(this.PlatformName, out result))
                {
                    return result;
                }

                return LORVIVIO.Platform.Platform.Independent;
            }
        }

        /// <summary>
        /// Gets or sets the identifier for the level we want to generate this report for.
        /// </summary>
        [ReportParameter(Required = true)]
        public string LevelIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the resolution for the report.
        /// </summary>
        [ReportParameter(Required = true)]
        public uint Resolution { get; set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="VerticaPhysicsShapeCostReport"/> class.
        /// </summary>
        public VerticaPhysicsShapeCostReport()
            : base(VerticaPhysicsShapeCostReport.c_name)
        {
        }

        #endregion Constructor

        /// <summary>
        /// The main method of the report. This generates the reports.
        /// </summary>
        /// <param name="locator">
        /// A repository locator object that can be used to get a connection
        /// to the data store.
        /// </param>
        /// <param name="log">
        /// A valid (non-null) object which implements the <see cref="ILog"/>
        /// interface.
        /// </param>
        /// <param name="server">
        /// The server that should be used to create the connection to vertica.
        /// </param>
        /// <returns>
        /// A collection newly created report object.
        /// </returns>
        protected override List<PhysicsShapeTestStat> Generate(
            IRepositoryLocator locator, ILog log, IServer server)
        {
            // This report derives from VerticaReportBase, not the performance base, so it declares
            // its own build and platform parameters.
            PhysicsShapeCostParams args = new PhysicsShapeCostParams();
            args.Build =
                VerticaPhysicsShapeCostReport.ConvertBuildIdentifierToVersion(this.BuildIdentifier);
            args.Platform =
                VerticaPhysicsShapeCostReport.ConvertPlatformToTELLAVOPlatform(this.Platform);
            // uint.Parse throws on a level identifier that is empty, non-numeric, negative or
            // larger than uint allows, and so aborts the report.
            args.Level = uint.Parse(this.LevelIdentifier);
            args.Resolution = this.Resolution;

            // The result is returned from inside the using block; the client is still disposed
            // after the value is read.
            using (LORVIVIO.Statistics.Client.Vertica.Client.ReportClient client = new LORVIVIO.Statistics.Client.Vertica.Client.ReportClient(server.VerticaServer))
            {
                // No name lookup is done here, so the stats come back exactly as Vertica produced
                // them, and a null result is returned as null.
                return
                    (List<PhysicsShapeTestStat>)
                        client.RunReport(ReportNames.PhsyicsShapeCostReport, args);
            }
        }
    } // LORVIVIO.Statistics.Server.Report.Telemetry.Performance.VerticaPhysicsShapeCostReport {Class}
} // LORVIVIO.Statistics.Server.Report.Telemetry.Performance {Namespace}
