/*
 * Maps the per-build statistics of a level's map hierarchy: a shared node table for build, level
 * and parent area, joined subclass tables for areas and sections, and child tables for a section's
 * platform sizes, attributes, aggregate stats and collision polygon counts. Every parent-child bag
 * is inverse, so the child's many-to-one writes the foreign key and the child must point at its
 * parent before the session flushes. Every bag also cascades with orphan deletion, so removing a
 * child from its parent's bag deletes its row. Collision counts of sections and of aggregates go
 * to separate tables built by one generic map.
 */
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using GeoAPI.Geometries;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Domain.Entities;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats;

namespace LORVIVIO.Statistics.Domain.NHibernate
{
    #region Map hierarchy mappings
    /// <summary>
    /// A node of a level's map hierarchy in a build; areas and sections have tables of their own
    /// joined to this one by id. Deleting an area deletes the nodes below it.
    /// </summary>
    public class MapNodeStatBaseMap : DomainEntityBaseMap<MapNodeStatBase>
    {
        public MapNodeStatBaseMap()
        {
            this.ManyToOne(x => x.Build, m => m.Column("BuildId"));
            this.ManyToOne(x => x.Level, m => m.Column("LevelId"));
            // ParentAreaStatId is also the key of MapAreaStat's ChildMapNodeStats bag; this
            // many-to-one is the side that writes it, so a node is linked to its area only when
            // ParentAreaStat is set, not just by adding it to the bag.
            this.ManyToOne(x => x.ParentAreaStat, m => m.Column("ParentAreaStatId"));
        }
    }

