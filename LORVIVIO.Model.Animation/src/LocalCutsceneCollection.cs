/*
 * Implements the cutscene collection as a thin wrapper over a private list. Every collection
 * operation is forwarded to that list, and the asset is named "Cutscenes".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Animation;

namespace LORVIVIO.Model.Animation
{
    /// <summary>
    /// The cutscenes found in a branch's export data (or sent by the statistics server).
    /// </summary>
    [KnownType(typeof(LocalCutscene))]
    public class LocalCutsceneCollection : AssetBase, ICutsceneCollection
    {
        #region Member Data
        /// <summary>
        /// The only storage. Duplicates and null items are accepted, Contains and Remove use the
        /// list's default equality, and Remove drops only the first match.
        /// </summary>
        private readonly List<ICutscene> m_cutscenes = new List<ICutscene>();
        #endregion // Member Data

        #region Constructor(s)
        public LocalCutsceneCollection()
            : base("Cutscenes")
        {
        }
        #endregion // Constructor(s)

        #region ICollection<ICutscene> Implementation
        public int Count
        {
            get { return m_cutscenes.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(ICutscene item)
        {
            m_cutscenes.Add(item);
        }

        public void Clear()
        {
            m_cutscenes.Clear();
        }

        public bool Contains(ICutscene item)
        {
            return m_cutscenes.Contains(item);
        }

        public void CopyTo(ICutscene[] array, int arrayIndex)
        {
            m_cutscenes.CopyTo(array, arrayIndex);
        }

        public bool Remove(ICutscene item)
        {
            return m_cutscenes.Remove(item);
        }

        public IEnumerator<ICutscene> GetEnumerator()
        {
            // Changing the collection while this enumerator is in use makes the next MoveNext
            // throw, as with any List<T>.
            return m_cutscenes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_cutscenes.GetEnumerator();
        }
        #endregion // ICollection<ICutscene> Implementation
    } // LocalCutsceneCollection
}
