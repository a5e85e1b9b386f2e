using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using LORVIVIO.Platform;

namespace LORVIVIO.Model.Statistics.Platform
{
    /// <summary>
    /// Represents a resource (e.g. a Texture) that could be packed into a single 
    /// Physical and/or Virtual address bucket.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ResourceStat
    {
        #region Properties
        /// <summary>
        /// 
        /// </summary>
        [DataMember]
        public LORVIVIO.Platform.Platform Platform { get; set; }

        /// <summary>
        /// 
        /// </summary>
        [DataMember]
        public String ResourceName { get; set; }
        
        /// <summary>
        /// 
        /// </summary>
        [DataMember]
        public string SourceFilename { get; set; }
        
        /// <summary>
        /// 
        /// </summary>
        [DataMember]
        public string DestinationFilename { get; set; }
        
        /// <summary>
        /// 
        /// </summary>
        [DataMember]
        public FileType FileType { get; set; }

        /// <summary>
        /// Sum of all virtual bucket sizes.
        /// </summary>
        [DataMember]
        public long VirtualSize
        {
            // Computed on every read from the current buckets; the empty private setter lets the
            // data contract serializer see a settable member while ignoring any incoming value.
            get { return (CalcVirtualSize()); }
            private set { }
        }

        /// <summary>
        /// Sum of all virtual bucket capacities.
        /// </summary>
        [DataMember]
        public long VirtualCapacity
        {
            get { return (CalcVirtualCapacity()); }
            private set { }
        }

        /// <summary>
        /// Sum of all physical bucket sizes.
        /// </summary>
        [DataMember]
        public long PhysicalSize
        {
            get { return (CalcPhysicalSize()); }
            private set { }
        }

        /// <summary>
        /// Sum of all physical bucket capacities.
        /// </summary>
        [DataMember]
        public long PhysicalCapacity
        {
            get { return (CalcPhysicalCapacity()); }
            private set { }
        }

        /// <summary>
        /// Mapping of physical and virtual buckets to their collection for this resource.
        /// </summary>
        /// <remarks>
        /// This mapping is good for matching to the Graph result that this statistic will
        /// also be a part of; where we're looking for (Platform)(FileType) type relationships.
        /// </remarks>
        [DataMember]
        public IDictionary<ResourceBucketType, ICollection<ResourceBucket>> Buckets { get; set; }

        /// <summary>
        /// Physical buckets for this resource; this is just an alias for:
        ///   Buckets["Physical"];
        /// </summary>
        public ICollection<ResourceBucket> PhysicalBuckets
        {
            get { return (this.Buckets[ResourceBucketType.Physical]); }
        }

        /// <summary>
        /// Virtual buckets for this resource; this is just an alias for:
        ///   Buckets["Virtual"];
        /// </summary>
        public ICollection<ResourceBucket> VirtualBuckets
        {
            get { return (this.Buckets[ResourceBucketType.Virtual]); }
        }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        /// <param name="resourceName">Resource (base) Name</param>
        /// <param name="sourceFilename"></param>
        /// <param name="destFilename"></param>
        /// <param name="filetype">File type</param>
        /// <param name="platform">Platform</param>
        public ResourceStat(string resourceName, string sourceFilename, string destFilename, FileType filetype, LORVIVIO.Platform.Platform platform)
        {
            ResourceName = resourceName;
            SourceFilename = sourceFilename;
            DestinationFilename = destFilename;
            FileType = filetype;
            Platform = platform;
            Buckets = new Dictionary<ResourceBucketType, ICollection<ResourceBucket>>();
            // Pre-creates an empty list for every bucket type so Add by type never needs a key
            // check.
            foreach (ResourceBucketType type in Enum.GetValues(typeof(ResourceBucketType)))
            {
                Buckets[type] = new List<ResourceBucket>();
            }
        }

        /// <summary>
        /// Constructor to allow instantiation from a presupplied list of buckets
        /// </summary>
        /// <param name="resourceName">Resource (base) name</param>
        /// <param name="sourceFilename"></param>
        /// <param name="destFilename"></param>
        /// <param name="filetype">File type</param>
        /// <param name="platform">Platform</param>
        /// <param name="buckets">List of resources</param>
        public ResourceStat(string resourceName, string sourceFilename, string destFilename, FileType filetype, LORVIVIO.Platform.Platform platform, ICollection<ResourceBucket> buckets) :
            this(resourceName, sourceFilename, destFilename, filetype, platform)
        {
            // Each bucket is filed under its own BucketType, so one mixed collection is split into
            // physical and virtual lists.
            foreach (ResourceBucket bucket in buckets)
            {
                Buckets[bucket.BucketType].Add(bucket);
            }
        }
        #endregion // Constructor(s)

        #region Object Model Methods
        /// <summary>
        /// Serialise this ResourceStat object
        /// </summary>
        /// <returns></returns>
        public XElement Serialise()
        {
            // Totals are recomputed at serialise time from the buckets, so they always agree with
            // the bucket lists written alongside them.
            XElement xmlResource = new XElement("Resource",
                new XElement("Name", this.ResourceName),
                new XElement("SourceFilename", this.SourceFilename),
                new XElement("DestinationFilename", this.DestinationFilename),
                new XElement("FileType", this.FileType.ToString()),
                new XElement("Platform", this.Platform.ToString()),
                new XElement("VirtualSize", this.VirtualSize),
                new XElement("VirtualCapacity", this.VirtualCapacity),
                new XElement("PhysicalSize", this.PhysicalSize),
                new XElement("PhysicalCapacity", this.PhysicalCapacity),
                new XElement("PhysicalBuckets",
                    (from bucket in this.PhysicalBuckets
                     select (bucket.Serialise()))),
                new XElement("VirtualBuckets",
                     (from bucket in this.VirtualBuckets
                      select (bucket.Serialise())))
            );

            return (xmlResource);
        }

        #region Private Methods
        #region Calculation Methods
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private long CalcPhysicalSize()
        {
            // Each uint is widened to long before summing, so many buckets near 4 GB each total
            // correctly instead of wrapping; an empty list sums to 0.
            return (this.PhysicalBuckets.Select(stat => stat.Size).Sum(s => (long)s));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private long CalcPhysicalCapacity()
        {
            return (this.PhysicalBuckets.Select(stat => stat.Capacity).Sum(s => (long)s));
        }

        private float CalcPhysicalMeanLoss()
        {
            return (MeanLoss(CalcPhysicalSize(), CalcPhysicalCapacity()));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private long CalcVirtualSize()
        {
            return (this.VirtualBuckets.Select(stat => stat.Size).Sum(s => (long)s));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private long CalcVirtualCapacity()
        {
            return (this.VirtualBuckets.Select(stat => stat.Capacity).Sum(s => (long)s));
        }

        private float CalcVirtualMeanLoss()
        {
            return (MeanLoss(CalcVirtualSize(), CalcVirtualCapacity()));
        }

        /// <summary>
        /// Calculates the wasted fraction of the capacity.
        /// </summary>
        /// <returns>loss 0.0 (fully used) to 1.0 (fully empty)</returns>
        private static float MeanLoss(long size, long capacity)
        {
            // Example: size 3000, capacity 4000 gives wasted 1000 and loss 0.25. A capacity of 0
            // divides by zero in float, giving NaN or infinity rather than an exception.
            long wasted = capacity - size;
            return ((float)wasted / (float)capacity);
        }
        #endregion // Calculation Methods
        #endregion // Private Methods

        #endregion // Object Model Methods
    }
} // LORVIVIO.Model.Statistics.Platform namespace
