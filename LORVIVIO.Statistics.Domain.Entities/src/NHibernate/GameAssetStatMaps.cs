/*
 * Maps the per-build stats of game assets with NHibernate mapping-by-code. GameAssetStatBase gets
 * the base table, holding the build and the shader stats. Every stat kind mapped through
 * GameAssetStatMap, the archetype stats included, gets a table joined to it by Id. Per-platform
 * sizes, shader and texture stats, level and spawn point stats and clip dictionary stats are
 * separate entities linked by foreign key columns, and their lists are inverse bags owned by the
 * child's many-to-one.
 */
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using GeoAPI.Geometries;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats.Animation;

namespace LORVIVIO.Statistics.Domain.NHibernate
{
    #region Game asset stat mappings
    /// <summary>
    /// The stats of a game asset in a build: each kind of stat has a table of its own joined to
    /// this one by id, so stats of any kind can be queried by build.
    /// </summary>
    public class GameAssetStatBaseMap : DomainEntityBaseMap<GameAssetStatBase>
    {
        public GameAssetStatBaseMap()
        {
            // BuildId lives only in the base table; joined tables such as VehicleStat hold no
            // build column of their own.
            this.ManyToOne(x => x.Build, m => m.Column("BuildId"));
            // Shader stats point back through ShaderStatMap's GameAssetStatBase reference, which
            // writes GameAssetStatBaseId; the cascade saves and deletes them with a stat of any
            // kind and deletes those removed from the list.
            this.Bag(x => x.ShaderStats, m =>
            {
                m.Key(k => k.Column("GameAssetStatBaseId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
        }
    }

    /// <summary>
    /// Mapping of a stat kind: its own table, keyed by the id of the base stat row.
    /// </summary>
    public abstract class GameAssetStatMap<T> : JoinedSubclassMapping<T>
        where T : GameAssetStatBase
    {
        protected GameAssetStatMap()
        {
            // For example, VehicleStat maps to `VehicleStat`; the Id column is both this table's
            // key and the reference to the base row, so a stat of one kind spans two rows with the
            // same Id.
            this.Table("`" + typeof(T).Name + "`");
            this.Key(k => k.Column("Id"));
        }
    }

    public class VehicleStatMap : GameAssetStatMap<VehicleStat>
    {
        public VehicleStatMap()
        {
            this.ManyToOne(x => x.Vehicle, m => m.Column("VehicleId"));
            this.Property(x => x.GameName);
            this.Property(x => x.PolyCount);
            this.Property(x => x.CollisionCount);
            this.Property(x => x.BoneCount);
            this.Property(x => x.DoorCount);
            this.Property(x => x.ElevatorCount);
            this.Property(x => x.ExtraCount);
            this.Property(x => x.HandlebarCount);
            this.Property(x => x.HasLod1);
            this.Property(x => x.HasLod2);
            this.Property(x => x.HasLod3);
            this.Property(x => x.LightCount);
            this.Property(x => x.PropellerCount);
            this.Property(x => x.RotorCount);
            this.Property(x => x.RudderCount);
            this.Property(x => x.SeatCount);
            this.Property(x => x.WheelCount);
            // The vehicle stat owns its platform stats: VehiclePlatformStatMap writes
            // VehicleStatId, and the cascade deletes them with the vehicle stat or when they are
            // dropped from the list.
            this.Bag(x => x.VehiclePlatformStats, m =>
            {
                m.Key(k => k.Column("VehicleStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
        }
    }

    public class WeaponStatMap : GameAssetStatMap<WeaponStat>
    {
        public WeaponStatMap()
        {
            this.ManyToOne(x => x.Weapon, m => m.Column("WeaponId"));
            this.Property(x => x.PolyCount);
            this.Property(x => x.CollisionCount);
            this.Property(x => x.BoneCount);
            this.Property(x => x.GripCount);
            this.Property(x => x.MagazineCount);
            this.Property(x => x.AttachmentCount);
            this.Property(x => x.LodPolyCount);
            this.Property(x => x.HasLod);
            this.Bag(x => x.WeaponPlatformStats, m =>
            {
                m.Key(k => k.Column("WeaponStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
        }
    }

    public class CharacterStatMap : GameAssetStatMap<CharacterStat>
    {
        public CharacterStatMap()
        {
            this.ManyToOne(x => x.Character, m => m.Column("CharacterId"));
            this.Property(x => x.PolyCount);
            this.Property(x => x.CollisionCount);
            this.Property(x => x.BoneCount);
            this.Property(x => x.ClothPolyCount);
            this.Property(x => x.ClothCount);
            this.Bag(x => x.CharacterPlatformStats, m =>
            {
                m.Key(k => k.Column("CharacterStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
        }
    }
    #endregion // Game asset stat mappings

    #region Platform stat mappings
    /// <summary>
    /// Mapping of the per-platform sizes of a stat.
    /// </summary>
    public abstract class GameAssetPlatformStatMap<T> : DomainEntityBaseMap<T>
        where T : GameAssetPlatformStatBase
    {
        protected GameAssetPlatformStatMap()
        {
            // Every platform stat kind gets PlatformId and the two size columns here; each
            // subclass adds the column that ties it to its owning stat.
            this.ManyToOne(x => x.Platform, m => m.Column("PlatformId"));
            this.Property(x => x.PhysicalSize);
            this.Property(x => x.VirtualSize);
        }
    }

    public class VehiclePlatformStatMap : GameAssetPlatformStatMap<VehiclePlatformStat>
    {
        public VehiclePlatformStatMap()
        {
            this.ManyToOne(x => x.VehicleStat, m => m.Column("VehicleStatId"));
            // Only vehicle platform stats carry the extra HiPhysicalSize and HiVirtualSize
            // columns.
            this.Property(x => x.HiPhysicalSize);
            this.Property(x => x.HiVirtualSize);
        }
    }

    public class WeaponPlatformStatMap : GameAssetPlatformStatMap<WeaponPlatformStat>
    {
        public WeaponPlatformStatMap()
        {
            this.ManyToOne(x => x.WeaponStat, m => m.Column("WeaponStatId"));
        }
    }

    public class CharacterPlatformStatMap : GameAssetPlatformStatMap<CharacterPlatformStat>
    {
        public CharacterPlatformStatMap()
        {
            this.ManyToOne(x => x.CharacterStat, m => m.Column("CharacterStatId"));
        }
    }
    #endregion // Platform stat mappings

    #region Shader stat mappings
    public class ShaderStatMap : DomainEntityBaseMap<ShaderStat>
    {
        public ShaderStatMap()
        {
            this.ManyToOne(x => x.Shader, m => m.Column("ShaderId"));
            this.ManyToOne(x => x.GameAssetStatBase, m => m.Column("GameAssetStatBaseId"));
            // The shader stat owns its texture stats in the same way, with TextureStatMap's
            // ShaderStat writing ShaderStatId.
            this.Bag(x => x.TextureStats, m =>
            {
                m.Key(k => k.Column("ShaderStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
        }
    }

    public class TextureStatMap : DomainEntityBaseMap<TextureStat>
    {
        public TextureStatMap()
        {
            this.ManyToOne(x => x.Texture, m => m.Column("TextureId"));
            this.ManyToOne(x => x.ShaderStat, m => m.Column("ShaderStatId"));
        }
    }
    #endregion // Shader stat mappings

    #region Level stat mappings
    /// <summary>
    /// The stat of a level in a build; its bounds are stored as points.
    /// </summary>
    public class LevelStatMap : DomainEntityBaseMap<LevelStat>
    {
        public LevelStatMap()
        {
            this.ManyToOne(x => x.Build, m => m.Column("BuildId"));
            this.ManyToOne(x => x.Level, m => m.Column("LevelId"));
            this.Property(x => x.ExportDataPath);
            this.Property(x => x.ProcessedDataPath);
            // The level's corners are stored as points, so its bounds run from LowerLeft to
            // UpperRight rather than sitting in four number columns.
            this.Property(x => x.LowerLeft, m => m.Type<GeometryType<IPoint>>());
            this.Property(x => x.UpperRight, m => m.Type<GeometryType<IPoint>>());
            // The image is a separate row, so several level stats can refer to the same
            // LevelImage.
            this.ManyToOne(x => x.BackgroundImage, m => m.Column("BackgroundImageId"));
            // Spawn points under a level cascade with it; SimpleMapArchetypeStatMap also uses the
            // SpawnPointStat table, through ArchetypeStatId.
            this.Bag(x => x.SpawnPointStats, m =>
            {
                m.Key(k => k.Column("LevelStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
        }
    }

    /// <summary>
    /// A level's background image, shared by the stats that name the same bug tracker id.
    /// </summary>
    public class LevelImageMap : DomainEntityBaseMap<LevelImage>
    {
        public LevelImageMap()
        {
            // BugstarId gets an index named LevelImage_BugstarId, so looking up an image by that
            // id need not scan the table.
            this.Property(x => x.BugstarId, m => m.Index("LevelImage_BugstarId"));
            // BinaryBlob maps the image bytes to a blob column, so large images are not cut to a
            // default binary length.
            this.Property(x => x.ImageData, m => m.Type(global::NHibernate.NHibernateUtil.BinaryBlob));
        }
    }

    public class SpawnPointStatMap : DomainEntityBaseMap<SpawnPointStat>
    {
        public SpawnPointStatMap()
        {
            this.Property(x => x.SpawnType);
            this.Property(x => x.Position, m => m.Type<GeometryType<IPoint>>());
            // A spawn point stat can reference a level stat, an archetype stat or both, and each
            // owner's inverse bag reads the matching column.
            this.ManyToOne(x => x.LevelStat, m => m.Column("LevelStatId"));
            this.ManyToOne(x => x.ArchetypeStat, m => m.Column("ArchetypeStatId"));
            this.ManyToOne(x => x.AvailabilityMode, m => m.Column("AvailabilityModeId"));
        }
    }
    #endregion // Level stat mappings

    #region Animation stat mappings
    public class ClipDictionaryStatMap : DomainEntityBaseMap<ClipDictionaryStat>
    {
        public ClipDictionaryStatMap()
        {
            this.ManyToOne(x => x.Build, m => m.Column("BuildId"));
            this.ManyToOne(x => x.ClipDictionary, m => m.Column("ClipDictionaryId"));
            // ClipCount is the only measured value; the stat is tied to a build and a clip
            // dictionary directly, not through GameAssetStatBase.
            this.Property(x => x.ClipCount);
        }
    }
    #endregion // Animation stat mappings
} // LORVIVIO.Statistics.Domain.NHibernate namespace
