using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LORVIVIO.Base.IO;

namespace LORVIVIO.Configuration.Implementation
{
    /// <summary>
    /// Collection of configuration levels.
    /// </summary>
    internal class LevelCollection : 
        ILevelCollection
    {
        #region Member Data

        private readonly ILevel _defaultLevel;
        private readonly IReadOnlyDictionary<String, ILevel> _levels;

        #endregion // Member Data

        #region Constructor(s)

        public LevelCollection(IEnumerable<ILevel> levels, string defaultLevelName)
        {
            // ToDictionary throws ArgumentException on duplicate level names and
            // ArgumentNullException on a null name. Names are compared case-sensitively.
            IDictionary<string, ILevel> levelDictionary = 
                levels.ToDictionary(item => item.Name);
            // Nothing else holds the dictionary, so the set of levels is fixed after construction.
            this._levels = new ReadOnlyDictionary<string, ILevel>(levelDictionary);
            // A null defaultLevelName throws ArgumentNullException here rather than the
            // ArgumentException below.
            if (!this._levels.TryGetValue(defaultLevelName, out this._defaultLevel))
            {
                String message = String.Format("The specified default level '{0}' doesn't exist in the provided list of levels.", defaultLevelName);
                throw new ArgumentException(message, "defaultLevelName");
            }
        }

        #endregion // Constructor(s)
        #region ILevelCollection Interface Implementation

        /// <summary>
        /// Default <see cref="ILevel"/> object.
        /// </summary>
        public ILevel Default
        {
            // Never null, since the constructor fails without a default.
            get { return (this._defaultLevel); }
        }

        /// <summary>
        /// Get Level object by unique identifier.
        /// </summary>
        /// <exception cref="LevelNotFoundException">
        /// Thrown if the Level object cannot be found.
        /// </exception>
        public ILevel this[System.Guid id]
        {
            get 
            {
                // Ids are not indexed, so this scans every level. If two levels share an id, the
                // first in dictionary order wins.
                ILevel level = this._levels.Values.FirstOrDefault(l => l.Id.Equals(id));
                if (level == null)
                {
                    throw (new LevelNotFoundException(id.ToString()));
                }
                return (level);
            }
        }

        /// <summary>
        /// Returns named level.
        /// </summary>
        public ILevel this[string name]
        {
            get
            {
                // A linear scan with the same case-sensitive match as the dictionary key. A null
                // name finds nothing and throws LevelNotFoundException, whereas
                // TryGetLevel(string) throws ArgumentNullException.
                ILevel level = this._levels.Values.FirstOrDefault(l => l.Name.Equals(name));
                if (level == null)
                {
                    throw (new LevelNotFoundException(name));
                }
                return (level);
            }
        }
        #endregion // ILevelCollection Interface Implementation

        #region IEnumerable Interface Implementation

        /// <summary>
        /// Get Enumerator for the level collection.
        /// </summary>
        public System.Collections.Generic.IEnumerator<ILevel> GetEnumerator()
        {
            return (this._levels.Values.GetEnumerator());
        }

        /// <summary>
        /// Get Enumerator for the level collection.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return (this.GetEnumerator());
        }

        #endregion // IEnumerable Interface Implementation

        #region Methods

        /// <summary>
        /// Return the first Level that matches the specified filename.
        /// </summary>
        /// <param name="filename">Filename (full or partial) to match.</param>
        /// <exception cref="LevelNotFoundException">
        /// Thrown if the Level object cannot be found.
        /// </exception>
        public ILevel GetLevelForFilename(string filename)
        {
            // When several levels accept the file, the one returned depends on dictionary
            // enumeration order.
            ILevel level = this._levels.Values.FirstOrDefault(l => l.IsLevelFile(filename));
            if (level == null)
            {
                throw (new LevelNotFoundException("unknown", filename));
            }
            return (level);
        }

