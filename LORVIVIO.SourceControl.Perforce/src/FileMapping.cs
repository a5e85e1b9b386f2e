using System;
using System.Linq;
using P4API;
using LORVIVIO.SourceControl.Perforce.Util;

namespace LORVIVIO.SourceControl.Perforce
{

    public class FileMapping
    {
        #region Properties

        /// <summary>
        /// False when the where record carries the unmap flag.
        /// </summary>
        public bool Mapped
        {
            get;
            private set;
        }

        /// <summary>
        /// Unqualified horrific local path; generally useless so use
        /// ExpandedLocalFilename instead.
        /// </summary>
        [Obsolete("Ambiguous naming convention - avoid.")]
        public String LocalFilename
        {
            get;
            private set;
        }

        public String ExpandedLocalFilename
        {
            get;
            private set;
        }

        public String DepotFilename
        {
            get;
            private set;
        }

        public String ClientFilename
        {
            get;
            private set;
        }
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Construct a Perforce FileMapping object from a depot path.
        /// </summary>
        /// <param name="filename">Filename, can be with wildcard.</param>
        internal FileMapping(P4Connection p4, String filename)
        {
            // Only the first where record is used. On any error or an empty result the properties
            // keep type defaults: Mapped false, strings null.
            System.Diagnostics.Debug.Assert(p4.IsValidConnection(true, true));
            P4API.P4RecordSet recordSet = p4.Run("where", filename);
            if (0 == recordSet.Errors.Length)
            {
                P4API.P4Record[] records = recordSet.Records;
                if (records.Length > 0)
                {
                    InitFromRecord(p4, records[0]);
                }
            }
        }

        /// <summary>
        /// Create a Perforce FileMapping from a p4 where record.
        /// </summary>
        public FileMapping(P4Connection p4, P4Record record)
        {
            InitFromRecord(p4, record);
        }
        #endregion // Constructor

        #region Controller Methods
        /// <summary>
        /// Create an array of FileMapping objects for the specified p4 files
        /// locally.  The number of FileMapping objects returned might not
        /// depending on whether the files are mapped.
        /// </summary>
        public static FileMapping[] Create(P4API.P4Connection p4, params String[] filenames)
        {
            if (null == p4)
                throw new ArgumentNullException("p4");
            if (null == filenames)
                throw new ArgumentNullException("filenames");
            if (0 == filenames.Length)
                throw new ArgumentException("No filenames specified.");

            System.Diagnostics.Debug.Assert(p4.IsValidConnection(true, true));
            // All filenames go to one where call.
            P4RecordSet recordSet = p4.Run("where", filenames);
            return (Create(p4, recordSet));
        }

        /// <summary>
        /// Create an array of FileMapping objects for the specified Perforce
        /// p4 where record set.  Note that the number of filenames passed to
        /// the p4 where command may not equal the return FileMapping array
        /// count (see uncommon remarks).
        /// </summary>
        /// <remarks>
        /// Directories with children are represented with each individual
        /// file with a different local filename and a wildcard is placed in
        /// the depot path.  This method collapses that into a single record
        /// item (taking the first one) for easier client consumption.
        /// </remarks>
        public static FileMapping[] Create(P4API.P4Connection p4, P4RecordSet recordSet)
        {
            System.Collections.Generic.List<FileMapping> filemappings = new System.Collections.Generic.List<FileMapping>();

            // collapse wildcard paths back to single record per original item
            // this is needed as wildcards result in a new record built by p4 
            // for the unmatched wildcards.
            var grouped = recordSet.Records.GroupBy(r => 
                RecordParser.GetStringField(r, "path", ""));
            foreach(var group in grouped)
            {
                int count = group.Count();
                if (count > 1)
                {// take first entry that isn't a deletion; if that fails then take first.
                    // Prefer the first record without the unmap flag. Fall back to the first
                    // record when every entry in the group carries it.
                    var record = group.FirstOrDefault(r => 
                        (!RecordParser.IsFlagPresent(r, "unmap")));
                    if (null == record)
                        record = group.First();
                    filemappings.Add(new FileMapping(p4, record));
                }
                else if (1 == count)
                {
                    filemappings.Add(new FileMapping(p4, group.First()));
                }
            }
            // GroupBy keeps first-occurrence order, so output follows the where records but may
            // hold fewer items than the filenames passed in.
            return (filemappings.ToArray());
        }
        #endregion // Controller Methods

        #region Private Methods
        private void InitFromRecord(P4API.P4Connection p4, P4API.P4Record where)
        {
            this.Mapped = !RecordParser.IsFlagPresent(where, "unmap");
            // Still populated because ExpandedLocalFilename is derived from it.
            this.LocalFilename = RecordParser.GetStringField(where, "path", "");
            this.ExpandedLocalFilename = AsciiExpansion.Expand(this.LocalFilename); 
            this.DepotFilename = RecordParser.GetStringField(where, "depotFile", "");
            this.ClientFilename = RecordParser.GetStringField(where, "clientFile", "");
        }
        #endregion // Private Methods
    }

} // LORVIVIO.SourceControl.Perforce
