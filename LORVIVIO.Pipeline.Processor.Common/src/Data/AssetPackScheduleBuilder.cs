/*
 * Collects zip archives and writes them out as a single XML asset pack schedule. Each
 * AddZipArchive call appends a new AssetPackZipArchive and returns it, so the caller can fill it
 * with files and directories before calling Save. Save writes the archives under one Assets root
 * in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Processor.Common.Data
{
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
        public AssetPackZipArchive AddZipArchive(String pathname)
        {
            AssetPackZipArchive zipArchive = new AssetPackZipArchive(pathname);
            this.zipArchives_.Add(zipArchive);

            return zipArchive;
        }

        /// <summary>
        /// Save Asset Pack schedule XML file to disk.
        /// </summary>
        public void Save(String pathname)
        {
            // The archives are read only when Save runs, so the file reflects their contents at
            // that moment.
            XDocument xDoc = new XDocument(
                new XElement("Assets",
                    from zipArchive in this.zipArchives_
                    select zipArchive.ToXElement()));

            // The target folder is created first so that XDocument.Save can write into it.
            String directory = Path.GetDirectoryName(pathname);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            xDoc.Save(pathname);
        }
        #endregion // Public Methods
    }
}
