using System;

namespace LORVIVIO.Configuration
{
    /// <summary>
    /// Level template file.
    /// </summary>
    internal interface ILevelTemplate
    {
        /// <summary>
        /// Level template name.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Dependent Assets common directory.
        /// </summary>
        String CommonDirectory { get; }

        /// <summary>
        /// Export directory (LOD split etc)
        /// </summary>
        String ExportDirectory { get; }
        
        /// <summary>
        /// Directory for post-processed map assets.
        /// </summary>
        String ProcessedDirectory { get; }

        /// <summary>
        /// Directory for map assets that are wholly referenced within
        /// a map filename.
        /// </summary>
        String IndependentDirectory { get; }

        /// <summary>
        /// Path to metadata file name
        /// </summary>
        String MetadataFilename { get; }

        /// <summary>
        /// GTA V Vault path: assets
        /// </summary>
        String VaultAssetsPath { get; }

        /// <summary>
        /// GTA V Vault path: area codes
        /// </summary>
        String VaultAreaCodesPath { get; }

        /// <summary>
        /// GTA V Vault path: archetypes
        /// </summary>
        String VaultArchetypesPath { get; }

        /// <summary>
        /// GTA V Vault path: entities
        /// </summary>
        String VaultEntitiesPath { get; }

        /// <summary>
        /// GTA V Vault path: scenarios
        /// </summary>
        String VaultScenariosPath { get; }

        /// <summary>
        /// GTA V Vault path: interior contents
        /// </summary>
        String VaultInteriorContentsPath { get; }

        /// <summary>
        /// Path to the vectorisation roads map file.
        /// </summary>
        String VectorMapFilePath { get; }

        /// <summary>
        /// Path to the collision vector map file.
        /// </summary>
        String CollisionVectorMapFilePath { get; }

        /// <summary>
        /// The path to the .maps source in the perforce depot.
        /// </summary>
        String MapsSource { get; }
    }
} // LORVIVIO.Configuration namespace
