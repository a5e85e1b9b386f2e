/*
 * Keeps a collection's characters in a private list and forwards the collection interface to it.
 * Derived classes decide how stats are loaded for every member. LoadAllStats asks
 * StreamableStatUtils for the stats tied to Character's properties and passes them to the abstract
 * LoadStats.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Model.Character
{
    /// <summary>
    /// The characters of a build, whichever source they come from.
    /// </summary>
    public abstract class CharacterCollectionBase : AssetBase, ICharacterCollection
    {
        #region Member Data
        private readonly List<ICharacter> m_characters = new List<ICharacter>();
        #endregion // Member Data

        #region Properties
        public IEnumerable<ICharacter> AllCharacters
        {
            // Returns the live list, not a copy, so callers see later additions and removals.
            get { return m_characters; }
        }
        #endregion // Properties

        #region Constructor(s)
        protected CharacterCollectionBase()
            : base("Characters")
        {
        }
        #endregion // Constructor(s)

        #region Stats
        /// <summary>
        /// Loads every stat a character's properties hold.
        /// </summary>
        public void LoadAllStats()
        {
            // Passes the Character type itself, so the set of stats follows Character's property
            // attributes rather than a list kept here.
            this.LoadStats(StreamableStatUtils.GetValuesAssignedToProperties(typeof(Character)));
        }

        /// <summary>
        /// Loads the given stats of every character.
        /// </summary>
        public abstract void LoadStats(IEnumerable<StreamableStat> statsToLoad);
        #endregion // Stats

        #region ICollection<ICharacter> Implementation
        public int Count
        {
            get { return m_characters.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(ICharacter item)
        {
            m_characters.Add(item);
        }

        public void Clear()
        {
            m_characters.Clear();
        }

        public bool Contains(ICharacter item)
        {
            return m_characters.Contains(item);
        }

        public void CopyTo(ICharacter[] array, int arrayIndex)
        {
            m_characters.CopyTo(array, arrayIndex);
        }

        public bool Remove(ICharacter item)
        {
            return m_characters.Remove(item);
        }

        public IEnumerator<ICharacter> GetEnumerator()
        {
            return m_characters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_characters.GetEnumerator();
        }
        #endregion // ICollection<ICharacter> Implementation

        #region IDisposable
        /// <summary>
        /// Empty here; overrides decide what, if anything, to release.
        /// </summary>
        public virtual void Dispose()
        {
        }
        #endregion // IDisposable
    } // CharacterCollectionBase
} // LORVIVIO.Model.Character
