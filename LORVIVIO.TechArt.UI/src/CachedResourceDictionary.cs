using System;
using System.Collections.Concurrent;
using System.Windows;

namespace LORVIVIO.TechArt.UI
{
    /// <summary>
    /// Represents a thread-safe resource dictionary cache for loading and reused between threads. This class cannot be inherited.
    /// </summary>
    public static class CachedResourceDictionary
    {
        /// <summary>
        /// Returns a <see cref="ResourceDictionary"/> instance determines by the URI parameter.
        /// </summary>
        public static ResourceDictionary Resolve(string uriPath)
        {
            if (String.IsNullOrWhiteSpace(uriPath))
            {
                return null;
            }

            // Keys are lower-cased so URIs differing only by case share one cached dictionary.
            string key = uriPath.ToLower();
            if (_resourceDictionaryDictionary.ContainsKey(key))
            {
                return _resourceDictionaryDictionary[key];
            }

            // Another thread is loading this key; waiting on its lock object returns its result
            // once stored, otherwise this thread goes on to load it below.
            if (_beingLoadedDictionary.ContainsKey(key))
            {
                object lockObject = _beingLoadedDictionary[key];
                lock (lockObject)
                {
                    ResourceDictionary loaded;
                    if (_resourceDictionaryDictionary.TryGetValue(key, out loaded))
                    {
                        return loaded;
                    }
                }
            }

        // When two threads race here both may go on, but TryAdd in the lock keeps only the first
        // dictionary stored for the key.
        _beingLoadedDictionary.TryAdd(key, new object());
        lock(_beingLoadedDictionary[key])
            {
                try
                {

                    _resourceDictionaryDictionary.TryAdd(key, new ResourceDictionary { Source = new Uri(uriPath, UriKind.RelativeOrAbsolute) });

                }
                catch (Exception)
                {
                    // A failed load caches null, so later calls for the same URI return null
                    // without trying again.
                    _resourceDictionaryDictionary.TryAdd(key, null);

                }
            }
            return _resourceDictionaryDictionary[key];
        }

        private static readonly ConcurrentDictionary<string, object> _beingLoadedDictionary = new ConcurrentDictionary<string, object>();

        private static readonly ConcurrentDictionary<string, ResourceDictionary> _resourceDictionaryDictionary = new ConcurrentDictionary<string, ResourceDictionary>();
    }
}
