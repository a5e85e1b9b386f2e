/*
 * Fetches per-cutscene performance details for one build, platform and build config from Vertica,
 * then names the draw lists inside them. The build, platform and config come from the base class's
 * string parameters. The percentile clamps and hour range are passed through as given, and the
 * cutscene is sent as a hash of its name. Each returned draw list hash is then resolved through a
 * name lookup built from the DrawList repository.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Platform;
using LORVIVIO.ManagedRage;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Model.Telemetry.Debug;
using LORVIVIO.Statistics.Common.Model.Telemetry.Performance;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using NHibernate.Criterion;
using LORVIVIO.Base.ConfigParser;
using LORVIVIO.Statistics.Server.Extensions;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Performance
{
    [Export(typeof(IStatsReport))]
    internal class VerticaCutscenePerformanceDetailsReport : VerticaPerformanceReportBase<List<CutscenePerformanceDetails>>
    {
        #region Constants

        private const String c_name = "VerticaCutscenePerformanceDetails";

        #endregion

        #region Properties

        [ReportParameter(Required = true)]
        public UInt32 LowerPercentileClamp { get; set; }

        [ReportParameter(Required = true)]
        public UInt32 UpperPercentileClamp { get; set; }

        [ReportParameter(Required = true)]
        public UInt32 StartHour { get; set; }

        [ReportParameter(Required = true)]
        public UInt32 EndHour { get; set; }

        [ReportParameter(Required = true)]
        public string CutsceneName { get; set; }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Default constructor.
        /// </summary>
        public VerticaCutscenePerformanceDetailsReport() 
            : base(c_name) { }
        #endregion

        #region Overrides

        protected override List<CutscenePerformanceDetails> Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            CutscenePerformanceDetailsParams reportParams = new CutscenePerformanceDetailsParams();
            // Platform and BuildConfig are parsed from their names when read, so an unknown name
            // throws ArgumentException here, before any request is made.
            reportParams.Build = ConvertBuildIdentifierToVersion(this.BuildIdentifier);
            reportParams.Platform = ConvertPlatformToTELLAVOPlatform(this.Platform);
            reportParams.BuildConfig = this.BuildConfig;
            // The clamps and hours are forwarded without any range or ordering check in this
            // method.
            reportParams.LowerPercentileClamp = this.LowerPercentileClamp;
            reportParams.UpperPercentileClamp = this.UpperPercentileClamp;
            reportParams.StartHour = this.StartHour;
            reportParams.EndHour = this.EndHour;
            // Vertica receives the hash of CutsceneName, not the name itself.
            reportParams.CutsceneHash = StringHashUtil.atStringHash(CutsceneName, 0);

            List<CutscenePerformanceDetails> zoneStats = null;
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                zoneStats = (List<CutscenePerformanceDetails>)client.RunReport(ReportNames.CutscenePerformanceDetailsReport, reportParams);
            }

            // A null result skips the name lookup and is returned as null.
            if (zoneStats != null)
            {
                IGameAssetRepository<DrawList> drawListRepository = (IGameAssetRepository<DrawList>)locator.GetRepository<DrawList>();
                // Maps each draw list's numeric hash to its name.
                IDictionary<UInt32, String> drawListLookup = drawListRepository.CreateAssetNameLookup();

                foreach (CutscenePerformanceDetails details in zoneStats)
                {
                    foreach (DrawListDetails drawList in details.DrawListDetails)
                    {
                        // Names are written into the draw list entries in place. An unknown hash
                        // leaves DrawListName as returned and is logged.
                        if (drawListLookup.ContainsKey(drawList.Hash))
                        {
                            drawList.DrawListName = drawListLookup[drawList.Hash];
                        }
                        else
                        {
                            log.Warning("Unknown draw list hash encountered in data returned from Vertica. Hash: {0}", drawList.Hash);
                        }
                    }
                }
            }

            return (zoneStats);
        }
        #endregion
    }
} // LORVIVIO.Statistics.Server.Report.Telemetry.Performance namespace
