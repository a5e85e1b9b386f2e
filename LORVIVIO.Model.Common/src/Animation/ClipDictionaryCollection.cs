using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using LORVIVIO.Base.Editor;

namespace LORVIVIO.Model.Common.Animation
{
    /// <summary>
    /// A named asset that groups clip dictionaries and can be used as an ICollection of them.
    /// </summary>
    [DataContract]
    [System.Runtime.Serialization.KnownType(typeof(ClipDictionary))]
    public class ClipDictionaryCollection : AssetBase, IClipDictionaryCollection
    {
        #region Properties
        /// <summary>
        /// Collection of clip dictionaries.
        /// </summary>
        [DataMember]
        public ICollection<IClipDictionary> ClipDictionaries
        {
            get;
            private set;
        }
        #endregion Properties

        #region Constructor(s)
        public ClipDictionaryCollection(String name)
            : base(name)
        {
            // Starts empty; the list has no ordering and no uniqueness rule.
            ClipDictionaries = new List<IClipDictionary>();
        }
        #endregion // Constructor(s)

        #region ICollection<IClipDictionary> Implementation
        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns></returns>
        IEnumerator<IClipDictionary> IEnumerable<IClipDictionary>.GetEnumerator()
        {
            // Enumerates the live list lazily, so changing the collection during iteration throws.
            foreach (IClipDictionary clipDictionary in ClipDictionaries)
            {
                yield return clipDictionary;
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<IClipDictionary>)this).GetEnumerator();
        }

        /// <summary>
        /// Gets a value indicating whether the ICollection is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the number of items contained in the ClipDictionaryCollection.
        /// </summary>
        public int Count
        {
            get { return this.ClipDictionaries.Count; }
        }

        /// <summary>
        /// Adds an item to the ClipDictionaryCollection.
        /// </summary>
        public void Add(IClipDictionary item)
        {
            // Duplicates and nulls are accepted as given.
            this.ClipDictionaries.Add(item);
        }

        /// <summary>
        /// Removes all items from the ClipDictionaryCollection.
        /// </summary>
        public void Clear()
        {
            this.ClipDictionaries.Clear();
        }

        /// <summary>
        /// Determines whether the ClipDictionaryCollection contains a specific item.
        /// </summary>
        public bool Contains(IClipDictionary item)
        {
            // Membership uses the dictionaries' Equals, which for ClipDictionary is a name match.
            return (this.ClipDictionaries.Contains(item));
        }

        /// <summary>
        /// Copies the items of the ClipDictionaryCollection to an output array, starting at a given index.
        /// </summary>
        /// <param name="output"></param>
        /// <param name="index"></param>
        public void CopyTo(IClipDictionary[] output, int index)
        {
            this.ClipDictionaries.CopyTo(output, index);
        }

        /// <summary>
        /// Removes the first occurrence of a specific item from the ClipDictionaryCollection.
        /// </summary>
        public bool Remove(IClipDictionary item)
        {
            // Only the first equal entry is removed.
            return this.ClipDictionaries.Remove(item);
        }
        #endregion // ICollection<IClipDictionary> Implementation
    }
}
