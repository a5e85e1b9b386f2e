namespace LORVIVIO.Statistics.Server.Report.Telemetry.Performance
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using LORVIVIO.Statistics.Client.Vertica.Client;
    using LORVIVIO.Statistics.Common;
    using LORVIVIO.Statistics.Common.Config;
    using LORVIVIO.Statistics.Common.Model.Telemetry.Performance;
    using LORVIVIO.Statistics.Common.Report;
    using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
    using LORVIVIO.Statistics.Common.Vertica.Report;
    using LORVIVIO.Statistics.Server.Repository;
    using CommonPlatform = LORVIVIO.Platform;

    /// <summary>
    /// The Vertica Fps Performance Report.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class VerticaFpsPerformance :
        VerticaPerformanceReportBase<List<FpsPerformanceStat>>
    {
        #region Fields
        /// <summary>
        /// The name for this report.
        /// </summary>
        private const string c_name = "VerticaFpsPerformance";
        #endregion Fields

        #region Properties
        /// <summary>
        /// Gets or sets the level identifier.
        /// </summary>
        [ReportParameter(Required = true)]
        public string LevelIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the resolution.
        /// </summary>
        [ReportParameter(Required = true)]
        public uint Resolution { get; set; }

        /// <summary>
        /// Gets or sets the name of the game type.
        /// </summary>
        [ReportParameter(Required = true)]
        public string GameTypeName { get; set; }

        /// <summary>
        /// Gets the game type as an enum.
        /// </summary>
        public GameType GameType
        {
            get
            {
                GameType result;
                // Enum.TryParse is case-sensitive here and also accepts numeric strings; a null,
                // empty or unknown name falls through to the default.
                if (System.Enum.TryParse<GameType>(this.GameTypeName, out result))
                {
                    return result;
                }

                // An unparsable game type silently becomes the enum's zero value rather than
                // failing the report.
                return default(GameType);
            }
        }

        /// <summary>
        /// Gets or sets the automated test number.
        /// </summary>
        [ReportParameter]
        public uint? AutomatedTestNumber { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to filter just the off mission areas
        /// and the cutscenes.
        /// </summary>
        [ReportParameter]
        public bool OffMissionAndCutsceneOnly { get; set; }
        #endregion Properties

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="VerticaFpsPerformance"/> class.
        /// </summary>
        public VerticaFpsPerformance()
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
        protected override List<FpsPerformanceStat> Generate(
            IRepositoryLocator locator, 
            LORVIVIO.Base.Logging.ILog log, 
            IServer server)
        {
            // The request carries the level, resolution, game type and optional test number
            // alongside the common build, platform and config filters.
            FpsPerformanceParams reportParams = new FpsPerformanceParams();
            reportParams.Build = ConvertBuildIdentifierToVersion(this.BuildIdentifier);
            reportParams.Platform = ConvertPlatformToTELLAVOPlatform(this.Platform);
            // uint.Parse throws on a null, empty, negative or non-numeric level identifier, or one
            // above 4294967295, so the report fails before any query is sent.
            reportParams.Level = uint.Parse(this.LevelIdentifier);
            reportParams.Resolution = this.Resolution;
            reportParams.GameType = this.GameType;
            reportParams.BuildConfig = this.BuildConfig;
            // A null test number is passed through unchanged; what the server does with it depends
            // on the report on its side.
            reportParams.AutomatedTestNumber = this.AutomatedTestNumber;
            reportParams.OffMissionAndCutsceneOnly = this.OffMissionAndCutsceneOnly;

            List<FpsPerformanceStat> result = null;
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // The cast assumes the server returns a list of FpsPerformanceStat for this report
                // name; any other type throws InvalidCastException.
                result =
                    (List<FpsPerformanceStat>)client.RunReport(ReportNames.FpsPerformanceReport, reportParams);
            }

            // Rows are returned as the server sent them, with no name lookup, and null if the
            // server sent none.
            return result;
        }
        #endregion Overridden Methods
    } // LORVIVIO.Statistics.Server.Report.Telemetry.Performance.VerticaFpsPerformance {Class}
} // LORVIVIO.Statistics.Server.Report.Telemetry.Performance {Namespace}
