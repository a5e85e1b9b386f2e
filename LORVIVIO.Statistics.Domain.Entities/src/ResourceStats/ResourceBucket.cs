using LORVIVIO.Model.Statistics.Platform;

namespace LORVIVIO.Statistics.Domain.Entities.ResourceStats
{
    /// <summary>
    /// One memory bucket of a resource stat: its type, id, size and capacity.
    /// </summary>
    public class ResourceBucket : DomainEntityBase
    {
        #region Constructor(s)
        public ResourceBucket()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        public virtual ResourceStat ResourceStat { get; set; }
        public virtual EnumReference<ResourceBucketType> BucketType { get; set; }
        public virtual uint BucketId { get; set; }
        public virtual uint Size { get; set; }
        public virtual uint Capacity { get; set; }
        #endregion // Properties
    } // ResourceBucket
} // LORVIVIO.Statistics.Domain.Entities.ResourceStats namespace
