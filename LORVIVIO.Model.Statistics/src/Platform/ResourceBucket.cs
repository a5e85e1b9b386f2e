using System;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Model.Statistics.Platform
{
    /// <summary>
    /// Represents a bucket that contains number of counted resources
    /// </summary>
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportType]
    [System.Runtime.Serialization.DataContract]
    public class ResourceBucket
    {
        #region Properties
        /// <summary>
        /// Size of resources inside this bucket
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public UInt32 Size { get; set; }

        /// <summary>
        /// Maximum capacity of this platforms resource pool
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public UInt32 Capacity { get; set; }

        /// <summary>
        /// Bucket id
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public UInt32 ID { get; set; }

        /// <summary>
        /// Type of the pool this bucket comes from
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public ResourceBucketType BucketType { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// A parameterless constructor for serialisers and callers that set the properties
        /// afterwards.
        /// </summary>
        public ResourceBucket()
        {
        }

        /// <summary>
        /// Generate a new bucket
        /// </summary>
        /// <param name="bucketType">What pool this bucket comes from</param>
        /// <param name="id">Bucket ID containing size information</param>
        /// <param name="size">How many resources are in this bucket</param>
        /// <param name="capacity">Maximum capacity</param>
        public ResourceBucket(
            ResourceBucketType bucketType,
            UInt32 id,
            UInt32 size,
            UInt32 capacity)
        {
            this.BucketType = bucketType;
            this.ID = id;
            this.Size = size;
            this.Capacity = capacity;
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Serialises the current instance into a XElement structure.
        /// </summary>
        public XElement Serialise()
        {
            // Element order and names form the output layout. BucketType is written through its
            // ToString, so the enum member name appears rather than its number.
            XElement xel = new XElement("Bucket",
                new XElement("ID", this.ID),
                new XElement("BucketType", this.BucketType),
                new XElement("Size", this.Size),
                new XElement("Capacity", this.Capacity)
                );

            return xel;
        }
        #endregion // Methods
    } // ResourceBucket
}
