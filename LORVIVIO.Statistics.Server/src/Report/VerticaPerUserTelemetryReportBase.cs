using System;
using System.Collections.Generic;
using System.Linq;
using LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Report
{
    /// <summary>
    /// Base for per-user Vertica telemetry reports, which are also restricted to a set of builds.
    /// </summary>
    internal abstract class VerticaPerUserTelemetryReportBase<TResult> : VerticaPerUserReportBase<TResult>
        where TResult : class
    {
        #region Import Properties
        /// <summary>
        /// Identifiers of the builds ("major.minor") to restrict the report to; none means all.
        /// </summary>
        [ReportParameter]
        public List<String> BuildIdentifiers { get; set; }
        #endregion // Import Properties

        #region Constructor(s)
        public VerticaPerUserTelemetryReportBase(String name)
            : base(name)
        {
        }
        #endregion // Constructor(s)

        #region Protected Methods
        /// <summary>
        /// Fills the gamers, dates and builds of the Vertica report parameters.
        /// </summary>
        protected void SetDefaultParams(IRepositoryLocator locator, PerUserTelemetryParams parameters)
        {
            base.SetDefaultParams(locator, parameters);
            parameters.Builds = (this.BuildIdentifiers ?? new List<String>())
                .Select(item => ConvertBuildIdentifierToVersion(item)).Distinct().ToList();
        }
        #endregion // Protected Methods
    } // VerticaPerUserTelemetryReportBase<TResult>
} // LORVIVIO.Statistics.Server.Report
