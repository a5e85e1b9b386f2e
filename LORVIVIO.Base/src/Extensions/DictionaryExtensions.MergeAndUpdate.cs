using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.Base.Extensions
{
    public static partial class DictionaryExtensions
    {
        #region Public Functions
        /// <summary>
        /// Mergers two dictionaries into each other.
        /// </summary>
        /// <typeparam name="TK">The type of the key.</typeparam>
        /// <typeparam name="TV">The type of the value.</typeparam>
        /// <param name="source">The source to operator on.</param>
        /// <param name="other">The other dictionary to merge from.</param>
        /// <param name="ignoreDupeKeys">Specifies whether to ignore duplicate keys (and skip them).</param>
        /// <returns>The merged dictionary.</returns>        
        public static IDictionary<TK, TV> Merge<TK, TV>(this IDictionary<TK, TV> source, IDictionary<TK, TV> other, bool ignoreDupeKeys)
        {
            // Builds a new dictionary, so neither input is modified; the source's comparer is not
            // carried over.
            IDictionary<TK, TV> dictionaryToReturn = new Dictionary<TK, TV>(source);
            foreach (KeyValuePair<TK, TV> kvp in other)
            {
                // On a duplicate key with ignoreDupeKeys false, this throws; with true, the
                // source's value is kept.
                bool doesExist = dictionaryToReturn.ContainsKey(kvp.Key);
                if (doesExist && !ignoreDupeKeys)
                {
                    throw new ArgumentException("Duplicate key.");
                }
                else if (!doesExist || !ignoreDupeKeys)
                {
                    // Reached only when the key is new, since the first branch already throws for
                    // duplicates.
                    dictionaryToReturn.Add(kvp.Key, kvp.Value);
                }
            }
            return dictionaryToReturn;
        }

        /// <summary>
        /// Converts a collection of key values pairs into a dictionary.
        /// </summary>
        /// <typeparam name="TK">The type of the key.</typeparam>
        /// <typeparam name="TV">The type of the value.</typeparam>
        /// <param name="collection">The collection to convert.</param>
        /// <returns>A dictionary filled with the values in the collection.</returns>        
        public static Dictionary<TK, TV> ToDictionary<TK, TV>(this IEnumerable<KeyValuePair<TK, TV>> collection)
        {
            // Throws ArgumentException if the collection holds a duplicate key.
            return collection.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// This method with either add or update an item in the collection if it already exists.
        /// </summary>
        /// <typeparam name="TK"></typeparam>
        /// <typeparam name="TV"></typeparam>
        /// <param name="source"></param>
        /// <param name="key"></param>
        /// <param name="addValue"></param>
        /// <param name="updateValueFactory"></param>
        /// <returns></returns>
        public static TV AddOrUpdate<TK, TV>(this Dictionary<TK, TV> source, TK key, TV addValue, Func<TK, TV, TV> updateValueFactory)
        {
            TV value;
            // On an existing key the factory receives the old value and its result is stored; on a
            // new key addValue is stored as given.
            if (source.TryGetValue(key, out value))
            {
                TV newValue = updateValueFactory(key, value);
                source[key] = newValue;
                return newValue;
            }
            else
            {
                source.Add(key, addValue);
                return addValue;
            }
        }
        #endregion
    } // DictionaryExtensions
} // LORVIVIO.Base.Extensions namespace
