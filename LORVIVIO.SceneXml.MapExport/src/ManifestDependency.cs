using System;

namespace LORVIVIO.SceneXml.MapExport
{
    /// <summary>
    /// Manifest dependency of a map data (IMAP) file on the type (ITYP) files it needs.
    /// </summary>
    public class ManifestDependency
    {
        #region Properties
        /// <summary>Map data file.</summary>
        public String IMAPFile { get; private set; }

        /// <summary>Type files the map data depends on.</summary>
        public String[] ITYPDependencies { get; private set; }

        /// <summary>Whether the map data belongs to an interior.</summary>
        public bool IsInterior { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public ManifestDependency(String imapFile, String[] itypDependencies, bool isInterior)
        {
            this.IMAPFile = imapFile;
            this.ITYPDependencies = itypDependencies ?? new String[0];
            this.IsInterior = isInterior;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.SceneXml.MapExport namespace
