/*
 * Builds ResourceStat objects from XML files containing "Bucket" elements. A wildcard is expanded
 * into file names across the directory tree. Every file's buckets are collected into one shared
 * list, so buckets of the same resource found in different files end up together. The pooled
 * ResourceBucketStats are then grouped by platform, file type, resource name and source and
 * destination file names. Each group becomes one ResourceStat, whose constructor sorts its buckets
 * into physical and virtual.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using System.IO;
using LORVIVIO.Base.Logging;
using LORVIVIO.Model.Statistics.Platform;
using LORVIVIO.Platform;

static public class ResourceStatFactory
{

    /// <summary>
    /// 
    /// </summary>
    /// <param name="wildcard"></param>
    /// <returns></returns>
    public static List<ResourceStat> CreateResourceStats(string wildcard)
    {
        string path = System.IO.Path.GetDirectoryName(wildcard);
        string filter = System.IO.Path.GetFileName(wildcard);
        if (String.IsNullOrEmpty(path))
            path = ".";

        // AllDirectories makes the search include every subfolder below the path, not just the
        // folder itself.
        string[] filenames = Directory.GetFiles(path, filter, SearchOption.AllDirectories);

        return (CreateResourceStats(filenames));
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="statFilenames"></param>
    /// <returns></returns>
    public static List<ResourceStat> CreateResourceStats(string[] statFilenames)
    {
        // One list is shared across all files so grouping happens after every file is read. A
        // failure in any file throws out of this loop and discards the buckets already read.
        ICollection<ResourceBucketStat> resBucketStats = new List<ResourceBucketStat>();
        foreach (string filename in statFilenames)
        {
            LORVIVIO.Base.Logging.Log.Log__Message(
                "Populating resourcing bucket stat from file {0}", filename);
            CreateResourceStats(filename, resBucketStats);
        }
        LORVIVIO.Base.Logging.Log.Log__Message(
            "Populated {0} resourcing bucket stats", resBucketStats.Count());

        return (CreateResourceStats(resBucketStats));
    }

    #region Private Methods
    /// <summary>
    /// 
    /// </summary>
    /// <param name="filename"></param>
    /// <param name="resBucketStats"></param>
    private static void CreateResourceStats(string filename, ICollection<ResourceBucketStat> resBucketStats)
    {
        try
        {
            using (XmlReader reader = XmlReader.Create(filename))
            {
                // Only elements named exactly "Bucket" (case-sensitive here, unlike the
                // constructor check) are collected; everything else is skipped. ReadFrom leaves
                // the reader on the node after the bucket, so Read only moves on from other nodes
                // (else a bucket straight after another would be skipped).
                reader.Read();
                while (!reader.EOF)
                {
                    if ((reader.NodeType == XmlNodeType.Element) &&
                        (reader.Name == "Bucket"))
                    {
                        /// Element is what is currently XmlReader's internal
                        /// position; so lets read the subtree as an XElement
                        /// which then allows us to do more flexible querying
                        /// and structural changes if necessary...
                        /// 
                        XElement xmlBucket = (XNode.ReadFrom(reader) as XElement);
                        // Returns null for a bucket lacking any required child, and such a bucket
                        // is dropped without a log entry.
                        ResourceBucketStat resourceStat = CreateResourceStat(xmlBucket);
                        if (null != resourceStat)
                            resBucketStats.Add(resourceStat);
                    }
                    else
                    {
                        reader.Read();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure is wrapped with the file name, including XML errors and parse errors
            // from the ResourceBucketStat constructor. The original exception stays as
            // InnerException.
            string msg = String.Format(
                "Exception Populating resourcing bucket stat from file {0} " +
                "See InnerException.", filename);
            throw (new Exception(msg, ex));
        }
    }

    /// <summary>
    /// Create a ResourceBucketStat object (if possible).
    /// </summary>
    /// <param name="xmlBucketElem">XML 'Bucket' element.</param>
    /// <returns>ResourceBucketStat object or null.</returns>
    private static ResourceBucketStat CreateResourceStat(XElement xmlBucketElem)
    {
        // The null check covers a ReadFrom result that is not an XElement.
        if ((null != xmlBucketElem) && ResourceBucketStat.CanBeConstructed(xmlBucketElem))
        {
            return (new ResourceBucketStat(xmlBucketElem));
        }
        return (null);
    }

    /// <summary>
    /// Create a list of ResourceStat objects from a list of ResourceBucketStat objects;
    /// by collating the physical and virtual buckets.
    /// </summary>
    /// <param name="bucketStats"></param>
    /// <returns></returns>
    private static List<ResourceStat> CreateResourceStats(IEnumerable<ResourceBucketStat> bucketStats)
    {
        // Buckets are first grouped by their five identifying values. Dictionary enumeration order
        // is not specified, so the order of the returned list is not guaranteed.
        IDictionary<ResourceStatKey, ICollection<ResourceBucket>> keyBucketStats = KeyBucketStats(bucketStats);

        /// Now create our List of ResourceStat's...
        List<ResourceStat> resStats = new List<ResourceStat>();
        foreach (KeyValuePair<ResourceStatKey, ICollection<ResourceBucket>> kvp in keyBucketStats)
        {
            ResourceStatKey key = kvp.Key;
            ICollection<ResourceBucket> value = kvp.Value;

            LORVIVIO.Platform.Platform platform = key.Platform;
            LORVIVIO.Platform.FileType filetype = key.FileType;
            string resName = key.ResourceName;
            string sourceFilename = key.SourceFilename;
            string destFilename = key.DestinationFilename;

            // A null resource name is the only case that logs a warning. The following check then
            // skips that key, and keys with a null file name are also skipped, without a log.
            if (null == resName)
                LORVIVIO.Base.Logging.Log.Log__Warning("Resource stat has NULL resource name");

            if (null != value && null != resName && null != sourceFilename && null != destFilename)
            {
                // The ResourceStat constructor places each bucket in the Physical or Virtual
                // collection according to its own bucket type.
                ResourceStat resStat = new ResourceStat(
                    resName, sourceFilename, destFilename, filetype, platform, value);
                resStats.Add(resStat);
                LORVIVIO.Base.Logging.Log.Log__Debug("ResourceStatFactory {0}:{1}:{2} {3} buckets",
                    platform, filetype, resName, value.Count());
            }
        }
        LORVIVIO.Base.Logging.Log.Log__Message("ResourceStatFactory created {0} items", resStats.Count());
        return (resStats);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="bucketStats"></param>
    /// <returns></returns>
    private static IDictionary<ResourceStatKey, ICollection<ResourceBucket>> KeyBucketStats(IEnumerable<ResourceBucketStat> bucketStats)
    {
        // Each ResourceBucketStat becomes a ResourceBucket under its key. Buckets are never merged
        // or de-duplicated, so the same bucket listed twice adds to the resource's totals twice.
        IDictionary<ResourceStatKey, ICollection<ResourceBucket>> prelim = 
            new Dictionary<ResourceStatKey, ICollection<ResourceBucket>>();
        foreach (ResourceBucketStat stat in bucketStats)
        {
            ResourceBucket resourcing = new ResourceBucket(
                stat.Type, stat.ID, stat.Size, stat.Capacity);

            // Key equality comes from Tuple and compares strings case-sensitively. For example,
            // "Tex" and "tex" therefore form two separate resources.
            ResourceStatKey key = new ResourceStatKey(
                stat.Platform, stat.FileType, stat.ResourceName, stat.SourceFilename, stat.DestinationFilename);
            if (!prelim.ContainsKey(key))
            {
                ICollection<ResourceBucket> resources = new List<ResourceBucket>() { resourcing };
                prelim.Add(key, resources);
            }
            else
            {
                prelim[key].Add(resourcing);
            }
        }
        return (prelim);
    }
    #endregion // Private Methods

    #region Key Type
    /// <summary>
    /// Deriving from Tuple gives value-based Equals and GetHashCode, which the dictionary lookup
    /// relies on. The named properties are read-only aliases for Item1 to Item5.
    /// </summary>
    private class ResourceStatKey : Tuple<LORVIVIO.Platform.Platform, FileType, string, string, string>
    {
        public LORVIVIO.Platform.Platform Platform
        {
            get { return Item1; }
        }

        public FileType FileType
        {
            get { return Item2; }
        }

        public String ResourceName
        {
            get { return Item3; }
        }

        public String SourceFilename
        {
            get { return Item4; }
        }

        public String DestinationFilename
        {
            get { return Item5; }
        }

        public ResourceStatKey(LORVIVIO.Platform.Platform platform, FileType fileType, string resourceName, string sourceFilename, string destFilename)
            : base(platform, fileType, resourceName, sourceFilename, destFilename) { }
    }
    #endregion // Key Type
}
