/*
 * Base for reports scoped to a single build. It adds an optional BuildIdentifier report parameter
 * on top of StatsReportBase and passes the report name through to it.
 */
using System;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Report
{
    internal abstract class PerBuildReportBase<TResult> : StatsReportBase<TResult>
        where TResult : class
    {
        #region Import Properties
        [ReportParameter()]
        public String BuildIdentifier { get; set; }
        #endregion
        #region Constructor(s)
        internal PerBuildReportBase(String name)
            : base(name)
        {
        }
        #endregion
    } // PerBuildReportBase
} // LORVIVIO.Statistics.Server.Report
