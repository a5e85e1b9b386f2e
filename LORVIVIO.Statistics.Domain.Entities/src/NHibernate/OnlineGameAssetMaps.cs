/*
 * Maps online game assets, memory heaps, pools and stores, mission checkpoints, ranks and unlocks,
 * and the enum reference tables they use. Most asset types need nothing beyond the columns their
 * generic base map gives them, so their maps are empty subclasses. The rest add a reference column
 * or a few plain properties.
 */
using NHibernate.Mapping.ByCode;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;
using LORVIVIO.Statistics.Domain.Entities.Memory;

namespace LORVIVIO.Statistics.Domain.NHibernate
{
    #region Game asset mappings
    public class MovieMap : GameAssetMap<Movie> { }
    public class WebSiteMap : GameAssetMap<WebSite> { }
    public class PropertyMap : FriendlyGameAssetMap<Property> { }
    public class RadioStationMap : FriendlyGameAssetMap<RadioStation> { }
    public class TVShowMap : FriendlyGameAssetMap<TVShow> { }
    public class MemoryHeapMap : GameAssetMap<MemoryHeap> { }
    public class MemoryPoolMap : GameAssetMap<MemoryPool> { }
    public class MemoryStoreMap : GameAssetMap<MemoryStore> { }

    public class MiniGameVariantMap : FriendlyGameAssetMap<MiniGameVariant>
    {
        public MiniGameVariantMap()
        {
            this.ManyToOne(x => x.MatchType, m => m.Column("MatchTypeId"));
            // The position is kept as three separate columns, not through GeometryType.
            this.Property(x => x.X);
            this.Property(x => x.Y);
            this.Property(x => x.Z);
        }
    }

    public class ShopMap : FriendlyGameAssetMap<Shop>
    {
        public ShopMap()
        {
            // Only the shop type column is added on top of the base asset columns.
            this.ManyToOne(x => x.ShopType, m => m.Column("ShopTypeId"));
        }
    }

    public class ShopItemMap : FriendlyGameAssetMap<ShopItem>
    {
        public ShopItemMap()
        {
            this.Property(x => x.Category);
            this.Property(x => x.SubCategory);
        }
    }
    #endregion // Game asset mappings

    #region Mission, rank and unlock mappings
    public class MissionCheckpointMap : DomainEntityBaseMap<MissionCheckpoint>
    {
        public MissionCheckpointMap()
        {
            this.Property(x => x.Name);
            this.Property(x => x.ProjectedAttempts);
            this.Property(x => x.ProjectedAttemptsMin);
            this.Property(x => x.ProjectedAttemptsMax);
            this.Property(x => x.InBugstar);
            // Index is a reserved word in SQL, so the column name is backquoted, which makes
            // NHibernate quote it for the dialect in use.
            this.Property(x => x.Index, m => m.Column("`Index`"));
            // Mapped only from the checkpoint side; no collection of checkpoints is mapped in this
            // file.
            this.ManyToOne(x => x.Mission, m => m.Column("MissionId"));
        }
    }

    public class RankMap : DomainEntityBaseMap<Rank>
    {
        public RankMap()
        {
            this.Property(x => x.Level);
            this.Property(x => x.Experience);
            this.Property(x => x.Name);
        }
    }

    public class UnlockMap : DomainEntityBaseMap<Unlock>
    {
        public UnlockMap()
        {
            this.Property(x => x.Name);
            // Rank is backquoted for the same reason as Index, since it is a keyword or function
            // name in several SQL dialects.
            this.Property(x => x.Rank, m => m.Column("`Rank`"));
            this.ManyToOne(x => x.UnlockType, m => m.Column("UnlockTypeId"));
        }
    }
    #endregion // Mission, rank and unlock mappings

    #region Enum reference mappings
    public class MatchTypeMap : EnumReferenceMap<LORVIVIO.Statistics.Common.MatchType> { }
    public class ShopTypeMap : EnumReferenceMap<LORVIVIO.Statistics.Common.ShopType> { }
    public class UnlockTypeMap : EnumReferenceMap<LORVIVIO.Statistics.Common.UnlockType> { }
    public class MissionCategoryMap : EnumReferenceMap<LORVIVIO.Model.Common.Mission.MissionCategory> { }
    #endregion // Enum reference mappings
} // LORVIVIO.Statistics.Domain.NHibernate namespace
