using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Processor.Common.Data
{
    /// <summary>
    /// This class encapsulates a ZipArchive and any of its Files and Directories.
    /// </summary>
    public class AssetPackZipArchive
    {
        #region Member Data
        private List<AssetPackDirectory> directories_;
        private List<AssetPackFile> files_;
        #endregion // Member Data

        #region Properties
        /// <summary>
        /// Return ZipArchive pathname.
        /// </summary>
        public string Pathname { get; private set; }
        #endregion // Properties

        #region Constructor
        public AssetPackZipArchive(string pathname)
        {
            this.Pathname = pathname;
            this.directories_ = new List<AssetPackDirectory>();
            this.files_ = new List<AssetPackFile>();
        }
        #endregion // Constructor

        #region Public Methods
        /// <summary>
        /// Add a Directory to this ZipArchive.
        /// </summary>
        /// <param name="pathname">Directory pathname.</param>
        public void AddDirectory(string pathname, string destination = null, string wildcard = null)
        {
            // Entries are not deduplicated; adding the same directory twice writes it twice.
            AssetPackDirectory directory = new AssetPackDirectory(pathname, destination, wildcard);
            this.directories_.Add(directory);
        }

        /// <summary>
        /// Add a File to this ZipArchive.
        /// </summary>
        /// <param name="pathname">File pathname.</param>
        public void AddFile(string pathname, string destination = null)
        {
            AssetPackFile file = new AssetPackFile(pathname, destination);
            this.files_.Add(file);
        }
        
        /// <summary>
        /// Remove point asset file from ZipArchive entry.
        /// </summary>
        public void RemoveFile(string pathname)
        {
            // The match ignores case, and only the first match is removed, so duplicates added by
            // AddFile remain.
            AssetPackFile file = this.files_.FirstOrDefault(@file => (0 == string.Compare(@file.Pathname, pathname, true)));
            if (null != file)
                this.files_.Remove(file);
        }
        #endregion // Public Methods

        #region Private Methods
        internal XElement ToXElement()
        {
            XElement elem = new XElement("ZipArchive",
                new XAttribute("path", this.Pathname));

            // Directories are written before files within each archive; the reader handles each
            // kind separately, so this order does not change parsing.
            if (this.directories_.Count > 0)
            {
                elem.Add(from directory in this.directories_
                         select directory.ToXElement());
            }
            // An archive with no entries is still written as an empty ZipArchive element.
            if (this.files_.Count > 0)
            {
                elem.Add(from file in this.files_
                         select file.ToXElement());
            }

            return elem;
        }
        #endregion // Private Methods
    }
} // LORVIVIO.Pipeline.Processor.Common.Data namespace
