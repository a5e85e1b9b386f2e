/*
 * Maps the game asset entities and their enum lookup tables with NHibernate mapping-by-code. Most
 * assets go through GameAssetMap, which adds the shared ModifiedOn, Name and indexed Identifier
 * columns, so a simple asset needs only an empty subclass. Archetypes instead share one table that
 * a discriminator column splits by kind. Each enum the statistics use gets a table of its values
 * through EnumReferenceMap.
 */
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using ClipDictionaryCategory = LORVIVIO.Model.Common.Animation.ClipDictionaryCategory;
using LORVIVIO.Statistics.Domain.Entities;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Domain.NHibernate
{
    /// <summary>
    /// Mapping of a game asset: its name, identifier and modification time.
    /// </summary>
    public abstract class GameAssetMap<T> : DomainEntityBaseMap<T>
        where T : GameAssetBase
    {
        #region Constructor(s)
        protected GameAssetMap()
        {
            this.Property(x => x.ModifiedOn);
            this.Property(x => x.Name);
            // The index name is built from the type, e.g. Mission gives Mission_Identifier, so
            // each asset table gets a distinctly named index on Identifier.
            this.Property(x => x.Identifier, m => m.Index(typeof(T).Name + "_Identifier"));
        }
        #endregion // Constructor(s)
    } // GameAssetMap<T>

    /// <summary>
    /// Mapping of a game asset that also has a display name.
    /// </summary>
    public abstract class FriendlyGameAssetMap<T> : GameAssetMap<T>
        where T : FriendlyGameAssetBase
    {
        #region Constructor(s)
        protected FriendlyGameAssetMap()
        {
            this.Property(x => x.FriendlyName);
        }
        #endregion // Constructor(s)
    } // FriendlyGameAssetMap<T>

    #region Game asset mappings
    /// <summary>
    /// An empty subclass is enough for assets with no fields beyond the shared ones; the mapper
    /// still needs one concrete class per entity.
    /// </summary>
    public class AnimationMap : GameAssetMap<Animation> { }
    public class ClipMap : GameAssetMap<Clip> { }
    public class DrawListMap : GameAssetMap<DrawList> { }
    public class EntityMap : GameAssetMap<Entity> { }
    public class MapAreaMap : GameAssetMap<MapArea> { }
    public class MapSectionMap : GameAssetMap<MapSection> { }
    public class RoomMap : GameAssetMap<Room> { }
    public class ShaderMap : GameAssetMap<Shader> { }
    public class XPCategoryMap : FriendlyGameAssetMap<XPCategory> { }
    public class XPTypeMap : FriendlyGameAssetMap<XPType> { }

    public class BuildMap : GameAssetMap<Build>
    {
        public BuildMap()
        {
            this.Property(x => x.GameVersion);
            this.Property(x => x.HasAssetStats);
            this.Property(x => x.HasProcessedStats);
            this.Property(x => x.HasAutomatedEverythingStats);
            this.Property(x => x.HasAutomatedMapOnlyStats);
            this.Property(x => x.HasAutomatedNighttimeMapOnlyStats);
            this.Property(x => x.HasMagDemoStats);
            this.Property(x => x.HasMemShortfallStats);
            this.Property(x => x.HasShapeTestStats);
        }
    }

    public class TextureMap : GameAssetMap<Texture>
    {
        public TextureMap()
        {
            this.Property(x => x.Filename);
            this.Property(x => x.AlphaFilename);
            this.Property(x => x.TextureType);
        }
    }

    public class MissionMap : GameAssetMap<Mission>
    {
        public MissionMap()
        {
            this.Property(x => x.Description);
            this.Property(x => x.ScriptName);
            this.Property(x => x.Variant);
            this.Property(x => x.MissionId);
            this.Property(x => x.BugstarId);
            this.Property(x => x.ProjectedAttempts);
            this.Property(x => x.ProjectedAttemptsMin);
            this.Property(x => x.ProjectedAttemptsMax);
            this.Property(x => x.AltIdentifier);
            this.ManyToOne(x => x.GameType, m => m.Column("GameTypeId"));
            this.Property(x => x.Active);
            this.Property(x => x.InBugstar);
            this.ManyToOne(x => x.Category, m => m.Column("CategoryId"));
            // The mission owns its checkpoints: the inverse bag leaves MissionId to each
            // checkpoint's side, and the cascade saves and deletes them with the mission, along
            // with any removed from the list.
            this.Bag(x => x.Checkpoints, m =>
            {
                m.Key(k => k.Column("MissionId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
        }
    }

    /// <summary>
    /// This GameName belongs to the asset itself, while VehicleStat keeps a GameName of its own for
    /// each build.
    /// </summary>
    public class VehicleMap : GameAssetMap<Vehicle>
    {
        public VehicleMap()
        {
            this.Property(x => x.Category);
            this.Property(x => x.FriendlyName);
            this.Property(x => x.GameName);
        }
    }

    /// <summary>
    /// Maps the same four fields that Weapon.Update copies from a WeaponDto, so all of them reach
    /// the database.
    /// </summary>
    public class WeaponMap : GameAssetMap<Weapon>
    {
        public WeaponMap()
        {
            this.Property(x => x.Category);
            this.Property(x => x.FriendlyName);
            this.Property(x => x.ModelName);
            this.Property(x => x.StatName);
        }
    }

    public class CashPackMap : GameAssetMap<CashPack>
    {
        public CashPackMap()
        {
            this.Property(x => x.InGameAmount);
            this.Property(x => x.Active);
        }
    }

    public class CharacterMap : GameAssetMap<Character>
    {
        public CharacterMap()
        {
            this.Property(x => x.Category);
        }
    }

    public class ClipDictionaryMap : GameAssetMap<ClipDictionary>
    {
        public ClipDictionaryMap()
        {
            // Unlike Character's Category, which is a plain column, a clip dictionary's Category
            // is a reference stored as CategoryId.
            this.ManyToOne(x => x.Category, m => m.Column("CategoryId"));
        }
    }

    public class CutsceneMap : GameAssetMap<Cutscene>
    {
        public CutsceneMap()
        {
            this.Property(x => x.Duration);
            this.Property(x => x.FriendlyName);
            this.ManyToOne(x => x.Mission, m => m.Column("MissionId"));
            this.Property(x => x.HasBranch);
        }
    }

    public class LevelMap : GameAssetMap<Level>
    {
        public LevelMap()
        {
            this.Property(x => x.Description);
            this.Property(x => x.LevelIdx);
        }
    }
    #endregion // Game asset mappings

    #region Archetype mappings
    /// <summary>
    /// Archetypes of all kinds share one table; the Type column tells the kind by a letter:
    /// 'd'rawable, 'f'ragment, 'i'nterior or stated 'a'nim.
    /// </summary>
    public class ArchetypeMap : DomainEntityBaseMap<Archetype>
    {
        public ArchetypeMap()
        {
            // The discriminator is a non-null, one-character Type column, so every row needs one
            // of the letters set by the subclass maps below.
            this.Discriminator(m =>
            {
                m.Column("Type");
                m.Length(1);
                m.NotNullable(true);
            });
            // ArchetypeMap derives from DomainEntityBaseMap rather than GameAssetMap, so it maps
            // ModifiedOn, Name and Identifier itself, with the fixed index name
            // Archetype_Identifier.
            this.Property(x => x.ModifiedOn);
            this.Property(x => x.Name);
            this.Property(x => x.Identifier, m => m.Index("Archetype_Identifier"));
        }
    }

    public class DrawableArchetypeMap : SubclassMapping<DrawableArchetype>
    {
        /// <summary>
        /// A new kind of archetype needs its own unused one-letter value, to fit the Length(1)
        /// column.
        /// </summary>
        public DrawableArchetypeMap() { this.DiscriminatorValue("d"); }
    }

    public class FragmentArchetypeMap : SubclassMapping<FragmentArchetype>
    {
        public FragmentArchetypeMap() { this.DiscriminatorValue("f"); }
    }

    public class InteriorArchetypeMap : SubclassMapping<InteriorArchetype>
    {
        public InteriorArchetypeMap() { this.DiscriminatorValue("i"); }
    }

    public class StatedAnimArchetypeMap : SubclassMapping<StatedAnimArchetype>
    {
        public StatedAnimArchetypeMap() { this.DiscriminatorValue("a"); }
    }
    #endregion // Archetype mappings

    #region Enum reference mappings
    /// <summary>
    /// Mapping of the table that holds the values of one enum.
    /// </summary>
    public abstract class EnumReferenceMap<T> : DomainEntityBaseMap<EnumReference<T>>
        where T : struct
    {
        #region Constructor(s)
        protected EnumReferenceMap()
        {
            // Each enum gets a table named after its type in quotes, e.g. `Platform` for the
            // Platform enum.
            this.Table("`" + typeof(T).Name + "`");
            // Value is unique and not null, so one enum value maps to at most one row, and saving
            // a second row with the same Value fails.
            this.Property(x => x.Value, m => { m.Unique(true); m.NotNullable(true); });
            this.Property(x => x.Name);
        }
        #endregion // Constructor(s)
    } // EnumReferenceMap<T>

    /// <summary>
    /// Each enum needs a concrete class of its own, because EnumReferenceMap is abstract.
    /// </summary>
    public class ClipDictionaryCategoryMap : EnumReferenceMap<ClipDictionaryCategory> { }
    public class PlatformMap : EnumReferenceMap<LORVIVIO.Platform.Platform> { }
    public class GameTypeMap : EnumReferenceMap<LORVIVIO.Statistics.Common.GameType> { }
    public class FileTypeMap : EnumReferenceMap<LORVIVIO.Platform.FileType> { }
    public class SpawnPointAvailableModesMap : EnumReferenceMap<LORVIVIO.Model.Common.Map.SpawnPointAvailableModes> { }
    #endregion // Enum reference mappings
} // LORVIVIO.Statistics.Domain.NHibernate namespace
