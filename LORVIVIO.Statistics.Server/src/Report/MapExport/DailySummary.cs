/*
 * Builds a one-day map export summary. Generate turns Date and HourOffset into a window and fills
 * three lists in the result: per-user totals from this class's own criteria query, and per-section
 * summaries and per-export details from the base class helpers. Each of these queries keeps only
 * exports whose Start falls inside the same window. No username is passed to the helpers, so all
 * users are covered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using NHibernate.Criterion;
using NHibernate;
using NHibernate.Transform;
using NHibernate.Type;

namespace LORVIVIO.Statistics.Server.Report.MapExport
{
    using Common = LORVIVIO.Statistics.Common;
    using Domain = LORVIVIO.Statistics.Domain.Entities;
    using Model = LORVIVIO.Statistics.Common.Model;
    using MapExport = LORVIVIO.Statistics.Common.Model.MapExport;

    /// <summary>
    /// Provides a daily summary of map exports for a given day grouped by user and
    /// section.
    /// </summary>
    [Export(typeof(Common.Report.IStatsReport))]
    internal class DailySummary
        : MapExportReportBase<MapExport.DailySummary>
    {
        #region Properties
        /// <summary>
        /// The date to get the summary information list for.
        /// </summary>
        [ReportParameter(Required = true)]
        public DateTime Date
        {
            get;
            set;
        }

        /// <summary>
        /// The hour offset from midnight for the beginning of the day.
        /// </summary>
        [ReportParameter]
        public UInt32 HourOffset
        {
            get;
            set;
        }
        #endregion

        #region Private Classes
        private class BuildTimeResult
        {
            public Int64 ExportId { get; set; }
            public UInt64 BuildTime { get; set; }
        }

        private class BuildSectionResult
        {
            public Int64 ExportId { get; set; }
            public String SectionName { get; set; }
        }
        #endregion

        #region Constants
        /// <summary>
        /// Passed to the base constructor as the name this report is registered under.
        /// </summary>
        private const String c_name = "MapExportsDailySummary";
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="DailySummary"/> class.
        /// </summary>
        public DailySummary()
            : base(c_name)
        {
        }
        #endregion

        #region StatsReportBase Abstract Method(s) Override
        /// <summary>
        /// When overriden in a derived class, generates a report with the supplied parameters
        /// and returns the result.
        /// </summary>
        /// <param name="locator"></param>
        /// <param name="log"></param>
        /// <param name="server"></param>
        /// <returns></returns>
        protected override MapExport.DailySummary Generate(Repository.IRepositoryLocator locator, 
            LORVIVIO.Base.Logging.ILog log, Common.Config.IServer server)
        {
            MapExport.DailySummary summary = new MapExport.DailySummary();

            // The time of day in Date is dropped before the offset is added. With HourOffset 6 the
            // window runs from 06:00 on Date to 06:00 the next day. An offset of 30 would start it
            // at 06:00 the day after Date.
            DateTime start = this.Date.Date.AddHours(this.HourOffset);
            // SQL BETWEEN includes both ends, so an export that starts exactly at end also falls
            // in the next day's window.
            DateTime end = this.Date.Date.AddDays(1).AddHours(this.HourOffset);
            summary.UserStats.AddRange(this.GetUserSummaryInfo(locator, start, end));
            summary.SectionStats.AddRange(this.GetSectionSummaryInfo(locator, start, end));
            summary.ExportStats.AddRange(this.GetExportDetails(locator, start, end));
            return summary;
        }
        #endregion

        private IList<MapExport.UserSummary> GetUserSummaryInfo(Repository.IRepositoryLocator locator,
            DateTime startDate, DateTime endDate)
        {
            // Asks the database for TIMESTAMPDIFF of each export's Start and End. The same
            // projection is reused below for both the sum and the maximum.
            IProjection totalDiff = Projections.SqlFunction("TIMESTAMPDIFF", NHibernateUtil.Int32,
                                                            Projections.Property("Start"),
                                                            Projections.Property("End"));

            DetachedCriteria criteria = DetachedCriteria.For<Domain.ExportStats.MapExportStat>();
            // Counting Id gives the number of exports per user. Casting Success to an integer and
            // summing it counts the successful ones. Each alias must match a property name on
            // UserSummary for the transformer below.
            criteria.SetProjection(Projections.ProjectionList()
                .Add(Projections.Property("Username"), "Username")
                .Add(Projections.Count("Id"), "TotalCount")
                .Add(Projections.Sum(Projections.Cast(NHibernateUtil.Int32, Projections.Property("Success"))), "SuccessfulCount")
                .Add(Projections.Sum(totalDiff), "TotalTime")
                .Add(Projections.Max(totalDiff), "MaxTime")
                .Add(Projections.GroupProperty("Username"))
            );
            // Rows with no Start are left out before the window test.
            criteria.Add(Restrictions.IsNotNull("Start"));
            criteria.Add(Restrictions.Between("Start", startDate, endDate));
            // Each row becomes a UserSummary whose properties are set from the projection aliases
            // of the same name.
            criteria.SetResultTransformer(Transformers.AliasToBean(typeof(MapExport.UserSummary)));

            return locator.FindAll<Domain.ExportStats.MapExportStat, MapExport.UserSummary>(criteria);
        }
    } // DailySummary
} // LORVIVIO.Statistics.Server.Report.MapExport
