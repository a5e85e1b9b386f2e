using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Services.AssetPack
{
    /// <summary>
    /// This class encapsulates a ZipArchive and any of its Files and Directories.
    /// </summary>
    public class AssetPackZipArchive
    {
        #region Member Data
        private List<XElement> directories_;
        private List<Tuple<String, XElement>> files_;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Return ZipArchive pathname.
        /// </summary>
        public string Pathname { get; private set; }

        /// <summary>
        /// What the archive does with two entries of one name.
        /// </summary>
        public DuplicateBehaviour DuplicateBehaviour { get; private set; }
        #endregion // Properties

        #region Constructor
        public AssetPackZipArchive(string pathname, DuplicateBehaviour behaviour = DuplicateBehaviour.Overwrite)
        {
            this.Pathname = pathname;
            this.DuplicateBehaviour = behaviour;
            this.directories_ = new List<XElement>();
            this.files_ = new List<Tuple<String, XElement>>();
        }
        #endregion // Constructor

        #region Public Methods
        /// <summary>
        /// Add a Directory to this ZipArchive.
        /// </summary>
        /// <param name="pathname">Directory pathname.</param>
        /// <param name="recursive">Whether the subfolders' files are packed too.</param>
        public void AddDirectory(string pathname, string destination = null, string wildcard = null, bool recursive = false)
        {
            XElement elem = new XElement("Directory", new XAttribute("path", pathname));
            if (null != destination)
                elem.Add(new XAttribute("destination", destination));
            if (null != wildcard)
                elem.Add(new XAttribute("wildcard", wildcard));
            if (recursive)
                elem.Add(new XAttribute("recursive", true));
            this.directories_.Add(elem);
        }

        /// <summary>
        /// Add a File to this ZipArchive.
        /// </summary>
        /// <param name="pathname">File pathname.</param>
        public void AddFile(string pathname, string destination = null)
        {
            XElement elem = new XElement("File", new XAttribute("path", pathname));
            if (null != destination)
                elem.Add(new XAttribute("destination", destination));
            this.files_.Add(new Tuple<String, XElement>(pathname, elem));
        }

        /// <summary>
        /// Remove a file from this ZipArchive (first match, case-insensitive).
        /// </summary>
        public void RemoveFile(string pathname)
        {
            Tuple<String, XElement> file = this.files_.FirstOrDefault(f => (0 == string.Compare(f.Item1, pathname, true)));
            if (null != file)
                this.files_.Remove(file);
        }
        #endregion // Public Methods

        #region Internal Methods
        internal XElement ToXElement()
        {
            return (new XElement("ZipArchive",
                new XAttribute("path", this.Pathname),
                new XAttribute("duplicateBehaviour", AssetPackScheduleFile.ResolveDupeBehaviourEnum(this.DuplicateBehaviour)),
                this.directories_,
                this.files_.Select(f => f.Item2)));
        }
        #endregion // Internal Methods
    }
} // LORVIVIO.Pipeline.Services.AssetPack namespace
