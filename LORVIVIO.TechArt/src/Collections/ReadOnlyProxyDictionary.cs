/*
 * Presents another read-only dictionary with its values passed through a conversion function each
 * time they are read, instead of copying them into a new dictionary. Count, Keys and ContainsKey
 * go straight to the source. The indexer, Values, TryGetValue and the enumerator convert values on
 * demand, so later changes to the source show through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.TechArt.Collections
{
    public class ReadOnlyProxyDictionary<TKey, TValue, TValueReadOnly> : IReadOnlyDictionary<TKey, TValueReadOnly>
    {
        public int Count => SourceDictionary.Count;

        private Func<TValue, TValueReadOnly> ConversionFunc { get; }

        private IReadOnlyDictionary<TKey, TValue> SourceDictionary { get; }

        public TValueReadOnly this[TKey key] => ConversionFunc(SourceDictionary[key]);

        public IEnumerable<TKey> Keys => SourceDictionary.Keys;
        
        public IEnumerable<TValueReadOnly> Values => SourceDictionary.Values.Select(ConversionFunc);



        /// <summary>
        /// Both arguments are stored as references, so this view shares the source dictionary
        /// rather than holding a snapshot of it.
        /// </summary>
        public ReadOnlyProxyDictionary(IReadOnlyDictionary<TKey, TValue> sourceDictionary,
            Func<TValue, TValueReadOnly> conversionFunc)
        {
            SourceDictionary = sourceDictionary;
            ConversionFunc = conversionFunc;
        }



        public bool ContainsKey(TKey key)
        {
            return SourceDictionary.ContainsKey(key);
        }

        public IEnumerator<KeyValuePair<TKey, TValueReadOnly>> GetEnumerator()
        {
            return new Enumerators.ProxyEnumerator<KeyValuePair<TKey, TValue>, KeyValuePair<TKey, TValueReadOnly>>(
                SourceDictionary.GetEnumerator(), EnumeratorConversionFunc);
        }

        public bool TryGetValue(TKey key, out TValueReadOnly value)
        {
            // The conversion runs only when the key is found; otherwise value is left at its
            // default.
            bool result = SourceDictionary.TryGetValue(key, out TValue sourceValue);
            value = result ? ConversionFunc(sourceValue) : default(TValueReadOnly);

            return result;
        }

        /// <summary>
        /// Keeps each key unchanged and converts only the value, so enumerated pairs match what the
        /// indexer returns for the same key.
        /// </summary>
        private KeyValuePair<TKey, TValueReadOnly> EnumeratorConversionFunc(KeyValuePair<TKey, TValue> keyValuePair)
        {
            return new KeyValuePair<TKey, TValueReadOnly>(keyValuePair.Key, ConversionFunc(keyValuePair.Value));
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