    public class MapAreaStatMap : JoinedSubclassMapping<MapAreaStat>
    {
        public MapAreaStatMap()
        {
            // The backquotes make NHibernate quote the table name for the dialect in use.
            this.Table("`MapAreaStat`");
            // The subclass row shares its Id with the MapNodeStatBase row it extends.
            this.Key(k => k.Column("Id"));
            this.ManyToOne(x => x.MapArea, m => m.Column("MapAreaId"));
            this.Property(x => x.ExportDataPath);
            this.Property(x => x.ProcessedDataPath);
            this.Bag(x => x.ChildMapNodeStats, m =>
            {
                m.Key(k => k.Column("ParentAreaStatId"));
                m.Inverse(true);
                // Child areas carry this same bag, so a cascade walks down level by level through
                // every nested area.
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
        }
    }

    /// <summary>
    /// A section's stats in a build. Its updates replace the collision counts, attributes,
    /// platform and aggregate stats with new lists, which the bags of those take in place of
    /// their old items (see <see cref="ReplacedBagAccessor"/>).
    /// </summary>
    public class MapSectionStatMap : JoinedSubclassMapping<MapSectionStat>
    {
        public MapSectionStatMap()
        {
            this.Table("`MapSectionStat`");
            this.Key(k => k.Column("Id"));
            this.ManyToOne(x => x.MapSection, m => m.Column("MapSectionId"));
            // The polygon goes through GeometryType and is stored as well-known text in one clob
            // column, not as a spatial column type.
            this.Property(x => x.VectorMapPoints, m => m.Type<GeometryType<IPolygon>>());
            this.Property(x => x.ExportArchetypes);
            this.Property(x => x.ExportEntities);
            this.Property(x => x.CollisionPolygonCount);
            this.Property(x => x.LastExportUser);
            this.Property(x => x.LastExportTime);
            this.Property(x => x.DCCSourceFilename);
            this.Property(x => x.ExportZipFilepath);
            this.Bag(x => x.CollisionTypePolygonCounts, m =>
            {
                m.Access(typeof(ReplacedBagAccessor));
                // ReferencedStatId matches the column CollisionPolyStatMap maps for
                // ReferencedStat; these rows live in the MapSectionStatCollisionPolyStat table
                // that MapSectionCollisionPolyStatMap sets up.
                m.Key(k => k.Column("ReferencedStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
            this.Bag(x => x.Archetypes, m =>
            {
                // Archetypes, entities and car generators sit in their own tables, but each points
                // back through a MapSectionStatId column, and their many-to-one must use that same
                // column name for these inverse bags to find them.
                m.Key(k => k.Column("MapSectionStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
            this.Bag(x => x.Entities, m =>
            {
                m.Key(k => k.Column("MapSectionStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
            this.Bag(x => x.CarGens, m =>
            {
                m.Key(k => k.Column("MapSectionStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
            this.Bag(x => x.MapSectionPlatformStats, m =>
            {
                m.Access(typeof(ReplacedBagAccessor));
                m.Key(k => k.Column("MapSectionStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
            this.Bag(x => x.Attributes, m =>
            {
                m.Access(typeof(ReplacedBagAccessor));
                m.Key(k => k.Column("MapSectionStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
            this.Bag(x => x.AggregatedStats, m =>
            {
                m.Access(typeof(ReplacedBagAccessor));
                m.Key(k => k.Column("MapSectionStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
        }
    }

    public class MapSectionPlatformStatMap : DomainEntityBaseMap<MapSectionPlatformStat>
    {
        public MapSectionPlatformStatMap()
        {
            // This is the owning side of MapSectionStat's MapSectionPlatformStats bag.
            this.ManyToOne(x => x.MapSectionStat, m => m.Column("MapSectionStatId"));
            this.ManyToOne(x => x.Platform, m => m.Column("PlatformId"));
            this.ManyToOne(x => x.FileType, m => m.Column("FileTypeId"));
            this.Property(x => x.PhysicalSize);
            this.Property(x => x.VirtualSize);
        }
    }

    public class MapSectionAttributeStatMap : DomainEntityBaseMap<MapSectionAttributeStat>
    {
        public MapSectionAttributeStatMap()
        {
            this.ManyToOne(x => x.MapSectionStat, m => m.Column("MapSectionStatId"));
            this.Property(x => x.Name);
            this.Property(x => x.Type);
            this.Property(x => x.Value);
        }
    }

    public class MapSectionAggregateStatMap : DomainEntityBaseMap<MapSectionAggregateStat>
    {
        public MapSectionAggregateStatMap()
        {
            // This is the owning side of MapSectionStat's AggregatedStats bag.
            this.ManyToOne(x => x.MapSectionStat, m => m.Column("MapSectionStatId"));
            this.ManyToOne(x => x.Group, m => m.Column("GroupId"));
            this.ManyToOne(x => x.LodLevel, m => m.Column("LodLevelId"));
            this.ManyToOne(x => x.EntityType, m => m.Column("EntityTypeId"));
            this.Property(x => x.IncludesPropGroup);
            this.Property(x => x.TotalCount);
            this.Property(x => x.UniqueCount);
            this.Property(x => x.DrawableCost);
            this.Property(x => x.TXDCost);
            this.Property(x => x.TXDCount);
            this.Property(x => x.ShaderCount);
            this.Property(x => x.TextureCount);
            this.Property(x => x.PolygonCount);
            this.Property(x => x.CollisionCount);
            this.Property(x => x.LodDistance);
            this.Bag(x => x.CollisionTypePolygonCounts, m =>
            {
                // Same ReferencedStatId key as on sections, but it is looked up in the
                // MapSectionAggregateStatCollisionPolyStat table, so section and aggregate ids
                // never share one table.
                m.Key(k => k.Column("ReferencedStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
        }
    }

    /// <summary>
    /// The collision polygon counts of one kind of stat, in a table named after that kind.
    /// </summary>
    public abstract class CollisionPolyStatMap<T> : DomainEntityBaseMap<CollisionPolyStat<T>>
        where T : DomainEntityBase
    {
        protected CollisionPolyStatMap()
        {
            // The table is named after the referenced entity's class: for MapSectionStat this
            // gives `MapSectionStatCollisionPolyStat`, so renaming that class renames the table.
            this.Table("`" + typeof(T).Name + "CollisionPolyStat`");
            this.ManyToOne(x => x.ReferencedStat, m => m.Column("ReferencedStatId"));
            this.Property(x => x.CollisionFlags);
            this.Property(x => x.PolygonCount);
            this.ManyToOne(x => x.PrimitiveType, m => m.Column("PrimitiveTypeId"));
        }
    }

    /// <summary>
    /// These two fix T and so produce the two concrete collision tables; the generic map itself is
    /// abstract.
    /// </summary>
    public class MapSectionCollisionPolyStatMap : CollisionPolyStatMap<MapSectionStat> { }
    public class MapSectionAggregateCollisionPolyStatMap : CollisionPolyStatMap<MapSectionAggregateStat> { }

    public class StatGroupMap : EnumReferenceMap<StatGroup> { }
    public class StatLodLevelMap : EnumReferenceMap<StatLodLevel> { }
    public class StatEntityTypeMap : EnumReferenceMap<StatEntityType> { }
    public class CollisionPrimitiveTypeMap : EnumReferenceMap<CollisionPrimitiveType> { }
    #endregion // Map hierarchy mappings
} // LORVIVIO.Statistics.Domain.NHibernate namespace
