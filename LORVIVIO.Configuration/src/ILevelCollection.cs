namespace LORVIVIO.Configuration
{
    using System;
    using System.Collections.Generic;
    using LORVIVIO.Base.IO;

    /// <summary>
    /// 
    /// </summary>
    public interface ILevelCollection : IEnumerable<ILevel>
    {
        /// <summary>
        /// Gets the default level in this collection, null if none.
        /// </summary>
        ILevel Default { get; }

        /// <summary>
        /// Gets a specific level from this collection that has the specified id.
        /// </summary>
        ILevel this[Guid id] { get; }

        /// <summary>
        /// Gets a specific level from this collection that has the specified friendly name.
        /// </summary>
        ILevel this[string name] { get; }

        /// <summary>
        /// Retrieves the level that a specific file path could belong to. The first level
        /// whose common or art/export directories is an initial substring on the filename is
        /// the one that is returned here. NULL when no match can be found.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        ILevel GetLevelForFilename(String filename);

        /// <summary>
        /// Retrieves the level that a specific file path could belong to. The first level
        /// whose common or art/export directories is an initial substring on the filename is
        /// the one that is returned here. NULL when no match can be found.
        /// </summary>
        ILevel GetLevelForFilename(IEnumerable<ITarget> targets, String filename);

        /// <summary>
        /// Finds a level that contains all of the specified filenames within it.
        /// </summary>
        ILevel GetUniqueLevelForFilenames(IEnumerable<String> filenames);

        /// <summary>
        /// Finds all of the levels that contain all of the specified filenames within it.
        /// </summary>
        IEnumerable<ILevel> GetLevelsForFilenames(IEnumerable<String> filenames);

        /// <summary>
        /// Gets the level that contains the specified vault asset path. NULL when a match cannot be found
        /// The first level is returned is found.
        /// </summary>
        /// <param name="vaultAssetPath"></param>
        /// <returns></returns>
        ILevel GetLevelForVaultAssetPath(String vaultAssetPath);

        /// <summary>
        /// Gets the level that contains the specified vault asset path. NULL when a match cannot be found
        /// The first level is returned is found.
        /// </summary>
        /// <returns></returns>
        ILevel GetLevelForVaultAssetPath(VaultPath vaultAssetPath);

        /// <summary>
        /// Gets a level that contains all of the specified vault asset paths.
        /// </summary>
        ILevel GetUniqueLevelForVaultAssetPaths(IEnumerable<String> vaultAssetPaths);

        /// <summary>
        /// Gets a level that contains all of the specified vault asset paths.
        /// </summary>
        ILevel GetUniqueLevelForVaultAssetPaths(IEnumerable<VaultPath> vaultAssetPaths);

        /// <summary>
        /// Gets all the levels that contain the specified vault asset path. An empty list is returned when
        /// no matching levels are found.
        /// </summary>
        /// <returns></returns>
        IEnumerable<ILevel> GetLevelsForVaultAssetPaths(IEnumerable<String> vaultAssetPaths);

        /// <summary>
        /// Gets all the levels that contain the specified vault asset path. An empty list is returned when
        /// no matching levels are found.
        /// </summary>
        /// <returns></returns>
        IEnumerable<ILevel> GetLevelsForVaultAssetPaths(IEnumerable<VaultPath> vaultAssetPaths);

        /// <summary>
        /// Gets a specific level from this collection that has the specified id. null 
        /// if a matching level was not found.
        /// </summary>
        bool TryGetLevel(Guid id, out ILevel level);

        /// <summary>
        /// Gets a specific level from this collection that has the specified friendly name. null 
        /// if a matching level was not found.
        /// </summary>
        bool TryGetLevel(string name, out ILevel level);
    } // ILevelCollection
} // LORVIVIO.Configuration
