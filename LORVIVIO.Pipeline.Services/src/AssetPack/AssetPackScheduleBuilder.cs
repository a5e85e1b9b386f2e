using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Pipeline.Core;

namespace LORVIVIO.Pipeline.Services.AssetPack
{
    /// <summary>
    /// Builds an asset pack schedule XML file (read back by AssetPackScheduleFile): zip archives,
    /// each with its files, directories and duplicate behaviour.
    /// </summary>
    public class AssetPackScheduleBuilder
    {
        #region Member Data
        private List<AssetPackZipArchive> zipArchives_;
        #endregion // Member Data

        #region Constructor
        public AssetPackScheduleBuilder()
        {
            this.zipArchives_ = new List<AssetPackZipArchive>();
        }
        #endregion // Constructor

        #region Public Methods
        /// <summary>
        /// Add a new ZipArchive to the Asset Pack.
        /// </summary>
        /// <param name="pathname">Pathname to ZipArchive.</param>
        /// <param name="behaviour">What the archive does with two entries of one name.</param>
        public AssetPackZipArchive AddZipArchive(String pathname, DuplicateBehaviour behaviour = DuplicateBehaviour.Overwrite)
        {
            AssetPackZipArchive zipArchive = new AssetPackZipArchive(pathname, behaviour);
            this.zipArchives_.Add(zipArchive);

            return zipArchive;
        }

        /// <summary>
        /// Save Asset Pack schedule XML file to disk.
        /// </summary>
        public void Save(String pathname)
        {
            XDocument xDoc = new XDocument(
                new XElement("Assets",
                    from zipArchive in this.zipArchives_
                    select zipArchive.ToXElement()));

            String directory = Path.GetDirectoryName(Path.GetFullPath(pathname));
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            xDoc.Save(pathname);
        }
        #endregion // Public Methods
    }
} // LORVIVIO.Pipeline.Services.AssetPack namespace
