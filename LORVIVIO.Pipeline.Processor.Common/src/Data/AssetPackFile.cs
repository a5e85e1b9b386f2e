using System;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Processor.Common.Data
{
    /// <summary>
    /// This class encapsulates a single File within an Asset Pack ZipArchive.
    /// This is internal as it's functionality is exposed via the AssetPackZipArchive
    /// class.
    /// </summary>
    internal class AssetPackFile
    {
        #region Constructor
        internal AssetPackFile(String pathname, String destination = null)
        {
            this.Pathname = pathname;
            this.Destination = destination;
        }
        #endregion // Constructor

        #region Internal Methods
        /// <summary>
        /// Returns XML element representing this file.
        /// </summary>
        internal XElement ToXElement()
        {
            // Element and attribute names must match those AssetPackScheduleFile.Parse reads:
            // "File", "path" and "destination".
            XElement elem = new XElement("File",
                new XAttribute("path", this.Pathname));

            // A null destination leaves the attribute out, so the reader stores no zip path for
            // this file.
            if (null != this.Destination)
                elem.Add(new XAttribute("destination", this.Destination));

            return elem;
        }
        #endregion // Internal Methods

        #region Internal Properties
        /// <summary>
        /// File pathname.
        /// </summary>
        internal String Pathname { get; private set; }

        /// <summary>
        /// File destination within ZipArchive.
        /// </summary>
        internal String Destination { get; private set; }
        #endregion // Internal Properties
    }

} // LORVIVIO.Pipeline.Processor.Common.Data namespace
