/*
 * Collects metadata type definitions from the .psc files under a set of directories: structures go
 * into the dictionary itself under their data type name, enumerations into a separate map, and
 * constants to Util.Parser. Load gathers the file names, parses them in parallel, makes sure a
 * NULL entry exists and then lets Structure.PostprocessAll link the definitions. Because files are
 * parsed on several threads, each write to the shared maps is made under syncRoot, while the error
 * and warning lists are locked on themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using LORVIVIO.Configuration;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Metadata.Parser;
using LORVIVIO.Metadata.Util;

namespace LORVIVIO.Metadata.Model
{
    /// <summary>
    /// Metadata structure dictionary (with syncronised access).
    /// </summary>
    public class StructureDictionary : Dictionary<String /* StructureName */, Structure /* Structure */>
    {
        #region Constants
        // XML Constants
        private const String XmlStructureNodeName = "structdef";
        private const String XmlEnumerationNodeName = "enumdef";
        private const String XmlConstantNodeName = "const";
        private const String PscFileExtension = "psc";
        #endregion // Constants

        #region Static Members
        /// <summary>
        /// One instance shared by every StructureDictionary; Load adds it under "NULL" when no file
        /// defined that key.
        /// </summary>
        public static Structure NullStructure = new Structure(null, "NULL");
        #endregion

        #region Private Members
        /// <summary>
        /// Guards the structure map, the enumeration map and the AddConstant calls while files are
        /// parsed in parallel.
        /// </summary>
        private Object syncRoot;
        private Dictionary<String, Enumeration> enumerations;
        private List<String> warnings;
        private List<String> errors;
        #endregion // Private Members

        #region Constructor(s)
        public StructureDictionary()
        {
            this.syncRoot = new Object();
            this.enumerations = new Dictionary<String, Enumeration>();
            this.errors = new List<String>();
            this.warnings = new List<String>();
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Both lists are returned as the live fields and are cleared at the start of each Load.
        /// </summary>
        public IEnumerable<String> Warnings
        {
            get { return this.warnings; }
        }

        public IEnumerable<String> Errors
        {
            get { return this.errors; }
        }

        public bool HasErrors
        {
            get { return (this.errors.Count > 0); }
        }

        public bool HasWarning
        {
            get { return (this.warnings.Count > 0); }
        }

        public Int32 ErrorCount
        {
            get { return (this.errors.Count); }
        }

        public Int32 WarningCount
        {
            get { return (this.warnings.Count); }
        }

        public Int32 EnumerationCount
        {
            get { return (this.enumerations.Count); }
        }

        public Dictionary<String, Enumeration> Enumerations
        {
            get { return this.enumerations; }
            protected set { this.enumerations = value; }
        }

        public Int32 StructureCount
        {
            get { return (this.Count); }
        }

        public IEnumerable<Structure> Structures
        {
            get
            {
                foreach (Structure structure in this.Values)
                    yield return (structure);
            }
        }
        #endregion // Properties

        #region Internal Functions
        /// <summary>
        /// Turns literal backslash-r backslash-n text in the message into real line breaks, and
        /// locks the list itself so adds from several threads do not overlap.
        /// </summary>
        internal void AddWarning(string msg)
        {
            lock (this.warnings)
                this.warnings.Add(msg.Replace("\\r\\n", "\r\n"));
        }

        internal void AddError(string msg)
        {
            lock (this.errors)
                this.errors.Add(msg.Replace("\\r\\n", "\r\n"));
        }
        #endregion // Internal Functions          

        #region Public Functions

        public void Load(
            IBranch branch,
            String directory
            )
        {
            Load(branch, directory, true);
        }

        public void Load(
            IBranch branch,
            IEnumerable<String> directories
            )
        {
            Load(branch, directories, true);
        }

        public void Load(
            IBranch branch,
            String directory,
            bool recurse)
        {
            Load(branch, new string[] { directory }, recurse);
        }

        /// <summary>
        /// Earlier definitions are not cleared, so structures already present stay and same-named
        /// ones are replaced. A null list returns before errors and warnings are cleared; an empty
        /// file set returns after clearing them, without adding NULL or post-processing. An
        /// exception from one file is logged and does not stop the others.
        /// </summary>
        public void Load(
            IBranch branch,
            IEnumerable<String> directories,
            bool recurse
            )
        {
            if (directories == null)
                return;

            this.errors.Clear();
            this.warnings.Clear();

            Metadata.Log.ProfileCtx(Metadata.LOG_CTX, "Loading PSC structures.");
            try
            {
                ISet<String> files = GetPscFiles(directories, recurse);
                if (files.Count == 0)
                    return;

                Parallel.ForEach(files,
                    filename =>
                    {
                        try
                        {
                            this.LoadFile(branch, filename);
                        }
                        catch (Exception ex)
                        {
                            string message = "Unhandled exception occurred while parsing the '{0}' file.";
                            Metadata.Log.ExceptionCtx(ParserError.Context, ex, String.Format(message, filename));
                        }
                    }
                    );

                if (!ContainsKey("NULL"))
                {
                    Add("NULL", NullStructure);
                }

                // Links every structure to its base and its members to their types, now that all
                // files are in.
                Structure.PostprocessAll(this);
            }
            finally
            {
                Metadata.Log.ProfileEnd();
            }
        }

        private void LoadFile(
            IBranch branch, 
            String filename
            )
        {
            using (XmlTextReader reader = new XmlTextReader(filename))
            {
                this.CreateDefinitions(branch, reader);
            }
        }

        /// <summary>
        /// Walks the document and builds a definition from each structdef, enumdef or const start
        /// element. Any other element is stepped into by Read, so definitions nested inside a
        /// wrapper element are still found.
        /// </summary>
        private void CreateDefinitions(
            IBranch branch,
            XmlTextReader reader
            )
        {
            while (XmlNodeType.None != reader.MoveToContent())
            {
                if (reader.IsStartElement())
                {
                    if (0 == string.CompareOrdinal(reader.Name, XmlStructureNodeName))
                    {
                        Structure structure = Structure.Create(this, branch, reader.BaseURI, reader);
                        // If two files define the same data type, the last write wins, and with
                        // parallel parsing that order is not fixed.
                        lock (this.syncRoot)
                            this[structure.DataType] = structure;                        
                        // continue skips the Read below, so each Create call must leave the reader
                        // past its element; otherwise the same element would be parsed again.
                        continue;
                    }
                    else if (0 == string.CompareOrdinal(reader.Name, XmlEnumerationNodeName))
                    {
                        Enumeration enumeration = Enumeration.Create(this, reader.BaseURI, reader);
                        lock (this.syncRoot)
                            this.enumerations[enumeration.DataType] = enumeration;                                              
                        continue;
                    }
                    else if (0 == string.CompareOrdinal(reader.Name, XmlConstantNodeName))
                    {
                        Constant constant = Constant.Create(reader.BaseURI, reader);
                        lock (this.syncRoot)
                            Util.Parser.AddConstant(constant.Name, constant.Value);                        
                        continue;
                    }
                }
                reader.Read();
            }
        }

        /// <summary>
        /// Find PSC files from our directories.
        /// </summary>
        private ISet<String> GetPscFiles(
            IEnumerable<String> directories, 
            bool recurse
            )
        {
            // The HashSet drops a file reached twice, such as through a folder listed together
            // with its parent when recursing; directories that do not exist are skipped without
            // error.
            string searchPattern = string.Format("*.{0}", PscFileExtension);
            SearchOption searchOption = SearchOption.TopDirectoryOnly;
            if (recurse)
            {
                searchOption = SearchOption.AllDirectories;
            }

            ISet<String> files = new HashSet<String>();
            foreach (string dir in directories)
            {
                if (!Directory.Exists(dir))
                    continue;

                files.AddRange(Directory.GetFiles(dir, searchPattern, searchOption));
            }
            return (files);
        }
        #endregion // Public Functions
    }

} // LORVIVIO.Metadata.Model
