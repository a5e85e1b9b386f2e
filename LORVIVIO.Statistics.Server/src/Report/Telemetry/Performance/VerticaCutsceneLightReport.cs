/*
 * Fetches cutscene lighting statistics for one build and platform from Vertica and replaces each
 * row's cutscene identifier with the cutscene's name. Base class helpers convert the build
 * identifier and platform. The optional depth-of-field and approval flags are passed through
 * unchanged. The names come from a lookup built over all Cutscene assets the locator finds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NHibernate.Criterion;
using LORVIVIO.Base.Logging;
using LORVIVIO.Platform;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.Telemetry.Debug;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Performance
{
    [Export(typeof(IStatsReport))]
    internal class VerticaCutsceneLightReport : VerticaReportBase<List<CutsceneLightStat>>
    {
        #region Constants

        private const String c_name = "VerticaCutsceneLights";

        #endregion

        #region Properties

        [ReportParameter(Required = true)]
        public string BuildIdentifier { get; set; }

        [ReportParameter(Required = true)]
        public string PlatformName { get; set; }
        /// <summary>
        /// Parsing is case-sensitive. A name that does not parse, including null, falls back to
        /// Platform.Independent instead of failing, so the report still runs with that value.
        /// </summary>
        public LORVIVIO.Platform.Platform Platform
        {
            get
            {
                LORVIVIO.Platform.Platform converted;
                if (Enum.TryParse<LORVIVIO.Platform.Platform>(this.PlatformName, out converted))
                    return converted;
                else
                    return LORVIVIO.Platform.Platform.Independent;
            }
        }

        [ReportParameter]
        public bool? DepthOfFieldActive { get; set; }

        [ReportParameter]
        public bool? CameraApproved { get; set; }

        [ReportParameter]
        public bool? LightingApproved { get; set; }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Default constructor.
        /// </summary>
        public VerticaCutsceneLightReport()
            : base(c_name)
        {
            
        }

        #endregion

        #region Overrides

        protected override List<CutsceneLightStat> Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            // Parse the parameters
            var reportParams = new CutsceneLightParams();
            reportParams.Build = ConvertBuildIdentifierToVersion(this.BuildIdentifier);
            reportParams.Platform = ConvertPlatformToTELLAVOPlatform(this.Platform);
            // The nullable flags are copied as they are, so an unset flag reaches the parameter
            // object as null.
            reportParams.DepthOfFieldActive = this.DepthOfFieldActive;
            reportParams.CameraApproved = this.CameraApproved;
            reportParams.LightingApproved = this.LightingApproved;

            // Request the report and transform
            List<CutsceneLightStat> lightStats = null;
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                lightStats = (List<CutsceneLightStat>)client.RunReport(ReportNames.CutsceneLightsReport, reportParams);
            }

            // Convert the hashes to names
            if (lightStats != null)
            {
                DetachedCriteria cutsceneCriteria = DetachedCriteria.For<Cutscene>();
                IList<Cutscene> gameCutscenes = locator.FindAll<Cutscene>(cutsceneCriteria);
                // ToDictionary throws ArgumentException if two cutscenes share an identifier,
                // which fails the whole report.
                IDictionary<String, String> cutsceneLookup = gameCutscenes.ToDictionary(item => item.Identifier, item => item.Name);

                foreach (CutsceneLightStat item in lightStats)
                {
                    // Rows from Vertica carry the cutscene identifier in CutsceneName. A matched
                    // row is overwritten in place with the name; an unmatched row keeps the
                    // identifier and a warning is logged.
                    if (cutsceneLookup.ContainsKey(item.CutsceneName))
                    {
                        item.CutsceneName = cutsceneLookup[item.CutsceneName];
                    }
                    else
                    {
                        log.Warning("Unknown cutscene hash encountered in data returned from Vertica. Hash: {0}", item.CutsceneName);
                    }
                }
            }
            return (lightStats);
        }

        #endregion // Overrides
    }
}
