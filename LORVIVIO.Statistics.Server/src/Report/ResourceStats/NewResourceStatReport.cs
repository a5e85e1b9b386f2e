/*
 * For one platform and time window, finds the latest resource stat of each resource name and file
 * type pair, together with its physical and virtual bucket totals. Generate resolves the platform
 * and the optional resource names and file types to database ids. It builds a native SQL query
 * whose optional IN filters are appended only when the matching lists are non-empty, and it binds
 * the parameters under the same conditions. The rows come back one per stat and bucket type, are
 * mapped onto IntermediateResult, and are then merged by stat id into ResourceStatData objects.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using NHibernate.Transform;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Report;
using Nhc = NHibernate.Criterion;
using Nh = NHibernate.Mapping;
using LORVIVIO.Platform;
using System.Text;
using System.Collections;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Statistics.Platform;
using LORVIVIO.Statistics.Domain.Entities;
using LORVIVIO.Statistics.Domain.Entities.ResourceStats;
using LORVIVIO.Statistics.Server.Repository;
using LORVIVIO.Statistics.Common.Model.ResourceStats;

namespace LORVIVIO.Statistics.Server.Report.ResourceStats
{
    /// <summary>
    /// Retrieves and generates the output for resource stat report.
    /// </summary>
    [Export(typeof(IStatsReport))]
    internal class NewResourceStatReport : StatsReportBase<List<ResourceStatData>>
    {
        #region Constants

        /// <summary>
        /// The name of this report.
        /// </summary>
        private const String c_name = "NewResourceStats";

        #endregion // Constants

        #region Properties

        /// <summary>
        /// The name of the platform for the report.
        /// </summary>
        [ReportParameter(Required = true)]
        public String PlatformName { get; set; }

        /// <summary>
        /// The platform enum that was represented by the name property.
        /// </summary>
        protected LORVIVIO.Platform.Platform Platform
        {
            // Parsing ignores case, so any casing of a member name works. A name that matches no
            // member throws ArgumentException, and a null PlatformName throws
            // ArgumentNullException; the value is reparsed on every read.
            get { return (LORVIVIO.Platform.Platform)Enum.Parse(typeof(LORVIVIO.Platform.Platform), this.PlatformName, true); }
        }

        /// <summary>
        /// The start date for which we want to get results.
        /// </summary>
        [ReportParameter(Required = true)]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// The end date for which we want to get results.
        /// </summary>
        [ReportParameter(Required = true)]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// The resource names which we want to filter results for.
        /// </summary>
        [ReportParameter]
        public List<String> ResourceNames { get; set; }

        /// <summary>
        /// The names of the file types which we want to filter results for.
        /// </summary>
        [ReportParameter]
        public List<String> FileTypeNames { get; set; }

        /// <summary>
        /// The list of file type to get results for.
        /// </summary>
        public IList<FileType> FileTypes
        {
            // Builds a new list on every read, so each use in Generate reparses FileTypeNames,
            // which must be non-null.
            get
            {
                IList<FileType> fileTypes = new List<FileType>();
                foreach (string typeName in FileTypeNames)
                {
                    FileType result;
                    // This TryParse overload is case-sensitive and silently drops names that match
                    // no member. So a FileTypeNames list made only of unknown names yields an
                    // empty FileTypes and, in Generate, no file type filter at all. A numeric
                    // string parses even without a matching named member.
                    if (Enum.TryParse(typeName, out result))
                        fileTypes.Add(result);
                }
                return fileTypes;
            }
        }

        #endregion // Properties

        #region Constructor(s)

        public NewResourceStatReport()
            : base(c_name)
        {
        }

        #endregion // Constructor(s)

        #region StatsReportBase Implementation

        protected override List<ResourceStatData> Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            // The platform enum is mapped to its database row so that the row's Id can be bound as
            // :platformId.
            IEnumRepository<LORVIVIO.Platform.Platform> platformRepo = (IEnumRepository<LORVIVIO.Platform.Platform>)locator.GetRepository<EnumReference<LORVIVIO.Platform.Platform>>();
            EnumReference<LORVIVIO.Platform.Platform> platform = platformRepo.GetByValue(Platform);

            // The inner subquery takes MAX(Id) per resource name and file type within the window,
            // so each pair contributes only its highest-id stat. BETWEEN includes both StartDate
            // and EndDate.
            StringBuilder resultQueryBuilder = new StringBuilder();
            resultQueryBuilder.Append("SELECT\r\n" +
                    "                    s.Id AS Id,\r\n" +
                    "                    rn.Name AS ResourceName,\r\n" +
                    "                    s.SourceFilename AS SourceFilename,\r\n" +
                    "                    s.DestinationFilename AS DestinationFilename,\r\n" +
                    "                    ft.Value AS FileType,\r\n" +
                    "                    SUM(b.Size) AS Used,\r\n" +
                    "                    SUM(b.Capacity) AS Capacity,\r\n" +
                    "                    bt.Value AS BucketType\r\n" +
                    "                FROM ResourceStat s\r\n" +
                    "                INNER JOIN\r\n" +
                    "                (\r\n" +
	                "\t                SELECT MAX(Id) AS MaxId\r\n" + 
	                "\t                FROM ResourceStat s\r\n" +
	                "\t                WHERE s.Timestamp BETWEEN :start AND :end AND s.PlatformId=:platformId ");
            // ResourceNames must be non-null, and an empty list adds no filter. The same condition
            // guards the binding of resourceNameIds below; if the two drift apart, NHibernate
            // fails on an unbound or unknown parameter.
            if (ResourceNames.Any())
                resultQueryBuilder.Append("AND s.ResourceNameId IN (:resourceNameIds) ");
            if (FileTypes.Any())
                resultQueryBuilder.Append("AND s.FileTypeId IN (:fileTypeIds) ");
            resultQueryBuilder.Append("GROUP BY s.ResourceNameId, s.FileTypeId\r\n" +
                    "                ) MaxIdTable ON MaxIdTable.MaxId = s.Id ");
            // The outer GROUP BY adds the bucket type, so each selected stat yields one row per
            // bucket type, with Size and Capacity summed across its buckets of that type.
            resultQueryBuilder.Append("LEFT JOIN ResourceBucket b ON b.ResourceStatId=s.Id\r\n" +
                    "                INNER JOIN ResourceName rn ON s.ResourceNameId=rn.Id\r\n" +
                    "                INNER JOIN FileType ft ON s.FileTypeId=ft.Id\r\n" +
                    "                INNER JOIN ResourceBucketType bt ON b.BucketTypeId=bt.Id\r\n" +
                    "                GROUP BY s.ResourceNameId, s.FileTypeId, b.BucketTypeId");
            
            // These parameter names must match the :start, :end and :platformId placeholders in
            // the SQL.
            ISQLQuery query = locator.CreateUnmanagedSQLQuery(resultQueryBuilder.ToString());
            query.SetParameter("start", StartDate);
            query.SetParameter("end", EndDate);
            query.SetParameter("platformId", platform.Id);

            if (ResourceNames.Any())
            {
                IGameAssetRepository<ResourceName> resourceNameRepo = (IGameAssetRepository<ResourceName>)locator.GetRepository<ResourceName>();
                // Each name is looked up by its own GetByName call, and the ids of the returned
                // entities are bound as the list.
                List<ResourceName> resourceNames = ResourceNames.Select(item => resourceNameRepo.GetByName(item)).ToList();
                query.SetParameterList("resourceNameIds", resourceNames.Select(item => item.Id).ToList());
            }

            if (FileTypes.Any())
            {
                IEnumRepository<LORVIVIO.Platform.FileType> fileTypeRepo = (IEnumRepository<FileType>)locator.GetRepository<EnumReference<FileType>>();
                // Each parsed FileType is mapped to its EnumReference row so that the row's
                // database Id can be bound.
                List<EnumReference<FileType>> fileTypes = FileTypes.Select(item => fileTypeRepo.GetByValue(item)).ToList();
                query.SetParameterList("fileTypeIds", fileTypes.Select(item => item.Id).ToList());
            }

            // AliasToBean sets IntermediateResult properties by column alias, so the AS names in
            // the SQL must stay equal to its property names.
            query.SetResultTransformer(Transformers.AliasToBean(typeof(IntermediateResult)));
            IList<IntermediateResult> intermediateResults = query.List<IntermediateResult>();
            
            // Keyed by stat id, so the several rows of one stat merge into a single
            // ResourceStatData. For example, stat 42 returned as a Physical row with Used 10 and
            // Capacity 100 and a Virtual row with Used 5 and Capacity 50 becomes one entry. That
            // entry has PhysicalUsed 10, PhysicalCapacity 100, VirtualUsed 5 and VirtualCapacity
            // 50.
            IDictionary<Int64, ResourceStatData> result = new Dictionary<Int64, ResourceStatData>();
            foreach (IntermediateResult item in intermediateResults)
            {
                // Only the first row of a stat creates the entry; the identity columns come from
                // the same ResourceStat row, so they are equal on every row of that stat.
                if (!result.ContainsKey(item.Id))
                {
                    ResourceStatData data = new ResourceStatData();
                    data.Id = item.Id;
                    data.ResourceName = item.ResourceName;
                    data.SourceFilename = item.SourceFilename;
                    data.DestinationFilename = item.DestinationFilename;
                    data.FileType = item.FileType;
                    result[item.Id] = data;
                }

                // A row with any other bucket type leaves the entry with only the identity fields
                // set above.
                if (item.BucketType == ResourceBucketType.Physical)
                {
                    result[item.Id].PhysicalUsed = item.Used;
                    result[item.Id].PhysicalCapacity = item.Capacity;
                }
                else if (item.BucketType == ResourceBucketType.Virtual)
                {
                    result[item.Id].VirtualUsed = item.Used;
                    result[item.Id].VirtualCapacity = item.Capacity;
                }
            }

            // Dictionary enumeration order is not guaranteed, so the order of the returned list
            // carries no meaning.
            return result.Values.ToList();
        }

        /// <summary>
        /// The intermediate result object to use to convert the query result.
        /// </summary>
        private class IntermediateResult
        {
            /// <summary>
            /// Holds one row of the native query: the identity of a stat plus the totals for one of
            /// its bucket types.
            /// </summary>
            public Int64 Id { get; set; }

            public String ResourceName { get; set; }

            public String SourceFilename { get; set; }

            public String DestinationFilename { get; set; }

            public FileType FileType { get; set; }

            /// <summary>
            /// Used and Capacity receive SUM(b.Size) and SUM(b.Capacity) for that bucket type.
            /// </summary>
            public UInt32 Used { get; set; }

            public UInt32 Capacity { get; set; }

            /// <summary>
            /// Decides which pair of ResourceStatData fields the totals are written into.
            /// </summary>
            public ResourceBucketType BucketType { get; set; }
        }

        #endregion // StatsReportBase Implementation
    }

} // LORVIVIO.Statistics.Server.Report.ResourceStats
