/*
 * Maps the stats of archetypes, interiors, rooms, portals and entities in map sections to tables
 * with NHibernate mapping-by-code. Archetype and room stat kinds extend the game asset stat tables
 * by joined subclassing, while portal, drawable lod, TXD size, entity and car generator stats are
 * plain entity mappings linked by foreign key columns. Child lists are inverse bags, so the
 * child's many-to-one writes the key, and most of them cascade saves and deletes from parent to
 * child.
 */
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using GeoAPI.Geometries;
using LORVIVIO.Statistics.Domain.Entities;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats;

namespace LORVIVIO.Statistics.Domain.NHibernate
{
    #region Archetype stat mappings
    /// <summary>
    /// The stats of an archetype in a map section of a build; each kind of archetype stat adds a
    /// table joined to this one by id.
    /// </summary>
    public class ArchetypeStatMap : GameAssetStatMap<ArchetypeStat>
    {
        public ArchetypeStatMap()
        {
            // The stat is tied both to the archetype it measures and to the MapSectionStat it was
            // gathered in; each column holds the id of that row.
            this.ManyToOne(x => x.Archetype, m => m.Column("ArchetypeId"));
            this.ManyToOne(x => x.MapSectionStat, m => m.Column("MapSectionStatId"));
            // The bounding box corners are stored as points with the GeometryType<IPoint> user
            // type rather than as separate coordinate columns.
            this.Property(x => x.BoundingBoxMin, m => m.Type<GeometryType<IPoint>>());
            this.Property(x => x.BoundingBoxMax, m => m.Type<GeometryType<IPoint>>());
            // Because the bag is inverse, the ReferencedStat side of each child writes
            // ReferencedStatId; the cascade saves and deletes children with this stat and deletes
            // any child dropped from the list.
            this.Bag(x => x.CollisionTypePolygonCounts, m =>
            {
                m.Key(k => k.Column("ReferencedStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
            // TXD sizes go to `ArchetypeStatTxdExportSizeStat`, the table TxdExportSizeStatMap
            // names after ArchetypeStat, so they use the same ReferencedStatId column name as room
            // sizes without sharing rows.
            this.Bag(x => x.TxdExportSizes, m =>
            {
                m.Key(k => k.Column("ReferencedStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
        }
    }

    public class SimpleMapArchetypeStatMap : GameAssetStatMap<SimpleMapArchetypeStat>
    {
        public SimpleMapArchetypeStatMap()
        {
            this.Property(x => x.IsDynamic);
            this.Property(x => x.CollisionGroup);
            this.Property(x => x.ForceBakeCollision);
            this.Property(x => x.NeverBakeCollision);
            // Lod and spawn point children point back through ArchetypeStatId; removing one from
            // its list deletes its row when this stat is saved.
            this.Bag(x => x.DrawableLods, m =>
            {
                m.Key(k => k.Column("ArchetypeStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
            this.Bag(x => x.SpawnPointStats, m =>
            {
                m.Key(k => k.Column("ArchetypeStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
        }
    }

    /// <summary>
    /// Adds no columns of its own, yet through GameAssetStatMap it still gets a
    /// `DrawableArchetypeStat` table keyed by Id.
    /// </summary>
    public class DrawableArchetypeStatMap : GameAssetStatMap<DrawableArchetypeStat> { }

    public class FragmentArchetypeStatMap : GameAssetStatMap<FragmentArchetypeStat>
    {
        public FragmentArchetypeStatMap()
        {
            this.Property(x => x.FragmentCount);
            this.Property(x => x.IsCloth);
        }
    }

    public class InteriorArchetypeStatMap : GameAssetStatMap<InteriorArchetypeStat>
    {
        public InteriorArchetypeStatMap()
        {
            // Rooms and portals cascade with the interior stat, so deleting the interior stat
            // deletes them too.
            this.Bag(x => x.RoomStats, m =>
            {
                m.Key(k => k.Column("InteriorStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
            this.Bag(x => x.PortalStats, m =>
            {
                m.Key(k => k.Column("InteriorStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
            // Unlike rooms and portals, entity stats have no cascade: saving or deleting the
            // interior stat leaves them alone, and they must be saved on their own with
            // InteriorStat set.
            this.Bag(x => x.EntityStats, m =>
            {
                m.Key(k => k.Column("InteriorStatId"));
                m.Inverse(true);
            }, r => r.OneToMany());
        }
    }

    public class StatedAnimArchetypeStatMap : GameAssetStatMap<StatedAnimArchetypeStat>
    {
        public StatedAnimArchetypeStatMap()
        {
            // A many-to-many through the quoted join table; this side is not inverse, so it writes
            // one link row per component, and with no cascade each component stat must already be
            // saved.
            this.Bag(x => x.ComponentArchetypeStats, m =>
            {
                m.Table("`StatedAnimArchetypeStat_Component`");
                m.Key(k => k.Column("StatedAnimArchetypeStatId"));
            }, r => r.ManyToMany(p => p.Column("ComponentArchetypeStatId")));
        }
    }

    public class RoomStatMap : GameAssetStatMap<RoomStat>
    {
        public RoomStatMap()
        {
            this.ManyToOne(x => x.InteriorStat, m => m.Column("InteriorStatId"));
            this.ManyToOne(x => x.Room, m => m.Column("RoomId"));
            this.Property(x => x.BoundingBoxMin, m => m.Type<GeometryType<IPoint>>());
            this.Property(x => x.BoundingBoxMax, m => m.Type<GeometryType<IPoint>>());
            this.Property(x => x.ExportGeometrySize);
            this.Property(x => x.PolygonCount);
            this.Property(x => x.CollisionPolygonCount);
            this.Bag(x => x.TxdExportSizes, m =>
            {
                m.Key(k => k.Column("ReferencedStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
            this.Bag(x => x.CollisionTypePolygonCounts, m =>
            {
                m.Key(k => k.Column("ReferencedStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
            // Entity stats find their room through RoomStatId, a column separate from
            // InteriorStatId, so one entity stat can point at a room and at its interior at the
            // same time.
            this.Bag(x => x.EntityStats, m =>
            {
                m.Key(k => k.Column("RoomStatId"));
                m.Inverse(true);
            }, r => r.OneToMany());
        }
    }

    public class PortalStatMap : DomainEntityBaseMap<PortalStat>
    {
        public PortalStatMap()
        {
            this.ManyToOne(x => x.InteriorStat, m => m.Column("InteriorStatId"));
            this.Property(x => x.Name);
            // A portal links two room stats, held as separate references A and B; nothing here
            // orders them.
            this.ManyToOne(x => x.RoomStatA, m => m.Column("RoomStatAId"));
            this.ManyToOne(x => x.RoomStatB, m => m.Column("RoomStatBId"));
        }
    }

    public class DrawableLodStatMap : DomainEntityBaseMap<DrawableLodStat>
    {
        public DrawableLodStatMap()
        {
            this.ManyToOne(x => x.ArchetypeStat, m => m.Column("ArchetypeStatId"));
            this.ManyToOne(x => x.LodLevel, m => m.Column("LodLevelId"));
            this.Property(x => x.LodDistance);
            this.Property(x => x.PolygonCount);
        }
    }

    /// <summary>
    /// The texture dictionary export sizes of one kind of stat, in a table named after that kind.
    /// </summary>
    public abstract class TxdExportSizeStatMap<T> : DomainEntityBaseMap<TxdExportSizeStat<T>>
        where T : DomainEntityBase
    {
        protected TxdExportSizeStatMap()
        {
            // The table name is built from the owner type, e.g. ArchetypeStat gives
            // `ArchetypeStatTxdExportSizeStat` and RoomStat gives `RoomStatTxdExportSizeStat`; the
            // backticks make NHibernate quote the name in SQL.
            this.Table("`" + typeof(T).Name + "TxdExportSizeStat`");
            // ReferencedStat is the owning side of the inverse TxdExportSizes bags, so setting it
            // is what stores ReferencedStatId.
            this.ManyToOne(x => x.ReferencedStat, m => m.Column("ReferencedStatId"));
            this.Property(x => x.TxdName);
            this.Property(x => x.Size);
        }
    }

    /// <summary>
    /// Each owner type needs a concrete class of its own, because the generic base maps are
    /// abstract.
    /// </summary>
    public class ArchetypeTxdExportSizeStatMap : TxdExportSizeStatMap<ArchetypeStat> { }
    public class RoomTxdExportSizeStatMap : TxdExportSizeStatMap<RoomStat> { }
    public class ArchetypeCollisionPolyStatMap : CollisionPolyStatMap<ArchetypeStat> { }
    public class RoomCollisionPolyStatMap : CollisionPolyStatMap<RoomStat> { }
    public class MapDrawableLODLevelMap : EnumReferenceMap<LORVIVIO.Model.Common.Map.MapDrawableLODLevel> { }
    public class LodLevelMap : EnumReferenceMap<LORVIVIO.Model.Common.Map.LodLevel> { }
    #endregion // Archetype stat mappings

    #region Entity stat mappings
    /// <summary>
    /// The stats of an entity placed in a map section of a build, with its lod parent.
    /// </summary>
    public class EntityStatMap : DomainEntityBaseMap<EntityStat>
    {
        public EntityStatMap()
        {
            // An entity stat links to its build, entity, archetype stat, map section stat,
            // interior stat and room stat; each reference is a foreign key column named after the
            // property.
            this.ManyToOne(x => x.Build, m => m.Column("BuildId"));
            this.ManyToOne(x => x.Entity, m => m.Column("EntityId"));
            this.ManyToOne(x => x.ArchetypeStat, m => m.Column("ArchetypeStatId"));
            this.ManyToOne(x => x.MapSectionStat, m => m.Column("MapSectionStatId"));
            this.ManyToOne(x => x.InteriorStat, m => m.Column("InteriorStatId"));
            this.ManyToOne(x => x.RoomStat, m => m.Column("RoomStatId"));
            this.Property(x => x.Location, m => m.Type<GeometryType<IPoint>>());
            this.Property(x => x.BoundingBoxMin, m => m.Type<GeometryType<IPoint>>());
            this.Property(x => x.BoundingBoxMax, m => m.Type<GeometryType<IPoint>>());
            this.Property(x => x.PriorityLevel);
            this.Property(x => x.IsLowPriority);
            this.Property(x => x.IsReference);
            this.Property(x => x.IsInteriorReference);
            this.ManyToOne(x => x.LodLevel, m => m.Column("LodLevelId"));
            this.Property(x => x.LodDistanceOverride);
            // LodParent and LodChildren form a tree within one table, both on LodParentId; since
            // LodChildren is inverse with no cascade, a child is linked only when its own
            // LodParent is set and it is saved.
            this.ManyToOne(x => x.LodParent, m => m.Column("LodParentId"));
            this.Bag(x => x.LodChildren, m =>
            {
                m.Key(k => k.Column("LodParentId"));
                m.Inverse(true);
            }, r => r.OneToMany());
            this.Property(x => x.ForceBakeCollision);
        }
    }

    public class CarGenStatMap : DomainEntityBaseMap<CarGenStat>
    {
        public CarGenStatMap()
        {
            this.ManyToOne(x => x.MapSectionStat, m => m.Column("MapSectionStatId"));
            this.Property(x => x.Name);
            this.Property(x => x.Position, m => m.Type<GeometryType<IPoint>>());
            this.Property(x => x.IsPolice);
            this.Property(x => x.IsFire);
        }
    }
    #endregion // Entity stat mappings
} // LORVIVIO.Statistics.Domain.NHibernate namespace
