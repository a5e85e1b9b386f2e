using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Perforce.P4;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Interop.Perforce.Commands;
using System.Runtime.Serialization;


namespace LORVIVIO.Interop.Perforce
{

    /// <summary>
    /// Required properties of a provided file.
    /// </summary>
    [DataContract]
    public class FileMapping
    {
        #region Properties
        /// <summary>
        /// Is this file mapped in P4 with a valid client root?
        /// </summary>
        [DataMember]
        public bool Mapped { get; private set; }

        /// <summary>
        /// Local filename (file system).
        /// </summary>
        [DataMember]
        public String LocalFilename { get; private set; }

        /// <summary>
        /// Local filename (file system) with expansions applied.
        /// </summary>
        [DataMember]
        public String ExpandedLocalFilename { get; private set; }

        /// <summary>
        /// Depot filename (depot).
        /// </summary>
        [DataMember]
        public String DepotFilename { get; private set; }

        /// <summary>
        /// Client filename (client).
        /// </summary>
        [DataMember]
        public String ClientFilename { get; private set; }
        #endregion // Properties
        
        #region Static Controller Methods

        /// <summary>
        /// Create an array of FileMapping objects representing a set of input files.
        /// </summary>
        public static FileMapping[] Create(P4 p4, params String[] filenames)
        {
            if (null == filenames)
                throw (new ArgumentNullException("filenames"));

            // An empty list returns an empty array before the connection check, so no server round
            // trip is needed.
            if (filenames.None())
                return (new FileMapping[0]);

            // Checked after the null and empty tests, so those inputs never require a live
            // connection.
            if (!p4.Connected)
                throw new PerforceException("Not connected to Perforce.");

            P4CommandResult result = p4.Run(P4CommandOp.Where, filenames);
            return (Create(p4, result));
        }

        /// <summary>
		/// Create an array of FileMapping objects representing the Perforce command result.
		/// </summary>
		public static FileMapping[] Create(P4 p4, P4CommandResult result)
        {
            if (null == result)
                throw (new ArgumentNullException("result"));

            List<FileMapping> items = new List<FileMapping>();

            // Records are grouped by local path, so several view lines for one file collapse to
            // one mapping; a record with no path field falls into the group keyed by the empty
            // string.
            var groupedInfo = (result.TaggedOutput ?? new TaggedObjectList()).GroupBy(
                r => TaggedObjectParser.GetStringField(r, "path", ""));
            // A result with no tagged output yields an empty array rather than an error.
            if (groupedInfo.None())
                return new FileMapping[0];

            foreach (var group in groupedInfo)
            {
                // Select the last information; later views of the same source file dominate,
                // and are the true mapping.
                TaggedObject tagObj = group.Last();
                // Output order follows the first appearance of each path, not the input filename
                // order, and duplicate input files give one entry.
                items.Add(new FileMapping(p4, tagObj));
            }
            return (items.ToArray());
        }

        /// <summary>
        /// Create an array of FileMapping objects representing a set of input files.
        /// </summary>
        public static FileMapping[] Create(IPerforceService2 perforceService, params string[] filenames)
        {
            // Same contract as the P4 overload: null throws, empty returns an empty array without
            // calling the service.
            if (null == filenames)
            {
                throw new ArgumentNullException("filenames");
            }

            if (filenames.None())
            {
                return new FileMapping[0];
            }

            var mapAwareFileSpecs = perforceService.WhereWithMappings(filenames);
            // Blocks on the service task's Result; a faulted task surfaces here as an exception.
            return Create(mapAwareFileSpecs.Result.ToArray());
        }

        /// <summary>
        /// Create an array of FileMapping objects representing a set of map aware file specs.
        /// </summary>
        public static FileMapping[] Create(params MapAwareFileSpec[] files)
        {
            if (null == files)
            {
                throw new ArgumentNullException("files");
            }

            if (files.None())
            {
                return new FileMapping[0];
            }

            ICollection<FileMapping> mappings = new List<FileMapping>();
            foreach (MapAwareFileSpec file in files)
            {
                // One mapping per spec, in input order; unlike the tagged-record path, duplicates
                // are kept.
                mappings.Add(new FileMapping(file));
            }
            return mappings.ToArray();
        }
        #endregion // Static Controller Methods

        #region Private Constructor and Methods
        /// <summary>
        /// Private constructor to initialise object from a map aware file spec.
        /// </summary>
        private FileMapping(MapAwareFileSpec file)
        {
            InitFromFileMetadata(file);
        }

        /// <summary>
        /// Private constructor to initialise object from a tagged record.
        /// </summary>
        private FileMapping(P4 p4, TaggedObject result)
        {
            InitFromTaggedObject(p4, result);
        }

        private FileMapping(P4 p4, String filename)
        {
            if (!p4.Connected)
                throw new PerforceException("Not connected to Perforce.");

            P4CommandResult result = p4.Run(P4CommandOp.Where, filename);
            // Only the first tagged record is used, and an empty but successful result is treated
            // as a failure.
            if (result.Success && (result.TaggedOutput?.Count > 0))
                this.InitFromTaggedObject(p4, result.TaggedOutput[0]);
            else
                throw new PerforceException("Perforce 'where' command for FileMapping failed.", result.ErrorList);
        }

        /// <summary>
        /// Private method to initialise object from a tagged object record.
        /// </summary>
        private void InitFromTaggedObject(P4 p4, TaggedObject record)
        {
            // This record means there no valid mapping of this file, or that the file was
            // explicitly unmapped in the spec.
            this.Mapped = !TaggedObjectParser.IsFlagPresent(record, "unmap");
            // Missing fields become empty strings, so the properties are never null on this path.
            this.LocalFilename = 
                TaggedObjectParser.GetStringField(record, "path", "");
            this.ExpandedLocalFilename =
                AsciiExpansion.Expand(this.LocalFilename);
            this.DepotFilename = 
                TaggedObjectParser.GetStringField(record, "depotFile", "");
            this.ClientFilename = 
                TaggedObjectParser.GetStringField(record, "clientFile", "");
        }

        private void InitFromFileMetadata(MapAwareFileSpec file)
        {
            this.Mapped = file.IsMapped;
            // Unlike the tagged-record path, these read through LocalPath, DepotPath and
            // ClientPath, so a spec without one of them throws here.
            this.LocalFilename = file.LocalPath.Path;
            this.ExpandedLocalFilename = AsciiExpansion.Expand(this.LocalFilename);
            this.DepotFilename = file.DepotPath.Path;
            this.ClientFilename = file.ClientPath.Path;
        }
        #endregion // Private Constructor and Methods
    }
} // LORVIVIO.Interop.Perforce namespace
