using System;
using System.Collections.Generic;
using System.IO;

namespace LORVIVIO.Configuration.Implementation
{
    /// <summary>
    /// Keeps a case-insensitive, sorted set of path prefixes used to decide whether a path belongs
    /// to this configuration.
    /// </summary>
    internal abstract class ConfigBaseWithPathCache : ConfigBase
    {
        #region Fields

        /// <summary>
        /// Paths cache.
        /// </summary>
        private readonly SortedList<string, string> _pathsCache;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Constructor; protected as this is an abstract type.
        /// </summary>
        protected ConfigBaseWithPathCache()
        {
            // Ordinal case-insensitive keys match the case-insensitive StartsWith in IsRootedPath,
            // so a prefix is found whatever its casing.
            _pathsCache = new SortedList<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        #endregion // Constructors

        #region Methods

        /// <summary>
        /// Determine whether the specified path is rooted in this configuration.
        /// </summary>
        /// <param name="path">path</param>
        /// <param name="prefix">prefix matched if rooted</param>
        /// <returns>true iff path is rooted in this configuration</returns>
        public bool IsRootedPath(String path, out String prefix)
        {
            String fullPath = path;
            if (Path.IsPathRooted(fullPath))
            {
                // Only rooted paths are normalised; a relative path is compared as written and
                // will rarely match a cached prefix.
                fullPath = Path.GetFullPath(path);
            }

            // Walks from the end of the sorted keys so that a longer prefix such as "x:\tools\bin"
            // is tried before its shorter parent "x:\tools".
            for (int n = (_pathsCache.Count - 1); n >= 0; --n)
            {
                string key = _pathsCache.Keys[n];
                // The prefix matches the folder itself or a path under it, so "x:\tools" does not
                // match the sibling "x:\toolsets\a".
                if (fullPath.StartsWith(key, StringComparison.OrdinalIgnoreCase) &&
                    (fullPath.Length == key.Length || IsSeparator(key[key.Length - 1]) || IsSeparator(fullPath[key.Length])))
                {
                    prefix = key;
                    return (true);
                }
            }
            prefix = String.Empty;
            return (false);
        }

        /// <summary>
        /// True for a directory separator.
        /// </summary>
        private static bool IsSeparator(char c)
        {
            return (c == Path.DirectorySeparatorChar || c == Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// Add a path to the cache.
        /// </summary>
        /// <param name="path"></param>
        protected void AddPathToCache(String path)
        {
            // Add entry to paths cache.
            _pathsCache.Add(String.Intern(path), String.Intern(path));
        }
        #endregion // Methods
    }
} // namespace
