namespace LORVIVIO.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// 
    /// </summary>
    public interface ILevel
    {
        /// <summary>
        /// A unique identifier for this level as found in the vault project summary file.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets the levels name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the levels friendly name.
        /// </summary>
        string FriendlyName { get; }

        /// <summary>
        /// Full location of common folder (src/game/levels/<branch>/<level_name>/places/<level_name>/common).
        /// </summary>
        string CommonDirectory { get; }

        /// <summary>
        /// Full location of export folder (src/game/levels/<branch>/<level_name>/art/export).
        /// </summary>
        string ExportDirectory { get; }

        /// <summary>
        /// Full location of processed folder (src/game/levels/<branch>/<level_name>/art/processed).
        /// </summary>
        string ProcessedDirectory { get; }

        /// <summary>
        /// Full location of maps meta file (src/game/levels/<branch>/<level_name>/places/<level_name>/common/data/maps/maps.meta).
        /// </summary>
        string MetadataFilename { get; }

        /// <summary>
        /// Full location of vault src directory (src/assets).
        /// </summary>
        string VaultAssetsPath { get; }

        /// <summary>
        /// Nullable integer representing this levels ID in the bugstar database exposed
        /// for easy data lookup.
        /// </summary>
        UInt32? BugstarId { get; }

        /// <summary>
        /// Gets the background maps configured for this level.
        /// </summary>
        IMapCollection BackgroundMaps { get; }

        /// <summary>
        /// Gets the URI that points to where the maps for the level are located for
        /// the map viewer to use.
        /// </summary>
        Uri MapsSource { get; }

        /// <summary>
        /// Name of the background map file for this level 
        /// </summary>
        string VectorMapFile { get; }

        /// <summary>
        /// Tests whether a file path lies under this level's directories. The collection's own
        /// summary describes a match as the common or art/export directory being an initial
        /// substring of the path.
        /// </summary>
        bool IsLevelFile(string filepath);
        
        /// <summary>
        /// Same test, but over the given targets, so paths under per-platform target folders can
        /// also match. An empty target list leaves only the level's own directories.
        /// </summary>
        bool IsLevelFile(IEnumerable<ITarget> target, string filepath);
        
        /// <summary>
        /// Checks if the given vault asset path is build on this level.
        /// </summary>
        /// <param name="vaultAssetPath"></param>
        /// <returns></returns>
        bool IsLevelVaultAsset(string vaultAssetPath);

        /// <summary>
        /// Checks if the given vault asset path is build on this level.
        /// </summary>
        bool IsLevelVaultAsset(Uri vaultAssetPath);
    } // ILevel
} // LORVIVIO.Configuration
