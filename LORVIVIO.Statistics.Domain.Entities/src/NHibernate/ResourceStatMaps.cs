/*
 * Maps resource statistics. Each stat names a resource, its platform and file type, and records
 * source and destination files with a timestamp. It owns a bag of bucket rows, each holding a
 * bucket type, id, size and capacity.
 */
using NHibernate.Mapping.ByCode;
using LORVIVIO.Statistics.Domain.Entities.ResourceStats;

namespace LORVIVIO.Statistics.Domain.NHibernate
{
    #region Resource stat mappings
    /// <summary>
    /// Resource names are stored as game assets with only the base asset columns.
    /// </summary>
    public class ResourceNameMap : GameAssetMap<ResourceName> { }

    public class ResourceStatMap : DomainEntityBaseMap<ResourceStat>
    {
        public ResourceStatMap()
        {
            this.ManyToOne(x => x.ResourceName, m => m.Column("ResourceNameId"));
            this.Property(x => x.SourceFilename);
            this.Property(x => x.DestinationFilename);
            this.ManyToOne(x => x.Platform, m => m.Column("PlatformId"));
            this.ManyToOne(x => x.FileType, m => m.Column("FileTypeId"));
            this.Property(x => x.Timestamp);
            // The bag is inverse, so a bucket is tied to its stat only through
            // ResourceBucket.ResourceStat writing ResourceStatId; with delete-orphans, dropping a
            // bucket from this bag deletes its row.
            this.Bag(x => x.Buckets, m =>
            {
                m.Key(k => k.Column("ResourceStatId"));
                m.Inverse(true);
                m.Cascade(Cascade.All | Cascade.DeleteOrphans);
            }, r => r.OneToMany());
        }
    }

    public class ResourceBucketMap : DomainEntityBaseMap<ResourceBucket>
    {
        public ResourceBucketMap()
        {
            this.ManyToOne(x => x.ResourceStat, m => m.Column("ResourceStatId"));
            this.ManyToOne(x => x.BucketType, m => m.Column("BucketTypeId"));
            this.Property(x => x.BucketId);
            this.Property(x => x.Size);
            this.Property(x => x.Capacity);
        }
    }

    public class ResourceBucketTypeMap : EnumReferenceMap<LORVIVIO.Model.Statistics.Platform.ResourceBucketType> { }
    #endregion // Resource stat mappings
} // LORVIVIO.Statistics.Domain.NHibernate namespace
