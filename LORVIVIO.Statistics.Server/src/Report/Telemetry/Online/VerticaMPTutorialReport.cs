/*
 * Builds the MP tutorial telemetry report from Vertica. The three required lists of root content
 * ids are copied, as set, onto a FreemodeTelemetryParams object. SetDefaultParams from the base
 * class is then applied to that object. A ReportClient bound to the server's Vertica endpoint runs
 * ReportNames.MPTutorialReport with it. The Export attribute lets MEF composition discover the
 * class as an IStatsReport.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Online
{
    [Export(typeof(IStatsReport))]
    internal class VerticaMPTutorialReport : VerticaTelemetryReportBase<TutorialData>
    {
        #region Constants
        /// <summary>
        /// The name of this report.
        /// </summary>
        private const String c_name = "VerticaMPTutorial";
        #endregion // Constants

        #region Properties

        /// <summary>
        /// List of options Tutorial Root Content Ids.
        /// </summary>
        [ReportParameter(Required = true)]
        public List<String> TutorialRaceRootContentIds
        {
            get;
            set;
        }

        /// <summary>
        /// List of options Tutorial Mission Root Content Ids.
        /// </summary>
        [ReportParameter(Required = true)]
        public List<String> TutorialMissionRootContentIds
        {
            get;
            set;
        }

        /// <summary>
        /// List of options Tutorial Mission (Leads to Success) Root Content Ids.
        /// </summary>
        [ReportParameter(Required = true)]
        public List<String> TutorialLTSMissionRootContentIds
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Default constructor.
        /// </summary>
        public VerticaMPTutorialReport() : base(c_name) { }
        #endregion // Constructor(s)

        #region IStatsReport Interface
        /// <summary>
        /// The log parameter is not used here; the result is whatever the Vertica client returns
        /// for the tutorial report, cast to TutorialData.
        /// </summary>
        protected override TutorialData Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            FreemodeTelemetryParams reportParams = new FreemodeTelemetryParams
            {
                TutorialRaceRootContentIds = this.TutorialRaceRootContentIds,
                TutorialMissionRootContentIds = this.TutorialMissionRootContentIds,
                TutorialLTSMissionRootContentIds = this.TutorialLTSMissionRootContentIds
            };
            // Runs after the three lists are assigned and before the request, so whatever the base
            // class sets on the parameter object is sent along with the tutorial ids.
            SetDefaultParams(locator, reportParams);

            // The using block disposes the client as soon as the report returns or throws.
            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // This is an explicit cast: a result of another type throws InvalidCastException,
                // while a null result passes through as null.
                return ((TutorialData)client.RunReport(ReportNames.MPTutorialReport, reportParams));
            }
        }
        #endregion // IStatsReport Interface
    }

} // LORVIVIO.Statistics.Server.Report.Telemetry.Online namespace
