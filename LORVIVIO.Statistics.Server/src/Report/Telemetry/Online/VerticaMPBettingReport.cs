/*
 * Declares a report that turns its text and list parameters into typed values and sends them,
 * along with the base class's default parameters, to the Vertica betting report. The result comes
 * back as HistoricalBettingStats. GroupMode and MissionCategories are worked out again on each
 * read from Grouping and MissionCategoryNames, so they reflect whatever those hold when Generate
 * runs. Generate fills the default parameters first and the report-specific ones second, and
 * disposes the client once the call returns.
 */
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.Telemetry;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Server.Repository;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Online
{
    /// <summary>
    /// Stats report for historical freemode mission betting.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class VerticaMPBettingReport : VerticaTelemetryReportBase<HistoricalBettingStats>
    {
        #region Constants

        /// <summary>
        /// The name of this report.
        /// </summary>
        private const string c_name = "VerticaMPBetting";

        #endregion // Constants

        #region Properties

        [ReportParameter(Required = true)]
        public string Grouping
        {
            get;
            set;
        }

        public DateTimeGroupMode GroupMode
        {
            get
            {
                DateTimeGroupMode groupMode;
                // The true argument makes the match ignore case, so "month" and "MONTH" give the
                // same value; a null or unrecognised string makes the parse fail.
                if (!Enum.TryParse<DateTimeGroupMode>(Grouping, true, out groupMode))
                {
                    // An unknown grouping falls back to monthly grouping rather than failing the
                    // report.
                    groupMode = DateTimeGroupMode.Month;
                }
                return groupMode;
            }
        }

        [ReportParameter]
        public List<String> MissionCategoryNames
        {
            get;
            set;
        }

        public IList<FreemodeMissionCategory> MissionCategories
        {
            get
            {
                // A new list is built on every read, so later changes to MissionCategoryNames are
                // picked up.
                IList<FreemodeMissionCategory> categories = new List<FreemodeMissionCategory>();

                FreemodeMissionCategory missionCategory;
                foreach (String mission in MissionCategoryNames)
                {
                    // Unlike GroupMode, this parse is case-sensitive. A name that does not match
                    // is dropped without any log entry, so a list of only invalid names yields an
                    // empty category list. Repeated names stay repeated.
                    if (Enum.TryParse<FreemodeMissionCategory>(mission, out missionCategory))
                    { // Success
                        categories.Add(missionCategory);
                    }
                }
                return categories;
            }
        }

        [ReportParameter]
        public DateTime? MissionCreatedStart
        {
            get;
            set;
        }

        [ReportParameter]
        public DateTime? MissionCreatedEnd
        {
            get;
            set;
        }

        [ReportParameter]
        public bool? MissionPublishedOnly
        {
            get;
            set;
        }

        [ReportParameter]
        public List<String> UGCMatchIdentifiers
        {
            get;
            set;
        }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Constructor. Defines the name of this report.
        /// </summary>
        public VerticaMPBettingReport()
            : base(c_name)
        {
        }

        #endregion // Constructor(s)

        #region VerticaTelemetryReportBase Methods

        /// <summary>
        /// Runs this report.
        /// </summary>
        /// <param name="locator">
        /// Repository locator.
        /// </param>
        /// <param name="log">
        /// Log object used to log any errors.
        /// </param>
        /// <param name="server">
        /// Report server instance guaranteed to be a Vertica server.
        /// </param>
        /// <returns>
        /// The report results.
        /// </returns>
        protected override HistoricalBettingStats Generate(IRepositoryLocator locator, LORVIVIO.Base.Logging.ILog log, IServer server)
        {
            MPBettingParams parameters = new MPBettingParams();
            // Defaults go in before the report-specific fields, so any of the fields assigned
            // below that SetDefaultParams also sets ends up with the value assigned below.
            SetDefaultParams(locator, parameters);

            // Set additional report params
            parameters.GroupMode = GroupMode;
            // Reading MissionCategories parses MissionCategoryNames at this point.
            parameters.MissionCategories = MissionCategories;
            // Null dates and a null published flag are passed on as null, not replaced with
            // defaults.
            parameters.MissionCreatedStart = MissionCreatedStart;
            parameters.MissionCreatedEnd = MissionCreatedEnd;
            parameters.MissionPublishedOnly = MissionPublishedOnly;
            parameters.UGCIdentifiers = UGCMatchIdentifiers;

            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                // The cast throws InvalidCastException if RunReport returns any other type; the
                // client is disposed after the return value is computed.
                return (HistoricalBettingStats)client.RunReport(ReportNames.MPBettingReport, parameters);
            }
        }

        #endregion // VerticaTelemetryReportBase Methods
    }
} // LORVIVIO.Statistics.Server.Report.Telemetry.Online
