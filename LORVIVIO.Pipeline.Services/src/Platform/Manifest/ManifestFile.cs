using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Logging.Universal;

namespace LORVIVIO.Pipeline.Services.Platform.Manifest
{
    /// <summary>
    /// RPF manifest (.imf): the dependency entries that the map export and bounds processor
    /// additions files list, and the HD texture dictionary asset bindings.
    /// </summary>
    public class ManifestFile
    {
        #region Constants
        private static readonly String LOG_CTX = "Manifest File";
        private static readonly String ELEM_ROOT = "ManifestData";
        private static readonly String ELEM_ASSET_BINDINGS = "HDTxdAssetBindings";
        private static readonly String ELEM_ITEM = "Item";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Manifest filename.
        /// </summary>
        public String Filename { get; private set; }

        /// <summary>
        /// Map dependency entries (IMAP and ITYP dependencies, IMAP groups), in the order added.
        /// </summary>
        public ICollection<XElement> MapDependencies { get; private set; }

        /// <summary>
        /// Bounds dependency entries, in the order added.
        /// </summary>
        public ICollection<XElement> BoundsDependencies { get; private set; }

        /// <summary>
        /// HD texture dictionary asset bindings.
        /// </summary>
        public ICollection<HDTXDAssetBinding> HDTXDAssetBindings { get; private set; }

        /// <summary>
        /// Log.
        /// </summary>
        private IUniversalLog Log { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; an empty manifest.
        /// </summary>
        public ManifestFile(IUniversalLog log, String filename)
        {
            this.Log = log;
            this.Filename = filename;
            this.MapDependencies = new List<XElement>();
            this.BoundsDependencies = new List<XElement>();
            this.HDTXDAssetBindings = new List<HDTXDAssetBinding>();
        }
        #endregion // Constructor(s)

        #region Controller Methods
        /// <summary>
        /// Add the entries of a map export additions file (a ManifestData document).
        /// </summary>
        public void AddMapDependencies(String filename)
        {
            AddEntries(filename, this.MapDependencies);
        }

        /// <summary>
        /// Add the entries of a bounds processor additions file (a ManifestData document).
        /// </summary>
        public void AddBoundsDependencies(String filename)
        {
            AddEntries(filename, this.BoundsDependencies);
        }

        /// <summary>
        /// Save the manifest; false if it could not be written.
        /// </summary>
        public bool Save(String filename)
        {
            try
            {
                XDocument xmlDoc = new XDocument(
                    new XDeclaration("1.0", "UTF-8", "yes"),
                    new XElement(ELEM_ROOT,
                        this.MapDependencies,
                        this.BoundsDependencies,
                        new XElement(ELEM_ASSET_BINDINGS,
                            this.HDTXDAssetBindings.Select(b => b.AsCHDTxdAssetBinding(ELEM_ITEM)))));
                xmlDoc.Save(filename);
                return (true);
            }
            catch (Exception ex)
            {
                this.Log.ToolExceptionCtx(LOG_CTX, ex, "Error saving manifest file: {0}.", filename);
                return (false);
            }
        }
        #endregion // Controller Methods

        #region Private Methods
        /// <summary>
        /// Add the entries of an additions file that the list does not hold yet.
        /// </summary>
        private void AddEntries(String filename, ICollection<XElement> entries)
        {
            XDocument xmlDoc = XDocument.Load(filename);
            int added = 0;
            foreach (XElement entry in xmlDoc.Root.Elements())
            {
                if (entries.Any(e => XNode.DeepEquals(e, entry)))
                    continue;
                entries.Add(new XElement(entry));
                ++added;
            }
            this.Log.MessageCtx(LOG_CTX, "{0} manifest entries added from {1}.", added, Path.GetFileName(filename));
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Pipeline.Services.Platform.Manifest namespace
