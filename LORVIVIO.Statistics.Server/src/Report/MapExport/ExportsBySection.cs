using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;
using NHibernate.Type;

namespace LORVIVIO.Statistics.Server.Report.MapExport
{
    using Common = LORVIVIO.Statistics.Common;
    using Domain = LORVIVIO.Statistics.Domain.Entities;
    using MapExport = LORVIVIO.Statistics.Common.Model.MapExport;

    /// <summary>
    /// Provides a summary of map exports grouped by section
    /// </summary>
    [Export(typeof(Common.Report.IStatsReport))]
    internal class ExportsBySection
        : MapExportReportBase<List<MapExport.SectionSummary>>
    {
        #region Properties
        /// <summary>
        /// The start of the date range to get the summary information for.
        /// </summary>
        [ReportParameter(Required= true)]
        public DateTime StartDate
        {
            get;
            set;
        }

        /// <summary>
        /// The end of the date range to get the summary information for.
        /// </summary>
        [ReportParameter(Required= true)]
        public DateTime EndDate
        {
            get;
            set;
        }

        /// <summary>
        /// An optional username to only return results for a given user.
        /// </summary>
        [ReportParameter]
        public String Username
        {
            get;
            set;
        }
        #endregion

        #region Constants
        private const String c_name = "MapExportsBySection";
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="ExportsBySection"/> class.
        /// </summary>
        public ExportsBySection()
            : base(c_name)
        {
        }
        #endregion

        #region StatsReportBase Abstract Method(s) Override
        /// <summary>
        /// When overridden in a derived class, generates a report with the supplied parameters
        /// and returns the result.
        /// </summary>
        /// <param name="locator"></param>
        /// <param name="log"></param>
        /// <param name="server"></param>
        /// <returns></returns>
        protected override List<MapExport.SectionSummary> Generate(Repository.IRepositoryLocator locator,
            LORVIVIO.Base.Logging.ILog log, Common.Config.IServer server)
        {
            // Both dates are passed through unchanged and are inclusive at each end. A null
            // Username means all users. The IList result is copied into a List because that is
            // this report's declared result type.
            return this.GetSectionSummaryInfo(locator, this.StartDate, this.EndDate, this.Username).ToList();
        }
        #endregion
    } // ExportsBySection
} // LORVIVIO.Statistics.Server.Report.MapExport
