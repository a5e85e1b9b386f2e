using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Config;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Online
{

    /// <summary>
    /// Exported through MEF. A betting report grouped by time, filtered by mission category,
    /// creation date range, published state and UGC match identifiers.
    /// </summary>
    [Export(typeof(Common.Report.IStatsReport))]
    internal class NewBettingReport : VerticaTelemetryReportBase<HistoricalBettingStats>
    {
        #region Constants

        /// <summary>
        /// Constant string containing the name of this statistics report.
        /// </summary>
        private const String c_name = "NewMPBetting";

        #endregion // Constants
        
        #region Properties

        /// <summary>
        /// Gets or sets the grouping that should be used for the report.
        /// </summary>
        [ReportParameter(Required = true)]
        public String Grouping
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the grouping that has been requested of this report.
        /// </summary>
        public DateTimeGroupMode GroupMode
        {
            // The match ignores case. A missing or unrecognised grouping falls back to Day instead
            // of failing, so a typo still runs, just by day.
            get
            {
                DateTimeGroupMode mode;
                if (!Enum.TryParse(Grouping, true, out mode))
                {
                    mode = DateTimeGroupMode.Day;
                }
                return mode;
            }
        }

        /// <summary>
        /// Gets or sets the list of mission category names to filter the returned
        /// stats by.
        /// </summary>
        [ReportParameter]
        public List<String> MissionCategoryNames { get; set; }

        /// <summary>
        /// The mission categories to filter the returned statistics by.
        /// </summary>
        public IList<FreemodeMissionCategory> MissionCategories
        {
            // Names that do not parse are skipped silently. Unlike Grouping, this parse is
            // case-sensitive. An empty list gives no categories, and a null list throws.
            get
            {
                IList<FreemodeMissionCategory> categories = new List<FreemodeMissionCategory>();
                FreemodeMissionCategory category;
                foreach (String name in MissionCategoryNames)
                {
                    if (Enum.TryParse(name, out category))
                    {
                        categories.Add(category);
                    }
                }
                return categories;
            }
        }
        
        /// <summary>
        /// Gets or sets the optional start of the mission create timestamp range to restrict
        /// the returned stats by.
        /// </summary>
        [ReportParameter]
        public DateTime? MissionCreatedStart { get; set; }

        /// <summary>
        /// Gets or sets the optional end of the mission create timestamp range to restrict
        /// the returned stats by.
        /// </summary>
        [ReportParameter]
        public DateTime? MissionCreatedEnd { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether the results from the query should be limited
        /// to only published missions.
        /// </summary>
        [ReportParameter]
        public Boolean? MissionPublishedOnly { get; set; }

        /// <summary>
        /// Gets the collection of UGC match identifiers.
        /// </summary>
        [ReportParameter]
        public List<String> UGCMatchIdentifiers { get; set; }

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Default constructor used by MEF to instantiate an instance of this class.
        /// </summary>
        public NewBettingReport()
            : base(c_name)
        {
        }

        #endregion // Constructor

        #region Private Methods

        /// <summary>
        /// Copies the filter properties onto the betting parameters after the defaults are set, so
        /// these values replace anything the defaults put in those fields.
        /// </summary>
        protected override HistoricalBettingStats Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            MPBettingParams param = new MPBettingParams();
            SetDefaultParams(locator, param);
            param.GroupMode = GroupMode;
            param.MissionCategories = MissionCategories;
            param.MissionCreatedStart = MissionCreatedStart;
            param.MissionCreatedEnd = MissionCreatedEnd;
            param.MissionPublishedOnly = MissionPublishedOnly;
            param.UGCIdentifiers = UGCMatchIdentifiers;

            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                return (HistoricalBettingStats)client.RunReport(ReportNames.NewBettingReport, param);
            }
        }

        #endregion // Private Methods
    } // NewBettingReport
} // LORVIVIO.Statistics.Server.Report.Telemetry.Online
