using System;
using System.IO;
using System.Xml.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Configuration;

namespace LORVIVIO.Pipeline.Services.Metadata
{

    /// <summary>
    /// Instance placement texture metadata ($(assets)/metadata/terrain/InstancePlacement.xml):
    /// the global data and tint textures the placement preprocessor splits per map container.
    /// </summary>
    public partial class TextureMetadata
    {
        #region Properties
        /// <summary>Global data texture (environment substituted; empty: none).</summary>
        public String GlobalDataTexture { get; private set; }

        /// <summary>Global tint texture (environment substituted; empty: none).</summary>
        public String GlobalTintTexture { get; private set; }
        #endregion // Properties

        #region Static Methods
        /// <summary>
        /// Load the texture metadata file of a branch; null (and an error) if it can't be read.
        /// </summary>
        public static TextureMetadata Load(String filename, IBranch branch, ILog log)
        {
            try
            {
                XElement root = XDocument.Load(filename).Root;
                TextureMetadata metadata = new TextureMetadata();
                metadata.GlobalDataTexture = branch.Environment.Subst((String)root.Element("GlobalDataTexture") ?? String.Empty);
                metadata.GlobalTintTexture = branch.Environment.Subst((String)root.Element("GlobalTintTexture") ?? String.Empty);
                metadata.LoadPlacementData(root, branch, log);
                return (metadata);
            }
            catch (Exception ex) when (ex is IOException || ex is System.Xml.XmlException || ex is UnauthorizedAccessException)
            {
                log.ToolException(ex, "Unable to load instance placement texture metadata {0}.", filename);
                return (null);
            }
        }
        #endregion // Static Methods
    }

} // LORVIVIO.Pipeline.Services.Metadata namespace
