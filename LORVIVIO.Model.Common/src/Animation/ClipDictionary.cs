using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using LORVIVIO.Base.Editor.Command;
using System.Linq.Expressions;

namespace LORVIVIO.Model.Common.Animation
{
    /// <summary>
    /// A named, categorised collection of clips that is itself an asset and can be used as an
    /// ICollection of clips.
    /// </summary>
    [DataContract]
    [System.Runtime.Serialization.KnownType(typeof(Clip))]
    public class ClipDictionary : AssetBase, IClipDictionary
    {
        #region Properties
        /// <summary>
        /// All of the clips that are contained inside the clip dictionary.
        /// </summary>
        [DataMember]
        public ICollection<IClip> Clips
        {
            get;
            private set;
        }

        /// <summary>
        /// Category the clip dictionary was contained in when it was exported.
        /// </summary>
        [DataMember]
        public ClipDictionaryCategory Category
        {
            get;
            set;
        }
        #endregion Properties

        #region Constructor(s)
        /// <summary>
        /// The clip list starts empty; clips are added later through Add.
        /// </summary>
        public ClipDictionary(String name, ClipDictionaryCategory category)
            : base(name)
        {
            this.Category = category;
            this.Clips = new List<IClip>();
        }
        #endregion // Constructor(s)

        #region ICollection<IClip> Implementation
        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns></returns>
        IEnumerator<IClip> IEnumerable<IClip>.GetEnumerator()
        {
            // Yields lazily from the live list, so changing Clips while enumerating fails on the
            // next step.
            foreach (IClip clip in this.Clips)
            {
                yield return clip;
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<IClip>)this).GetEnumerator();
        }

        /// <summary>
        /// Gets a value indicating whether the ICollection is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the number of clips contained in the ClipDictionary.
        /// </summary>
        public int Count
        {
            // This goes through the LINQ Count extension; because the backing list is an
            // ICollection, it returns the stored count.
            get { return this.Clips.Count(); }
        }

        /// <summary>
        /// Adds a new clip to the clip dictionary.
        /// </summary>
        public void Add(IClip item)
        {
            // No duplicate or null check is made; the same clip can be added more than once.
            this.Clips.Add(item);
        }

        /// <summary>
        /// Removes all items from the ClipDictionary.
        /// </summary>
        public void Clear()
        {
            this.Clips.Clear();
        }

        /// <summary>
        /// Determines whether the ClipDictionary contains a specific item.
        /// </summary>
        public bool Contains(IClip item)
        {
            // Membership uses the clip's own Equals, which for Clip means matching by name.
            return (this.Clips.Contains(item));
        }

        /// <summary>
        /// Copies the items of the ClipDictionary to an output array, starting at a given index.
        /// </summary>
        /// <param name="output"></param>
        /// <param name="index"></param>
        public void CopyTo(IClip[] output, int index)
        {
            this.Clips.CopyTo(output, index);
        }

        /// <summary>
        /// Removes the first occurrence of a specific item from the ClipDictionary.
        /// </summary>
        public bool Remove(IClip item)
        {
            // Only the first matching entry is removed, so a clip added twice stays in the list
            // once.
            return this.Clips.Remove(item);
        }
        #endregion // ICollection<IClip> Implementation

        #region IComparable<IClipDictionary> Interface Method Implementations
        /// <summary>
        /// Orders dictionaries by name only; category plays no part in the ordering.
        /// </summary>
        public int CompareTo(IClipDictionary other)
        {
            if (other == null)
                return 1;

            return (this.Name.CompareTo(other.Name));
        }
        #endregion // IComparable<IClipDictionary> Interface Method Implementations

        #region IEquatable<IClipDictionary> Interface Method Implementations
        /// <summary>
        /// Two dictionaries with the same name are equal even when their categories differ.
        /// </summary>
        public bool Equals(IClipDictionary other)
        {
            if (other == null)
            {
                return false;
            }

            return (this.Name == other.Name);
        }
        #endregion // IEquatable<IClipDictionary> Interface Method Implementations
    } // ClipDictionary
} // LORVIVIO.Model.Common.Animation
