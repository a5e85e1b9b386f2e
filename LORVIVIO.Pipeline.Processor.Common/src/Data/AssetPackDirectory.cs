using System;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Processor.Common.Data
{
    /// <summary>
    /// This class encapsulates a single Directory within an Asset Pack ZipArchive.
    /// This is internal as it's functionality is exposed via the AssetPackZipArchive
    /// class.
    /// </summary>
    internal class AssetPackDirectory
    {
        #region Constructor

        /// <summary>
        /// No argument is checked here; a null directoryName is stored as is, and ToXElement then
        /// writes a "path" attribute with no content, since LINQ to XML drops an attribute only
        /// when it is built with a null value object.
        /// </summary>
        internal AssetPackDirectory(String directoryName, String destination = null, String wildcard = null)
        {
            this.DirectoryName = directoryName;
            this.Destination = destination;
            this.Wildcard = wildcard;
        }
        #endregion // Constructor

        #region Internal Methods
        /// <summary>
        /// Return XML element representing this directory.
        /// </summary>
        internal XElement ToXElement()
        {
            XElement elem = new XElement("Directory",
                new XAttribute("path", this.DirectoryName));

            // Optional attributes are written only when non-null, so an empty string still yields
            // destination="" and the reader will warn that the destination is empty.
            if (null != this.Destination)
                elem.Add(new XAttribute("destination", this.Destination));
            // Omitting the wildcard attribute makes the reader build the directory node without a
            // wildcard argument.
            if (null != this.Wildcard)
                elem.Add(new XAttribute("wildcard", this.Wildcard));

            return elem;
        }
        #endregion // Internal Methods
        #region Internal Properties
        /// <summary>
        /// Directory name.
        /// </summary>
        internal String DirectoryName { get; private set; }

        /// <summary>
        /// Directory name destination within the ZipArchive.
        /// </summary>
        internal String Destination { get; private set; }

        /// <summary>
        /// Wildcard for directory name.
        /// </summary>
        internal String Wildcard { get; private set; }
        #endregion // Internal Properties
    }
} // LORVIVIO.Pipeline.Processor.Common.Data namespace
