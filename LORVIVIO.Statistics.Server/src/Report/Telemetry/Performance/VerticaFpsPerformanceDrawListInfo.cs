namespace LORVIVIO.Statistics.Server.Report.Telemetry.Performance
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using LORVIVIO.ManagedRage;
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
    /// The Vertica Fps performance report for draw list info.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class VerticaFpsPerformanceDrawListInfo :
        VerticaPerformanceReportBase<List<FpsPerformanceDrawListInfoStat>>
    {
        #region Fields
        /// <summary>
        /// The name for this report used when accessing the report type.
        /// </summary>
        private const string c_name = "VerticaFpsDrawListPerformance";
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
        /// Gets or sets the draw list name.
        /// </summary>
        [ReportParameter(Required = true)]
        public string DrawListName { get; set; }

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
        /// Initializes a new instance of the <see cref="VerticaFpsPerformanceDrawListInfo"/> class.
        /// </summary>
        public VerticaFpsPerformanceDrawListInfo()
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
        protected override List<FpsPerformanceDrawListInfoStat> Generate(
            IRepositoryLocator locator, 
            LORVIVIO.Base.Logging.ILog log, 
            IServer server)
        {
            // Same filters as the plain frame-rate report, plus the draw list, which is sent as a
            // hash rather than as its name.
            FpsDrawListPerformanceParams reportParams = new FpsDrawListPerformanceParams();
            reportParams.Build = ConvertBuildIdentifierToVersion(this.BuildIdentifier);
            reportParams.Platform = ConvertPlatformToTELLAVOPlatform(this.Platform);
            // uint.Parse throws on a null, empty, negative or non-numeric level identifier, so the
            // report fails before any query is sent.
            reportParams.Level = uint.Parse(this.LevelIdentifier);
            reportParams.Resolution = this.Resolution;
            reportParams.GameType = this.GameType;
            reportParams.BuildConfig = this.BuildConfig;
            reportParams.AutomatedTestNumber = this.AutomatedTestNumber;
            // The draw list name is hashed with a starting value of 0, so the stored data must
            // have been hashed the same way for rows to match; the name's exact spelling and case
            // decide the hash.
            reportParams.DrawList = StringHashUtil.atStringHash(this.DrawListName, 0u);
            reportParams.OffMissionAndCutsceneOnly = this.OffMissionAndCutsceneOnly;

            List<FpsPerformanceDrawListInfoStat> result = null;
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // The cast assumes the server returns a list of FpsPerformanceDrawListInfoStat for
                // this report name.
                result =
                    (List<FpsPerformanceDrawListInfoStat>)client.RunReport(
                        ReportNames.FpsDrawListPerformanceReport, reportParams);
            }

            // Rows are returned without any name lookup, and null if the server sent none.
            return result;
        }
        #endregion Overridden Methods
    } // LORVIVIO.Statistics.Server.Report.Telemetry.Performance.VerticaFpsPerformanceDrawListInfo {Class}
} // LORVIVIO.Statistics.Server.Report.Telemetry.Performance {Namespace}
