namespace LORVIVIO.Statistics.Server.Report.Telemetry.Performance
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using NHibernate.Criterion;
    using LORVIVIO.Statistics.Client.Vertica.Client;
    using LORVIVIO.Statistics.Common.Config;
    using LORVIVIO.Statistics.Common.Model.Telemetry.Performance;
    using LORVIVIO.Statistics.Common.Report;
    using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
    using LORVIVIO.Statistics.Common.Vertica.Report;
    using LORVIVIO.Statistics.Domain.Entities.GameAssets;
    using LORVIVIO.Statistics.Server.Repository;
    using CommonPlatform = LORVIVIO.Platform;

    /// <summary>
    /// The Vertica Cutscene Performance Report.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class VerticaCutscenePerformanceReport :
        VerticaPerformanceReportBase<List<CutscenePerformance>>
    {
        #region Fields
        /// <summary>
        /// The name for this report.
        /// </summary>
        private const string c_name = "VerticaCutscenePerformance";
        #endregion Fields

        #region Properties
        /// <summary>
        /// Gets or sets the percentile below which collections will be clamped.
        /// </summary>
        [ReportParameter(Required=true)]
        public uint LowerPercentileClamp { get; set; }

        /// <summary>
        /// Gets or sets the percentile above which collections will be clamped.
        /// </summary>
        [ReportParameter(Required = true)]
        public uint UpperPercentileClamp { get; set; }

        /// <summary>
        /// Gets or sets the start hour to limit the time range to.
        /// </summary>
        [ReportParameter(Required = true)]
        public uint StartHour { get; set; }

        /// <summary>
        /// Gets or sets the end hour to limit the time range to.
        /// </summary>
        [ReportParameter(Required = true)]
        public uint EndHour { get; set; }
        #endregion Properties

        #region Constructor(s)
        /// <summary>
        /// Initializes a new instance of the <see cref="VerticaCutscenePerformanceReport"/> class.
        /// </summary>
        public VerticaCutscenePerformanceReport()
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
        protected override List<CutscenePerformance> Generate(
            IRepositoryLocator locator, 
            LORVIVIO.Base.Logging.ILog log, 
            IServer server)
        {
            // The parameters object is filled from this report's properties and sent as one
            // request; every field must be set before RunReport, since the report client reads it
            // only once.
            CutscenePerformanceParams reportParams = new CutscenePerformanceParams();
            reportParams.Build = ConvertBuildIdentifierToVersion(this.BuildIdentifier);
            reportParams.Platform = ConvertPlatformToTELLAVOPlatform(this.Platform);
            reportParams.BuildConfig = this.BuildConfig;
            reportParams.LowerPercentileClamp = this.LowerPercentileClamp;
            reportParams.UpperPercentileClamp = this.UpperPercentileClamp;
            reportParams.StartHour = this.StartHour;
            reportParams.EndHour = this.EndHour;

            List<CutscenePerformance> result = null;
            // The client is disposed as soon as the query returns, so the name lookups below run
            // without holding the database connection open.
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // The cast assumes the server returns a list of CutscenePerformance for this
                // report name; any other type throws InvalidCastException here.
                result =
                    (List<CutscenePerformance>)client.RunReport(ReportNames.CutscenePerformanceReport, reportParams);
            }

            // A null result skips the name lookup and is returned unchanged; an empty list loads
            // the cutscene table but changes nothing.
            if (result != null)
            {
                DetachedCriteria cutsceneCriteria = DetachedCriteria.For<Cutscene>();
                IList<Cutscene> cutsceneEntities = locator.FindAll<Cutscene>(cutsceneCriteria);
                // ToDictionary throws ArgumentException if two cutscene entities share an
                // Identifier, so identifiers must be unique in the table.
                IDictionary<string, string> cutsceneHashNames =
                    cutsceneEntities.ToDictionary(item => item.Identifier, item => item.Name);

                foreach (CutscenePerformance cutscene in result)
                {
                    // Rows whose hash has no matching entity keep the raw hash as their name, so
                    // callers may see a mix of names and hashes.
                    if (cutsceneHashNames.ContainsKey(cutscene.CutsceneName))
                    {
                        cutscene.CutsceneName = cutsceneHashNames[cutscene.CutsceneName];
                    }
                    else
                    {
                        // An unknown hash is logged once per row, so a hash repeated across rows
                        // produces repeated warnings.
                        log.Warning(
                            "Unknown cutscene hash encountered in data returned from Vertica. Hash: {0}",
                            cutscene.CutsceneName);
                    }
                }
            }

            return result;
        }
        #endregion Overridden Methods
    } // LORVIVIO.Statistics.Server.Report.Telemetry.Performance.VerticaCutscenePerformanceReport {Class}
} // LORVIVIO.Statistics.Server.Report.Telemetry.Performance {Namespace}
