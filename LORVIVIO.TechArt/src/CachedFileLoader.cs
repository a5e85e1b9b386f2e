using System;
using System.Collections.Generic;
using System.IO;

namespace LORVIVIO.TechArt
{
    /// <summary>
    /// Caches the result of a load function per file version, keyed by path, last write time and
    /// length, so edits to a file produce a new entry.
    /// </summary>
    public class CachedFileLoader<T>
    {
        private readonly Func<String, T> _loadFunc;
        private readonly Dictionary<String, T> _cache;

        public CachedFileLoader(Func<String, T> loadFunc)
        {
            _loadFunc = loadFunc;
            if (_cache == null)
                _cache = new Dictionary<String, T>();
        }

        public T Load(String filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            if (!fileInfo.Exists)
                throw (new FileNotFoundException("The file was not found.", filePath));

            // The key combines path, timestamp and length, so each file version gets its own
            // cached value.
            String fileId = String.Format("{0}_{1}_{2}", fileInfo.FullName, fileInfo.LastWriteTime, fileInfo.Length);

            if (!_cache.ContainsKey(fileId))
                _cache[fileId] = _loadFunc(filePath);
            return _cache[fileId];
        }
    }
} // LORVIVIO.TechArt namespace
