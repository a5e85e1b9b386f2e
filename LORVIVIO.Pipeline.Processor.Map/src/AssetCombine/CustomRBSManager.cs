using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LORVIVIO.Pipeline.Processor.Map.AssetCombine
{
    /// <summary>
    /// Manager class for the map asset combine custom RBS files.
    /// </summary>
    internal class CustomRBSManager
    {
        #region Member Data
        /// <summary>
        /// Singleton instance.
        /// </summary>
        private static CustomRBSManager instance_;

        /// <summary>
        /// Dictionary of LOD level names to pathnames for the custom RBS set at the beginning.
        /// </summary>
        private Dictionary<String, String> customRBSPathnameMap_;

        /// <summary>
        /// Dictionary of LOD level names to pathnames for the custom RBS set at the beginning
        /// for embedded texture enabled drawable dictionaries.
        /// </summary>
        private Dictionary<String, String> embeddedTextureCustomRBSPathnameMap_;

        /// <summary>
        /// Pathname to the custom RBS that sets the finish at the end.
        /// </summary>
        private String customFinishPathname_;

        /// <summary>
        /// Pathname to the custom RBS that sets the finish at the end for embedded
        /// texture enabled drawable dictionaries.
        /// </summary>
        private String embeddedTextureCustomFinishPathname_;

        /// <summary>
        /// Flag to indicate whether we have created disk data.
        /// </summary>
        private bool dataInitialised_;
        #endregion // Member Data

        #region Constants
        /// <summary>
        /// LOD levels we support.
        /// </summary>
        private readonly String[] supportedLODLevels_ = 
        { 
            "HD", 
            "LOD", 
            "SLOD1", 
            "SLOD2", 
            "SLOD3" 
        };

        /// <summary>
        /// Name of custom RBS data sub-directory.
        /// </summary>
        private readonly String dataSubDirectoryName_ = "custom_rbs";

        /// <summary>
        /// Name of custom RBS data sub-directory for embedded texture enabled 
        /// drawable dictionaries.
        /// </summary>
        private readonly String embeddedTextureDirectoryName_ = "embedded";

        /// <summary>
        /// Filename of custom .rbs file to create for a
        /// specific LOD level.
        /// </summary>
        private readonly String customRBSFilename_ = "custom.rbs";

        /// <summary>
        /// Filename for the custom RBS that sets the finish at the end of the
        /// RBS file.
        /// </summary>
        private readonly String customFinishRBSFilename_ = "custom_finish.rbs";
        #endregion // Constants

        #region Properties
        /// <summary>
        /// Lazily created singleton with no locking, so two threads reaching the first access
        /// together could each build an instance; callers are expected to use it from one thread.
        /// </summary>
        internal static CustomRBSManager Instance
        {
            get
            {
                if (CustomRBSManager.instance_ == null)
                {
                    CustomRBSManager.instance_ = new CustomRBSManager();
                }
                return (CustomRBSManager.instance_);
            }
        }
        #endregion // Properties

        #region Constructor(s)
        private CustomRBSManager()
        {
            this.dataInitialised_ = false;
            this.customRBSPathnameMap_ = new Dictionary<String, String>();
            this.embeddedTextureCustomRBSPathnameMap_ = new Dictionary<String, String>();
        }
        #endregion // Constructor(s)

        #region Methods
        /// <summary>
        /// Writes the custom RBS files once per manager lifetime; later calls return at once and
        /// ignore the cache directory they are given, so every caller shares the paths chosen on
        /// the first call.
        /// </summary>
        internal void CreateCustomRBSFiles(String cacheDirectory)
        {
            if (this.dataInitialised_)
            {
                return;
            }

            // Each supported LOD level gets two files, e.g. for "SLOD1" the paths
            // custom_rbs/SLOD1/custom.rbs and custom_rbs/SLOD1/embedded/custom.rbs under the cache
            // directory.
            foreach (String lodLevel in this.supportedLODLevels_)
            {
                // Create the custom RBS file for non-embedded texture drawable dictionaries.
                String customRBSPathname = Path.Combine(cacheDirectory, this.dataSubDirectoryName_, lodLevel, this.customRBSFilename_);
                this.CreateCustomRBSFile(lodLevel, false, customRBSPathname);
                // Dictionary.Add throws on a duplicate key, so the LOD level list must hold no
                // repeats.
                this.customRBSPathnameMap_.Add(lodLevel, customRBSPathname);

                // Create the custom RBS file for embedded texture drawable dictionaries.
                String embeddedTextureCustomRBSPathname = Path.Combine(
                    cacheDirectory, this.dataSubDirectoryName_, lodLevel, this.embeddedTextureDirectoryName_, this.customRBSFilename_);
                this.CreateCustomRBSFile(lodLevel, true, embeddedTextureCustomRBSPathname);
                this.embeddedTextureCustomRBSPathnameMap_.Add(lodLevel, embeddedTextureCustomRBSPathname);
            }

            // Create the custom_finish.rbs for non-embedded texture drawable dictionaries.
            this.customFinishPathname_ = Path.Combine(cacheDirectory, this.dataSubDirectoryName_, this.customFinishRBSFilename_);
            this.CreateCustomFinishRBSFile(false, this.customFinishPathname_);

            // Create the custom_finish.rbs for embedded texture drawable dictionaries.
            this.embeddedTextureCustomFinishPathname_ = Path.Combine(
                cacheDirectory, this.dataSubDirectoryName_, this.embeddedTextureDirectoryName_, this.customFinishRBSFilename_);
            this.CreateCustomFinishRBSFile(true, this.embeddedTextureCustomFinishPathname_);

            // Set only after every file is written; if any write throws, the flag stays false and
            // a later call retries, but Add then throws for the LOD levels already recorded.
            this.dataInitialised_ = true;
        }

        /// <summary>
        /// Retrieve the custom RBS pathname for a specific LOD level.
        /// </summary>
        internal String GetCustomRBSPathname(String lodLevel, bool hasEmbeddedTextures)
        {
            // Looks up by the exact LOD level string; a level outside the supported list, or a
            // call made before CreateCustomRBSFiles, throws KeyNotFoundException.
            if (hasEmbeddedTextures)
            {
                return (this.embeddedTextureCustomRBSPathnameMap_[lodLevel]);
            }
            else
            {
                return (this.customRBSPathnameMap_[lodLevel]);
            }
        }

        /// <summary>
        /// Retrieve the custom RBS pathname for matching finish up steps as
        /// the custom RBS file.
        /// </summary>
        internal String GetCustomFinishRBSPathname(bool hasEmbeddedTextures)
        {
            // Returns null until CreateCustomRBSFiles has run.
            if (hasEmbeddedTextures)
            {
                return (this.embeddedTextureCustomFinishPathname_);
            }
            else
            {
                return (this.customFinishPathname_);
            }
        }

        /// <summary>
        /// Creates any missing directories first, because File.CreateText does not create them. An
        /// existing file at the path is overwritten.
        /// </summary>
        private void CreateCustomRBSFile(String lodLevel, bool hasEmbeddedTextures, String pathname)
        {
            String directory = Path.GetDirectoryName(pathname);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            using (StreamWriter writer = File.CreateText(pathname))
            {
                // The first line tags the dictionary type with the LOD level. The embedded texture
                // variant adds one more line after it.
                writer.WriteLine("set_dwd_type( \"{0}\" )", lodLevel);

                // If the combined drawable dictionary contains embedded texture drawable dictionaries we must
                // enable "auto" texture dictionary creation as we want to build one for the original
                // embedded texture drawable dictionaries, so we drop from an "auto" drawable dictionary
                // to just a drawable dictionary, to do this we simply use set_auto_texdict( "true" ) to
                // enable texture dictionary generation and that is all that needs to be done to get the
                // asset combine to work.
                // Note: If the combined drawable dictionary has embedded texture drawable dictionaries we cannot
                // simply use the default set_dwd_type( "HD" ) as you cannot set "lod" type flags on a 
                // texture dictionary only a drawable dictionary.
                // Note: The texture dictionary at this point may not be nullified into a drawable dictionary
                // if the embedded texture drawable dictionaries are only referenced in one combined drawable
                // dictionary and we can get rid of the redundant texture dictionary, this is why we need
                // using embedded texture enabled combined drawable dictionaries.
                if (hasEmbeddedTextures)
                {
                    writer.WriteLine("set_auto_texdict( \"true\" )");
                }
            }
        }

        /// <summary>
        /// Writes the script run at the end of the combine. It always ends by setting the type back
        /// to "HD", and the embedded texture variant first turns automatic texture dictionary
        /// creation off again.
        /// </summary>
        private void CreateCustomFinishRBSFile(bool hasEmbeddedTextures, String pathname)
        {
            String directory = Path.GetDirectoryName(pathname);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            using (StreamWriter writer = File.CreateText(pathname))
            {
                // If the combined drawable dictionary contains embedded texture drawable dictionaries we must
                // disable "auto" texture dictionary creation, to be able to create the required drawable
                // dictionary which contains our custom lod flags.
                // Note: If you disable the "auto" texture dictionary creation along the route we will get
                // a redundant texture dictionary with no named input owners, this is why we run the combine
                // twice if embedded texture drawable dictionaries set set in the combined drawable dictionary,
                // once to get the new texture dictionaries and only a second time to create a proper 
                // drawable dictionary with the lod flags we want.
                if (hasEmbeddedTextures)
                {
                    writer.WriteLine("set_auto_texdict( \"false\" )");
                }
                writer.WriteLine("set_dwd_type( \"HD\" )");
            }
        }
        #endregion // Methods
    } // CustomRBSManager
}
