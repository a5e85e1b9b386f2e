namespace LORVIVIO.Statistics.Server.Report.Telemetry.Performance
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using LORVIVIO.Statistics.Client.Vertica.Client;
    using LORVIVIO.Statistics.Common.Config;
    using LORVIVIO.Statistics.Common.Model.Telemetry.Performance;
    using LORVIVIO.Statistics.Common.Report;
    using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
    using LORVIVIO.Statistics.Common.Vertica.Report;
    using LORVIVIO.Statistics.Server.Repository;
    using CommonPlatform = LORVIVIO.Platform;

    /// <summary>
    /// The Vertica Memory Shortfall Report.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class VerticaMemoryShortfallReport :
        VerticaReportBase<List<MemoryShortfallStat>>
    {
        #region Fields
        /// <summary>
        /// The name for this report.
        /// </summary>
        private const string c_name = "VerticaMemoryShortfall";
        #endregion Fields

        #region Properties
        /// <summary>
        /// Gets or sets the build identifier.
        /// </summary>
        [ReportParameter(Required = true)]
        public string BuildIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the name of the platform.
        /// </summary>
        [ReportParameter(Required = true)]
        public string PlatformName { get; set; }

        /// <summary>
        /// Gets the platform as an enum.
        /// </summary>
        public CommonPlatform.Platform Platform
        {
            get
            {
                CommonPlatform.Platform result;
                // Enum.TryParse is case-sensitive here and also accepts numeric strings; a null,
                // empty or unknown platform name falls through to the default.
                if (System.Enum.TryParse<CommonPlatform.Platform>(this.PlatformName, out result))
                {
                    return result;
                }

                // An unparsable platform silently becomes the enum's zero value, so the query runs
                // against that platform instead of failing.
                return default(CommonPlatform.Platform);
            }
        }

        /// <summary>
        /// Gets or sets the level identifer.
        /// </summary>
        [ReportParameter(Required = true)]
        public string LevelIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the resolution.
        /// </summary>
        [ReportParameter(Required = true)]
        public uint Resolution { get; set; }
        #endregion Properties

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="VerticaMemoryShortfallReport"/> class.
        /// </summary>
        public VerticaMemoryShortfallReport()
            : base(c_name)
        {
        }
        #endregion Constructor(s)

        #region Overridden Methods
        /// <summary>
        /// Generates the view model.
        /// </summary>
        /// <param name="locator">
        /// The repository locator used to get repositories to query.
        /// </param>
        /// <param name="log">
        /// The log used to capture any information, warnings or errors that occur during the generation of
        /// the view model.
        /// </param>
        /// <param name="server">
        /// The server that the stats data should be pulled from.
        /// </param>
        /// <returns>
        /// The view model that has been generated using the current parameters specified.
        /// </returns>
        protected override List<MemoryShortfallStat> Generate(
            IRepositoryLocator locator,
            LORVIVIO.Base.Logging.ILog log,
            IServer server)
        {
            // This report defines its own build and platform properties and sends neither build
            // config nor game type.
            MemoryShortfallParams reportParams = new MemoryShortfallParams();
            reportParams.Build = ConvertBuildIdentifierToVersion(this.BuildIdentifier);
            reportParams.Platform = ConvertPlatformToTELLAVOPlatform(this.Platform);
            // uint.Parse throws on a null, empty, negative or non-numeric level identifier, so the
            // report fails before any query is sent.
            reportParams.Level = uint.Parse(this.LevelIdentifier);
            reportParams.Resolution = this.Resolution;

            List<MemoryShortfallStat> result = null;
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // The cast assumes the server returns a list of MemoryShortfallStat for this
                // report name.
                result =
                    (List<MemoryShortfallStat>)client.RunReport(ReportNames.MemoryShortfallReport, reportParams);
            }

            // Rows are returned as the server sent them, with no name lookup, and null if the
            // server sent none.
            return result;
        }
        #endregion Overridden Methods
    } // LORVIVIO.Statistics.Server.Report.Telemetry.Performance.VerticaMemoryShortfallReport {Class}
} // LORVIVIO.Statistics.Server.Report.Telemetry.Performance {Namespace}
