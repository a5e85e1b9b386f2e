using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace LORVIVIO.Pipeline.Services.Platform.Manifest
{
    /// <summary>
    /// Listing of the instance placement files whose dependencies go into an RPF manifest.
    /// </summary>
    public class InstancePlacementManifest
    {
        #region Constants
        private static readonly String ELEM_ROOT = "InstancePlacementManifest";
        private static readonly String ELEM_FILE = "File";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Instance placement filenames.
        /// </summary>
        public IEnumerable<String> Filenames { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public InstancePlacementManifest(IEnumerable<String> filenames)
        {
            this.Filenames = filenames.ToList();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Save the listing.
        /// </summary>
        public void Serialize(String filename)
        {
            XDocument xmlDoc = new XDocument(
                new XElement(ELEM_ROOT,
                    this.Filenames.Select(f => new XElement(ELEM_FILE, f))));
            xmlDoc.Save(filename);
        }

        /// <summary>
        /// Read the filenames of a saved listing.
        /// </summary>
        public static IEnumerable<String> Deserialize(String filename)
        {
            XDocument xmlDoc = XDocument.Load(filename);
            return (xmlDoc.Root.Elements(ELEM_FILE).Select(e => e.Value).ToList());
        }
        #endregion // Controller Methods
    }

} // LORVIVIO.Pipeline.Services.Platform.Manifest namespace
