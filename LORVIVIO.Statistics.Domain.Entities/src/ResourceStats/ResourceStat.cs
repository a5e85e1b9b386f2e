using System;
using System.Collections.Generic;

namespace LORVIVIO.Statistics.Domain.Entities.ResourceStats
{
    /// <summary>
    /// The sizes of one built resource on one platform, as its buckets, at the time it was taken.
    /// </summary>
    public class ResourceStat : DomainEntityBase
    {
        #region Constructor(s)
        public ResourceStat()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        public virtual ResourceName ResourceName { get; set; }
        public virtual string SourceFilename { get; set; }
        public virtual string DestinationFilename { get; set; }
        public virtual EnumReference<LORVIVIO.Platform.Platform> Platform { get; set; }
        public virtual EnumReference<LORVIVIO.Platform.FileType> FileType { get; set; }
        public virtual DateTime Timestamp { get; set; }
        public virtual IList<ResourceBucket> Buckets { get; set; }
        #endregion // Properties
    } // ResourceStat
} // LORVIVIO.Statistics.Domain.Entities.ResourceStats namespace
