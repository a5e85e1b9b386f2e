/*
 * Produces basic FPS performance statistics for one level and horizontal resolution, optionally
 * restricted by match type and to free roam. Generate parses the level identifier into a number
 * and turns the match type names into MatchType values through the MatchTypes property. It copies
 * the remaining settings onto a BasicFpsPerformanceParams object and lets SetDefaultParams fill it
 * further. It then runs ReportNames.BasicFpsPerformanceReport on Vertica.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Client.Vertica.Client;
using LORVIVIO.Statistics.Common;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.Telemetry.Performance;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Common.Vertica.Report;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Report.Telemetry.Performance
{

    /// <summary>
    /// Basic FPS performance report.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class BasicFpsPerformanceReport : VerticaTelemetryReportBase<List<BasicFpsPerformanceStat>>
    {
        #region Constants
        /// <summary>
        /// The name of this report.
        /// </summary>
        private const String c_name = "BasicFpsPerformance";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Level identifier.
        /// </summary>
        [ReportParameter(Required = true)]
        public String LevelIdentifier
        {
            get;
            set;
        }

        /// <summary>
        /// Horizontal screen resolution.
        /// </summary>
        [ReportParameter(Required = true)]
        public UInt32 Resolution
        {
            get;
            set;
        }

        /// <summary>
        /// Game type names
        /// </summary>
        [ReportParameter]
        public List<String> MatchTypeNames
        {
            get;
            set;
        }

        /// <summary>
        /// Whether to restrict the data to free roam only.
        /// </summary>
        [ReportParameter]
        public bool FreeroamOnly
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Default constructor.
        /// </summary>
        public BasicFpsPerformanceReport() : base(c_name) { }
        #endregion // Constructor(s)

        #region IStatsReport Interface
        protected override List<BasicFpsPerformanceStat> Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            BasicFpsPerformanceParams reportParams = new BasicFpsPerformanceParams();
            // LevelIdentifier must be a decimal string within UInt32 range. For example, "42"
            // becomes 42. A non-numeric value throws FormatException, an out-of-range value throws
            // OverflowException and null throws ArgumentNullException, all before any request is
            // made.
            reportParams.Level = UInt32.Parse(LevelIdentifier);
            reportParams.Resolution = Resolution;
            // Reads the parsed MatchTypes rather than the raw names, so unrecognised names are
            // dropped before they reach Vertica.
            reportParams.MatchTypeRestrictions = MatchTypes;
            reportParams.FreeroamOnly = FreeroamOnly;
            SetDefaultParams(locator, reportParams);

            using (ReportClient client = new ReportClient(server.VerticaServer))
            {
                return ((List<BasicFpsPerformanceStat>)client.RunReport(ReportNames.BasicFpsPerformanceReport, reportParams));
            }
        }
        #endregion // IStatsReport Interface

        #region Helper Properties
        /// <summary>
        /// Parses MatchTypeNames, to match type enums
        /// </summary>
        public IList<MatchType> MatchTypes
        {
            // Builds a new list on every read. MatchTypeNames is optional but must be set, even to
            // an empty list, because enumerating a null list throws NullReferenceException.
            get
            {
                IList<MatchType> parsedMatchTypes = new List<MatchType>();

                // Convert names to enums, in the process removing invalid ones
                MatchType parsedMatchType;
                foreach (string matchType in MatchTypeNames)
                {
                    // The parse is case-sensitive. A numeric string such as "3" also succeeds,
                    // even when no MatchType member has that value. Names that fail to parse are
                    // skipped without logging.
                    if (Enum.TryParse<MatchType>(matchType, out parsedMatchType))
                    {
                        parsedMatchTypes.Add(parsedMatchType);
                    }
                }

                return parsedMatchTypes;
            }
        }
        #endregion // Helper Properties
    }

} // LORVIVIO.Statistics.Server.Report.Telemetry.Performance namespace
