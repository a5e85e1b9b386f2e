/*
 * Builds, for one level on one platform, the total physical and virtual size of each map section
 * in each build. Generate looks up the level and platform references. It runs an NHibernate
 * projection over MapSectionPlatformStat that sums both sizes, grouped by map section and build,
 * and can be narrowed to chosen file types. Each row is mapped onto HistoricalResult by alias. The
 * rows are then grouped by map section name into HistoricalSectionAssetStat objects that hold one
 * AssetStat per build identifier.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NHibernate.Criterion;
using NHibernate.Transform;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Platform;
using LORVIVIO.Statistics.Common.Config;
using LORVIVIO.Statistics.Common.Model.GameAssets;
using LORVIVIO.Statistics.Common.Report;
using LORVIVIO.Statistics.Domain.Entities;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Server.Extensions;
using LORVIVIO.Statistics.Server.Repository;

namespace LORVIVIO.Statistics.Server.Report.GameAssets
{
    [Export(typeof(IStatsReport))]
    internal class HistoricalMapSectionAssetBreakdown : StatsReportBase<List<HistoricalSectionAssetStat>>
    {
        #region Private Fields
        private const string c_name = "GameAssetsHistoricalMapSectionAssetBreakdown";
        #endregion
        #region Import Properties
        [ReportParameter(Required = true)]
        public String PlatformName { get; set; }
        public Platform.Platform Platform
        {
            get
            {
                Platform.Platform platform;
                // This overload matches case exactly, and a name that does not parse falls back to
                // default(Platform) instead of throwing.
                if (Enum.TryParse(this.PlatformName, out platform))
                {
                    return platform;
                }
                return default(Platform.Platform);
            }
        }
        [ReportParameter(Required = true)]
        public String LevelIdentifier { get; set; }

        [ReportParameter()]
        public List<String> FileTypeNames { get; set; }
        /// <summary>
        /// Rebuilt on every read, and names that do not parse as FileType are dropped without a
        /// warning. Generate reads it twice, so the conversion runs twice.
        /// </summary>
        public IList<FileType> FileTypes
        {
            get
            {
                IList<FileType> results = new List<FileType>();
                FileType fileType;
                foreach (String name in this.FileTypeNames)
                {
                    if (Enum.TryParse(name, out fileType))
                    {
                        results.Add(fileType);
                    }
                }
                return results;
            }
        }
        #endregion
        #region Constructor(s)
        public HistoricalMapSectionAssetBreakdown()
            : base(c_name)
        {
        }
        #endregion
        #region StatsReportBase Method Overrides
        /// <summary>
        /// Main task method to generate the per build breakdown requested by the specified parameters.
        /// </summary>
        protected override List<HistoricalSectionAssetStat> Generate(IRepositoryLocator locator, ILog log, IServer server)
        {
            Level level = locator.GetAssetByIdentifier<Level>(this.LevelIdentifier, true);
            EnumReference<Platform.Platform> platform = locator.GetEnumReferenceByValue<Platform.Platform>(this.Platform, true);
            // The projection aliases must match the HistoricalResult property names for
            // AliasToBean to fill them. Grouping on the MapSection and Build entities makes each
            // row one section/build pair with summed sizes.
            DetachedCriteria criteria = DetachedCriteria.For<MapSectionPlatformStat>()
                .CreateAlias("MapSectionStat", "mss")
                .CreateAlias("mss.MapSection", "ms")
                .CreateAlias("mss.Build", "b")
                .SetProjection(Projections.ProjectionList()
                    .Add(Projections.Property("ms.Name"), "MapSectionName")
                    .Add(Projections.Property("b.Identifier"), "BuildIdentifier")
                    .Add(Projections.Sum("PhysicalSize"), "PhysicalSize")
                    .Add(Projections.Sum("VirtualSize"), "VirtualSize")
                    .Add(Projections.GroupProperty("mss.MapSection"))
                    .Add(Projections.GroupProperty("mss.Build"))
                )
                .Add(Restrictions.Eq("Platform", platform))
                .Add(Restrictions.Eq("mss.Level", level))
                .SetResultTransformer(Transformers.AliasToBean(typeof(HistoricalResult)));
            // If no file type names parse, no FileType restriction is added and all file types
            // count toward the sums.
            if (this.FileTypes.Any())
            {
                IList<EnumReference<FileType>> fileTypeRefs = new List<EnumReference<FileType>>();
                foreach (FileType type in this.FileTypes)
                {
                    fileTypeRefs.Add(locator.GetEnumReferenceByValue(type, true));
                }
                // The restriction compares against enum reference entities, so each FileType is
                // first resolved to its stored reference.
                criteria.Add(Restrictions.In("FileType", fileTypeRefs.ToArray()));
            }
            IList<HistoricalResult> results = locator.FindAll<MapSectionPlatformStat, HistoricalResult>(criteria);

            // Group the results together to board the final class
            List<HistoricalSectionAssetStat> stats = new List<HistoricalSectionAssetStat>();
            // Rows are grouped by section name, so two map sections with the same name in this
            // level end up in one stat.
            foreach (var groups in results.GroupBy(item => item.MapSectionName))
            {
                HistoricalSectionAssetStat stat = new HistoricalSectionAssetStat(groups.Key);
                stats.Add(stat);
                foreach (HistoricalResult result in groups)
                {
                    // Each row adds one build entry for the section, keyed by the build
                    // identifier.
                    stat.PerBuildStats.Add(result.BuildIdentifier, new AssetStat(result.PhysicalSize, result.VirtualSize));
                }
            }
            return stats;
        }
        #endregion

        /// <summary>
        /// Receives projection rows. Its property names are the aliases used in the criteria, so
        /// renaming either side breaks the mapping.
        /// </summary>
        private class HistoricalResult
        {
            public String MapSectionName { get; set; }
            public String BuildIdentifier { get; set; }
            public long PhysicalSize { get; set; }
            public long VirtualSize { get; set; }
        }

    } // HistoricalMapSectionAssetBreakdown
} // LORVIVIO.Statistics.Server.Report.GameAssets
