using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NHibernate.Criterion;
using NHibernate.Transform;
using NHibernate.Type;

namespace LORVIVIO.Statistics.Server.Report.MapExport
{
    using Common = LORVIVIO.Statistics.Common;
    using Domain = LORVIVIO.Statistics.Domain.Entities;
    using MapExport = LORVIVIO.Statistics.Common.Model.MapExport;

    /// <summary>
    /// Provides the details of map exports, optionally for a single user
    /// </summary>
    [Export(typeof(Common.Report.IStatsReport))]
    internal class ExportsByUser
        : MapExportReportBase<List<MapExport.ExportDetails>>
    {
        #region Properties
        /// <summary>
        /// The start of the date range to get the summary information for.
        /// </summary>
        [ReportParameter(Required = true)]
        public DateTime StartDate
        {
            get;
            set;
        }

        /// <summary>
        /// The end of the date range to get the summary information for.
        /// </summary>
        [ReportParameter(Required = true)]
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
        private const String c_name = "MapExportsByUser";
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="ExportsByUser"/> class.
        /// </summary>
        public ExportsByUser()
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
        protected override List<MapExport.ExportDetails> Generate(Repository.IRepositoryLocator locator,
            LORVIVIO.Base.Logging.ILog log, Common.Config.IServer server)
        {
            // The date range is inclusive at both ends and is used exactly as given. A null
            // Username returns exports for every user. The IList result is copied into a List to
            // match this report's declared result type.
            return this.GetExportDetails(locator, this.StartDate, this.EndDate, this.Username).ToList();
        }
        #endregion
    } // ExportsByUser
} // LORVIVIO.Statistics.Server.Report.MapExport
