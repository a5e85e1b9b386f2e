/*
 * Loads the buckets of one resource stat and returns them as model ResourceBucket objects.
 * Generate first loads the ResourceStat by ResourceStatId and throws if it is absent. It then runs
 * an NHibernate criteria query over the domain ResourceBucket entity, restricted to that stat, and
 * projects four columns. Those columns are mapped by alias onto the model type, which has the same
 * class name as the domain entity, so both are written fully qualified.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using NHibernate.Transform;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Report;
using Nhc = NHibernate.Criterion;
using Nh = NHibernate.Mapping;
using LORVIVIO.Platform;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Statistics.Platform;
using LORVIVIO.Statistics.Domain.Entities;
using LORVIVIO.Statistics.Domain.Entities.ResourceStats;
using ResourceStat = LORVIVIO.Statistics.Domain.Entities.ResourceStats.ResourceStat;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Report.ResourceStats
{
    /// <summary>
    /// Retrieves and generates the output for resource
    /// stat details report.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class NewResourceStatDetailsReport : StatsReportBase<List<LORVIVIO.Model.Statistics.Platform.ResourceBucket>>
    {
        #region Constants

        /// <summary>
        /// The name of this report.
        /// </summary>
        private const String c_name = "NewResourceStatDetails";

        #endregion // Constants

        #region Properties
        
        /// <summary>
        /// The id of the resource stat object.
        /// </summary>
        [ReportParameter(Required = true)]
        public Int64 ResourceStatId { get; set; }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Passes the name constant "NewResourceStatDetails" to the base.
        /// </summary>
        public NewResourceStatDetailsReport()
            : base(c_name)
        {
        }

        #endregion // Constructor(s)

        #region StatsReportBase Implementation

        protected override List<LORVIVIO.Model.Statistics.Platform.ResourceBucket> Generate(IRepositoryLocator locator, ILog log, IServer server)
        {   
            // The loaded entity is both checked for null and reused as the restriction value for
            // the bucket query.
            ResourceStat stat = locator.GetById<ResourceStat>(ResourceStatId);
            if (stat == null)
            {
                throw new ArgumentException("The requested resource stat id doesn't exist in the database.");
            }

            ICriteria criteria = locator.CreateCriteria<LORVIVIO.Statistics.Domain.Entities.ResourceStats.ResourceBucket>();
            // CreateAlias joins BucketType under the alias bt, which the bt.Value projection
            // needs. It is an inner join by default, so buckets with no bucket type produce no
            // row.
            criteria = criteria.CreateAlias("BucketType", "bt");

            // AliasToBean assigns values by alias, so each alias must match a settable property on
            // the model ResourceBucket. BucketId is exposed as ID, and the bucket type's Value is
            // exposed as BucketType.
            ProjectionList projections = Projections.ProjectionList();
            projections.Add(Projections.Property("Size"), "Size");
            projections.Add(Projections.Property("Capacity"), "Capacity");
            projections.Add(Projections.Property("BucketId"), "ID");
            projections.Add(Projections.Property("bt.Value"), "BucketType");

            criteria.SetProjection(projections);
            // Comparing the association to the loaded entity restricts by its identifier, so only
            // buckets of this one stat are returned.
            criteria.Add(Restrictions.Eq("ResourceStat", stat));
            criteria.SetResultTransformer(Transformers.AliasToBean(typeof(LORVIVIO.Model.Statistics.Platform.ResourceBucket)));

            // List returns an IList, which is copied into a List to match the declared result
            // type; an existing stat with no buckets yields an empty list.
            return criteria.List<LORVIVIO.Model.Statistics.Platform.ResourceBucket>().ToList();
        }

        #endregion // StatsReportBase Implementation
    }

} // LORVIVIO.Statistics.Server.Report.ResourceStats
