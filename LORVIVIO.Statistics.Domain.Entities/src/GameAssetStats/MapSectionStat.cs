/*
 * Holds the statistics for one exported map section: export flags, collision polygon totals and
 * per-flag breakdowns, data-warehouse export details, and lists of archetype, entity, car
 * generator, per-platform, attribute and aggregate stats. It sits as a leaf under a MapAreaStat in
 * the map node tree, and EntityStat.MapSectionStat refers back to it. Update refreshes it from a
 * MapSectionStatBundleDto by copying the scalar values and rebuilding the collision and attribute
 * lists. The other lists and the geometry are left as they were.
 */
using System.Collections.Generic;
using GeoAPI.Geometries;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    #region Namespace Imports
    #endregion // Namespace Imports

    /// <summary>
    /// 
    /// </summary>
    public class MapSectionStat : MapNodeStatBase
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public MapSectionStat()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public virtual MapSection MapSection
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual IPolygon VectorMapPoints
        {
            // Polygon outline of the section as a GeoAPI geometry; it has no StreamableStat tag,
            // and Update never sets it.
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("60F833CB-08CB-4D46-BBA7-F9F3565241A1")]
        public virtual bool? ExportArchetypes
        {
            // ExportArchetypes, ExportEntities and CollisionPolygonCount are nullable, so a null
            // bundle value is copied through as null rather than false or 0.
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("63597796-C27F-4C06-B207-C24EA0C21314")]
        public virtual bool? ExportEntities
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("DABA5F41-06D6-4A43-986A-ED67A204AEBE")]
        public virtual uint? CollisionPolygonCount
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("E349D3AD-FDAE-45FA-B6EE-7AEA5F2954F8")]
        public virtual IList<CollisionPolyStat<MapSectionStat>> CollisionTypePolygonCounts
        {
            // Update creates each entry with this section as the first constructor argument,
            // followed by the collision flags and polygon count from the DTO.
            get;
            set;
        }

        /// <summary>
        /// Username of the last user to export this section
        /// (this is only for stats from the data warehouse)
        /// </summary>
        [StreamableStat("892904FA-943A-4D04-A492-E791D34C4C50")]
        public virtual string LastExportUser
        {
            get;
            set;
        }

        /// <summary>
        /// Time person last exported this map section
        /// (this is only for stats from the data warehouse)
        /// </summary>
        [StreamableStat("350E385B-C990-4C5F-B209-211878F38A96")]
        public virtual System.DateTime? LastExportTime
        {
            get;
            set;
        }

        /// <summary>
        /// Filename of the max file exported (without the extension)
        /// (this is only for stats from the data warehouse)
        /// </summary>
        [StreamableStat("55F506C2-6482-4641-B096-C1635F49DC65")]
        public virtual string DCCSourceFilename
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("4D33D6B2-63A7-44A9-BCA4-89EA564F2D88")]
        public virtual string ExportZipFilepath
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("2DE21FD7-58AE-4BD9-A433-69EFD66AB258")]
        public virtual IList<ArchetypeStat> Archetypes
        {
            // Archetypes, Entities, CarGens, MapSectionPlatformStats and AggregatedStats are never
            // touched by Update, so they keep whatever the caller loaded or assigned.
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("C827401F-DC24-4608-842A-831A264EB35F")]
        public virtual IList<EntityStat> Entities
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("BBB7C480-7982-48AB-BB3B-6AFC41256CDA")]
        public virtual IList<CarGenStat> CarGens
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("C5B276CC-9FB0-4E1B-9372-9F598B8D3086")]
        public virtual IList<MapSectionPlatformStat> MapSectionPlatformStats
        {
            get;
            set;
        }

        /// <summary>
        /// Legacy method whilst we move over to the new table based data storage
        /// </summary>
        [StreamableStat("7BECF606-D992-4A87-9A6C-DA98C243246B")]
        public virtual IList<MapSectionAttributeStat> Attributes
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("7B03D6E6-FBB4-4A02-B5B7-FE25004B3540")]
        public virtual IList<MapSectionAggregateStat> AggregatedStats
        {
            get;
            set;
        }
        #endregion // Properties
        
        /// <summary>
        /// 
        /// </summary>
        public virtual void Update(MapSectionStatBundleDto bundle)
        {
            // Scalar values are copied first. If a later list step throws, these fields already
            // hold the new values while the lists may be only partly rebuilt.
            this.ExportArchetypes = bundle.ExportArchetypes;
            this.ExportEntities = bundle.ExportEntities;
            this.CollisionPolygonCount = bundle.CollisionPolygonCount;
            this.LastExportUser = bundle.LastExportUser;
            this.LastExportTime = bundle.LastExportTime;
            this.DCCSourceFilename = bundle.DCCSourceFilename;
            this.ExportZipFilepath = bundle.ExportZipFilepath;

            // A fresh list replaces the old one instead of being appended to, so entries from an
            // earlier Update are dropped from this stat; for example, two DTO entries always yield
            // exactly two items, however many were there before. bundle.CollisionTypePolygonCounts
            // must not be null, since a foreach over null throws NullReferenceException.
            this.CollisionTypePolygonCounts = new List<CollisionPolyStat<MapSectionStat>>();
            foreach (CollisionPolyStatDto stat in bundle.CollisionTypePolygonCounts)
            {
                this.CollisionTypePolygonCounts.Add(new CollisionPolyStat<MapSectionStat>(this, stat.CollisionFlags, stat.PolygonCount));
            }

            // Rebuilt the same way as the collision list: an empty bundle list leaves an empty,
            // non-null Attributes list. For each DTO, its name, type and value are passed,
            // together with this section, to a new MapSectionAttributeStat.
            this.Attributes = new List<MapSectionAttributeStat>();
            foreach (MapSectionAttributeStatDto stat in bundle.Attributes)
            {
                this.Attributes.Add(new MapSectionAttributeStat(this, stat.Name, stat.Type, stat.Value));
            }
        }
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
