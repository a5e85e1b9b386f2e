using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections.MapDataExtensions
{
    /// <summary>
    /// Manifest additions file (a ManifestData document) that map data serialisers write their
    /// manifest entries into; every root element is taken into the RPF manifest.
    /// </summary>
    public static class Manifest
    {
        #region Constants
        private static readonly String ELEM_ROOT = "ManifestData";
        #endregion // Constants

        #region Static Controller Methods
        /// <summary>
        /// An empty manifest additions document; the scene files it is made from are noted in
        /// comments, which the RPF manifest does not take in.
        /// </summary>
        public static XDocument CreateManifestFile(IEnumerable<String> sourceFiles)
        {
            XElement root = new XElement(ELEM_ROOT);
            foreach (String sourceFile in sourceFiles)
                root.Add(new XComment(String.Format(" Source: {0} ", sourceFile)));
            return (new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), root));
        }

        /// <summary>
        /// Save a manifest additions document, making its directory.
        /// </summary>
        public static void SaveManifestFile(XDocument document, String filename)
        {
            String directory = Path.GetDirectoryName(Path.GetFullPath(filename));
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            document.Save(filename);
        }
        #endregion // Static Controller Methods
    }
} // LORVIVIO.SceneXml.MapExport.Project.GTA5_NG.Collections.MapDataExtensions namespace