        /// <summary>
        /// Return the first Level that matches the specified filename.
        /// </summary>
        /// <param name="filename">Filename (full or partial) to match.</param>
        /// <exception cref="LevelNotFoundException">
        /// Thrown if the Level object cannot be found.
        /// </exception>
        public ILevel GetLevelForFilename(IEnumerable<ITarget> targets, string filename)
        {
            // As above, the first level in dictionary order that accepts the file for these
            // targets wins.
            ILevel level = this._levels.Values.FirstOrDefault(l => l.IsLevelFile(targets, filename));
            if (level == null)
            {
                throw (new LevelNotFoundException("unknown", filename));
            }
            return (level);
        }

        /// <summary>
        /// Return the unique Level that matches the specified filenames.
        /// Throws an exception if there isn't exactly only one level that 
        /// matches the filenames specified.
        /// </summary>
        /// <exception>
        /// <see cref="LevelNotFoundException"/> - Thrown if the Level object cannot be found.
        /// <see cref="LevelNotUniqueException"/> - Thrown if multiple levels match filenames.
        /// </exception>
        public ILevel GetUniqueLevelForFilenames(IEnumerable<String> filenames)
        {
            ILevel[] levels = this.GetLevelsForFilenames(filenames).ToArray();
            // GetLevelsForFilenames throws on the first file with no level, so an empty result
            // only comes from empty input. Several files of one level count once, so only files
            // spanning different levels reach the not-unique case.
            if (0 == levels.Length)
            {
                throw (new LevelNotFoundException("unknown"));
            }
            // Reports the count of distinct levels, not of files.
            if (1 != levels.Length)
            {
                throw (new LevelNotUniqueException(levels.Length));
            }
            return (levels[0]);
        }
      
        /// <summary>
        /// Return a collecton of Level objects for the specified filenames.
        /// </summary>
        /// <exception>
        /// <see cref="LevelNotFoundException"/> - Thrown if the Level object cannot be found.
        /// </exception>
        public IEnumerable<ILevel> GetLevelsForFilenames(IEnumerable<string> filenames)
        {
            // The set collapses duplicates by ILevel equality. It is built eagerly, so one
            // unmatched name throws and no partial set is returned.
            ISet<ILevel> levels = new HashSet<ILevel>();
            foreach (string filename in filenames)
            {
                levels.Add(this.GetLevelForFilename(filename));
            }
            return (levels);
        }

        /// <summary>
        /// Return a collecton of Level objects for the specified filenames.
        /// </summary>
        /// <exception>
        /// <see cref="LevelNotFoundException"/> - Thrown if the Level object cannot be found.
        /// </exception>
        public IEnumerable<ILevel> GetLevelsForFilenames(IEnumerable<ITarget> targets, IEnumerable<string> filenames)
        {
            ISet<ILevel> levels = new HashSet<ILevel>();
            foreach (string filename in filenames)
            {
                // The first file with no level throws, discarding the levels found so far.
                levels.Add(this.GetLevelForFilename(targets, filename));
            }
            return (levels);
        }

        /// <summary>
        /// Return the first Level that matches the specified vault asset path.
        /// </summary>
        /// <param name="vaultAssetPath">Filename (full or partial) to match.</param>
        /// <exception cref="LevelNotFoundException">
        /// Thrown if the Level object cannot be found.
        /// </exception>
        public ILevel GetLevelForVaultAssetPath(string vaultAssetPath)
        {
            ILevel level = this._levels.Values.FirstOrDefault(l => l.IsLevelVaultAsset(vaultAssetPath));
            if (level == null)
            {
                throw (new LevelNotFoundException("unknown", vaultAssetPath));
            }
            return (level);
        }

        /// <summary>
        /// Return the first Level that matches the specified vault asset path.
        /// </summary>
        /// <param name="vaultAssetPath">Filename (full or partial) to match.</param>
        /// <exception cref="LevelNotFoundException">
        /// Thrown if the Level object cannot be found.
        /// </exception>
        public ILevel GetLevelForVaultAssetPath(VaultPath vaultAssetPath)
        {
            // Delegates with the full path string, so both overloads match the same way.
            return (this.GetLevelForVaultAssetPath(vaultAssetPath.FullPath));
        }

