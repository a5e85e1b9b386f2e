using System.Collections.Generic;

namespace LORVIVIO.Base.Extensions
{
    /// <summary>
    /// System.Collections.Generic.IDictionary extension methods.
    /// </summary>
    public static partial class DictionaryExtensions
    {
        #region Extensions

        /// <summary>
        /// Helper to add a value to a dictionary of lists if the list
        /// does not already exist for the key provided.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        /// <param name="dict"></param>
        /// <param name="key"></param>
        /// <param name="item"></param>
        public static void AddListWhenMissing<T, U>(this IDictionary<T, IList<U>> dict, T key, U item)
        {
            // A missing key gets an empty list first, so the add below never fails on a new key
            // and appends to an existing list otherwise.
            if (!dict.ContainsKey(key))
            {
                dict.Add(key, new List<U>());
            }

            dict[key].Add(item);
        }

        /// <summary>
        /// Helper to add a value to a dictionary when the key is missing from the dictionary.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        /// <param name="dict"></param>
        /// <param name="key"></param>
        /// <param name="item"></param>
        public static void AddWhenMissing<T, U>(this IDictionary<T, U> dict, T key, U item)
        {
            // An existing key keeps its value; a second call with the same key and a different
            // item is ignored instead of throwing.
            if (!dict.ContainsKey(key))
            {
                dict.Add(key, item);
            }
        }

        /// <summary>
        /// This will return a value if it exist for a given key, otherwise it will return a new instance of the value.
        /// </summary>
        /// <typeparam name="K">Type of key for retrieval</typeparam>
        /// <typeparam name="V">Type of the value assoloated with the key</typeparam>
        /// <param name="dictionary">The extension apply to</param>
        /// <param name="key">Key to lookup</param>
        /// <returns></returns>
        public static V GetValueOrNew<K, V>(this IDictionary<K, V> dictionary, K key) 
            where V : new()
        {
            // A new V is always constructed, even when the key is found, and a miss is never
            // stored back into the dictionary.
            V value = new V();
            if (dictionary.TryGetValue(key, out V foundValue))
            {
                value = foundValue;
            }
            return value;
        }

        #endregion // Extensions
    }
}
