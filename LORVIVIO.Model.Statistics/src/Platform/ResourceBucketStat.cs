/*
 * Holds the figures for one resource bucket: platform, file type, resource name, source and
 * destination file names, bucket ID, physical or virtual type, and used size and capacity in
 * bytes. An instance is built either from plain values or from a "Bucket" XML element. Serialise
 * writes it back using the same child element names, so its output can be read again by the XML
 * constructor. CanBeConstructed is the presence check to run before that constructor. The
 * constructor itself accepts missing children, but it throws on a wrong root name or a value that
 * cannot be parsed.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Platform;

namespace LORVIVIO.Model.Statistics.Platform
{
    /// <summary>
    /// Represents a single bucket, filled of resources of particular type, inside Physical or
    /// Virtual address space.
    /// </summary>
    [DataContract]
    public class ResourceBucketStat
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
        public LORVIVIO.Platform.FileType FileType { get; set; }

        /// <summary>
        /// 
        /// </summary>
        [DataMember]
        public String ResourceName { get; set; }

        /// <summary>
        /// Original filename.
        /// </summary>
        [DataMember]
        public string SourceFilename { get; set; }

        /// <summary>
        /// Filename after transformations applied.
        /// </summary>
        [DataMember]
        public string DestinationFilename { get; set; }

        /// <summary>
        /// Bucket ID number.
        /// </summary>
        [DataMember]
        public uint ID { get; set; }

        /// <summary>
        /// Bucket Type (physical or virtual).
        /// </summary>
        [DataMember]
        public ResourceBucketType Type { get; set; }

        /// <summary>
        /// Total size of resource (in bytes).  
        /// </summary>
        [DataMember]
        public uint Size { get; set; }

        /// <summary>
        /// Total allocated capacity size (in bytes).
        /// </summary>
        [DataMember]
        public uint Capacity { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// 
        /// </summary>
        /// <param name="platform"></param>
        /// <param name="filetype"></param>
        /// <param name="basename"></param>
        /// <param name="sourceFilename"></param>
        /// <param name="destinationFilename"></param>
        /// <param name="id">Resource ID</param>
        /// <param name="type">Type: ResourceBucketType</param>
        /// <param name="size">Usage Size</param>
        /// <param name="capacity">Capacity Size</param>
        public ResourceBucketStat(LORVIVIO.Platform.Platform platform, FileType filetype,
            String basename, string sourceFilename, string destinationFilename,
            uint id, ResourceBucketType type, uint size, uint capacity)
        {
            // Values are stored as given, with no checks, so Size may exceed Capacity and any
            // string may be null.
            this.Platform = platform;
            this.FileType = filetype;
            this.ResourceName = basename;
            this.SourceFilename = sourceFilename;
            this.DestinationFilename = destinationFilename;
            this.ID = id;
            this.Type = type;
            this.Size = size;
            this.Capacity = capacity;
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlElem"></param>
        public ResourceBucketStat(XElement xmlElem)
        {
            // The root name is compared case-insensitively, so "bucket" or "BUCKET" passes. Any
            // other name throws ArgumentException before any child is read.
            if (String.Compare(xmlElem.Name.LocalName, "Bucket", true) != 0)
                throw new ArgumentException(String.Format(
                    "ResourceBucketStat can't contruct form element of name {0}",
                    xmlElem.Name.LocalName));

            // Every child element is optional here. A missing child leaves the property at its
            // default: enum value 0, null string, or 0.
            XElement xmlPlatform = xmlElem.Element("Platform");
            if (null != xmlPlatform)
                this.Platform = (LORVIVIO.Platform.Platform)Enum.Parse(
                    typeof(LORVIVIO.Platform.Platform), xmlPlatform.Value, true);
            // Enum.Parse ignores case, so "texture" matches a Texture member. An unknown name
            // throws, and a numeric string is accepted as the underlying value.
            XElement xmlFiletype = xmlElem.Element("FileType");
            if (null != xmlFiletype)
                this.FileType = (LORVIVIO.Platform.FileType)Enum.Parse(
                    typeof(LORVIVIO.Platform.FileType), xmlFiletype.Value, true);
            // XElement.Value returns an empty string for an empty element, so a present but empty
            // element gives "" rather than null.
            XElement xmlResourceName = xmlElem.Element("ResourceName");
            if (null != xmlResourceName)
                this.ResourceName = xmlResourceName.Value;
            XElement xmlOrigFilename = xmlElem.Element("SourceFilename");
            if (null != xmlOrigFilename)
                this.SourceFilename = xmlOrigFilename.Value;
            XElement xmlDestFilename = xmlElem.Element("DestinationFilename");
            if (null != xmlDestFilename)
                this.DestinationFilename = xmlDestFilename.Value;
            // UInt32.Parse throws on text that is not a number or is negative. It throws
            // OverflowException above 4294967295.
            XElement xmlResID = xmlElem.Element("ID");
            if (null != xmlResID)
                this.ID = UInt32.Parse(xmlResID.Value);
            // The Type text must name a ResourceBucketType member (Physical or Virtual, any case)
            // or be a number.
            XElement xmlResType = xmlElem.Element("Type");
            if (null != xmlResType)
                this.Type = (ResourceBucketType)Enum.Parse(
                    typeof(ResourceBucketType), xmlResType.Value, true);
            // The Size child fills the Size property. Its value is parsed the same way as ID.
            XElement xmlUsage = xmlElem.Element("Size");
            if (null != xmlUsage)
                this.Size = UInt32.Parse(xmlUsage.Value);
            XElement xmlCapacity = xmlElem.Element("Capacity");
            if (null != xmlCapacity)
                this.Capacity = UInt32.Parse(xmlCapacity.Value);
        }
        #endregion
        #region Controller Methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlElem"></param>
        /// <returns></returns>
        public static bool CanBeConstructed(XElement xmlElem)
        {
            // Only checks that all nine children exist. It does not check the root element's name
            // or whether the values parse, so the constructor can still throw after this returns
            // true. An empty child such as <Size /> passes here but later fails UInt32.Parse.
            if (xmlElem.Element("Platform") == null ||
                xmlElem.Element("FileType") == null ||
                xmlElem.Element("ResourceName") == null ||
                xmlElem.Element("SourceFilename") == null ||
                xmlElem.Element("DestinationFilename") == null ||
                xmlElem.Element("Type") == null ||
                xmlElem.Element("ID") == null ||
                xmlElem.Element("Capacity") == null ||
                xmlElem.Element("Size") == null)
            {
                return (false);
            }
            else return (true);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public XElement Serialise()
        {
            // The child names match what the XML constructor reads, so the result round-trips.
            // Enums are written by member name. A null string property becomes an empty element,
            // which reads back as "" rather than null.
            XElement xmlBucket = new XElement("Bucket",
                new XElement("Platform", this.Platform),
                new XElement("FileType", this.FileType),
                new XElement("ResourceName", this.ResourceName),
                new XElement("SourceFilename", this.SourceFilename),
                new XElement("DestinationFilename", this.DestinationFilename),
                new XElement("ID", this.ID),
                new XElement("Type", this.Type),
                new XElement("Size", this.Size),
                new XElement("Capacity", this.Capacity));

            return (xmlBucket);
        }
        #endregion // Controller Methods
    }
}