        /// <summary>
        /// Return the unique Level that matches the specified vault asset paths.
        /// Throws an exception if there isn't exactly only one level that 
        /// matches the filenames specified.
        /// </summary>
        /// <exception>
        /// <see cref="LevelNotFoundException"/> - Thrown if the Level object cannot be found.
        /// <see cref="LevelNotUniqueException"/> - Thrown if multiple levels match filenames.
        /// </exception>
        public ILevel GetUniqueLevelForVaultAssetPaths(IEnumerable<String> vaultAssetPaths)
        {
            // An empty result only comes from empty input, since an unmatched path throws earlier.
            ILevel[] levels = this.GetLevelsForVaultAssetPaths(vaultAssetPaths).ToArray();
            if (0 == levels.Length)
            {
                throw (new LevelNotFoundException("unknown"));
            }
            if (1 != levels.Length)
            {
                throw (new LevelNotUniqueException(levels.Length));
            }
            return (levels[0]);
        }

        /// <summary>
        /// Return the unique Level that matches the specified vault asset paths.
        /// Throws an exception if there isn't exactly only one level that 
        /// matches the filenames specified.
        /// </summary>
        /// <exception>
        /// <see cref="LevelNotFoundException"/> - Thrown if the Level object cannot be found.
        /// <see cref="LevelNotUniqueException"/> - Thrown if multiple levels match filenames.
        /// </exception>
        public ILevel GetUniqueLevelForVaultAssetPaths(IEnumerable<VaultPath> vaultAssetPaths)
        {
            // Same rule as the string overload: an unmatched path throws before the count checks.
            ILevel[] levels = this.GetLevelsForVaultAssetPaths(vaultAssetPaths).ToArray();
            if (0 == levels.Length)
            {
                throw (new LevelNotFoundException("unknown"));
            }
            if (1 != levels.Length)
            {
                throw (new LevelNotUniqueException(levels.Length));
            }
            return (levels[0]);
        }

        /// <summary>
        /// Return a collecton of Level objects for the specified vault asset paths.
        /// </summary>
        /// <exception>
        /// <see cref="LevelNotFoundException"/> - Thrown if the Level object cannot be found.
        /// </exception>
        public IEnumerable<ILevel> GetLevelsForVaultAssetPaths(IEnumerable<string> vaultAssetPaths)
        {
            ISet<ILevel> levels = new HashSet<ILevel>();
            foreach (string vaultPath in vaultAssetPaths)
            {
                // Duplicate paths, or paths of one level, add a single entry.
                levels.Add(this.GetLevelForVaultAssetPath(vaultPath));
            }
            return (levels);
        }

        /// <summary>
        /// Return a collecton of Level objects for the specified vault asset paths.
        /// </summary>
        /// <exception>
        /// <see cref="LevelNotFoundException"/> - Thrown if the Level object cannot be found.
        /// </exception>
        public IEnumerable<ILevel> GetLevelsForVaultAssetPaths(IEnumerable<VaultPath> vaultAssetPaths)
        {
            ISet<ILevel> levels = new HashSet<ILevel>();
            foreach (VaultPath vaultPath in vaultAssetPaths)
            {
                levels.Add(this.GetLevelForVaultAssetPath(vaultPath));
            }
            return (levels);
        }

        /// <summary>
        /// Attempts to return the level for the specified unique identifier.
        /// </summary>
        /// <param name="id">Guid to match.</param>
        /// <param name="level"><see cref="ILevel"/> for matching the guid; null if not found.</param>
        /// <returns>true if found; false otherwise.</returns>
        public bool TryGetLevel(Guid id, out ILevel level)
        {
            // Linear scan; level is null whenever false is returned.
            level = this._levels.Values.FirstOrDefault(l => l.Id.Equals(id));
            return (null != level);
        }

        /// <summary>
        /// Attempts to return the level for the specified name.
        /// </summary>
        /// <param name="name">Level name to match.</param>
        /// <param name="level"><see cref="ILevel"/> for matching the name; null if not found.</param>
        /// <returns>true if found; false otherwise.</returns>
        public bool TryGetLevel(String name, out ILevel level)
        {
            // Direct case-sensitive dictionary lookup; a null name throws ArgumentNullException.
            return (this._levels.TryGetValue(name, out level));
        }
        #endregion // Methods
    }

} // LORVIVIO.Confuration namespace
