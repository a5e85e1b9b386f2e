/*
 * Provides a hand-written enumerator for rageSerializableList<T> and five serializable list
 * subclasses fixed to bool, decimal, float, int and string elements. The enumerator holds only a
 * reference to the list and a position, and reads items through the list's indexer and Count on
 * each call, so it works on the list's current contents rather than a snapshot. Each subclass
 * overrides Clone to build an empty instance of its own type and fill it with the base list's
 * CopyFrom.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace LORVIVIO.Base.Serialization
{
    /// <summary>
    /// Serializable list enumerator class. 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class rageSerializableListEnumerator<T> : IEnumerator<T>
    {

        // Members
        private int m_index = -1;
        /// <summary>
        /// Only the reference is stored, so changes made to the list during enumeration are seen by
        /// Current and MoveNext.
        /// </summary>
        private rageSerializableList<T> m_list = null;

        // Constructor
        public rageSerializableListEnumerator(rageSerializableList<T> collection)
        {
            m_list = collection;
        }

        // Properties
        object IEnumerator.Current
        {
            get
            {
                // An index of -1 means positioned before the first item, which holds after
                // construction and after Reset.
                if (m_index != -1)
                {
                    return m_list[m_index];
                }

                // Before the first MoveNext this yields default(T) boxed, e.g. 0 for the integer
                // collection or null for the string collection.
                return default(T);
            }
        }

        /// <summary>
        /// Typed counterpart of the non-generic Current above, with the same -1 rule; the two
        /// getters must stay in step.
        /// </summary>
        T IEnumerator<T>.Current
        {
            get
            {
                if (m_index != -1)
                {
                    return m_list[m_index];
                }

                // e.g. false for the boolean collection, since default(bool) is false.
                return default(T);
            }
        }

        // Public Functions
        public void Dispose()
        {
        }

        /// <summary>
        /// Advances first and tests afterwards, so for a list of two items successive calls move
        /// the index to 0, 1 and 2 and return true, true and false.
        /// </summary>
        public bool MoveNext()
        {
            m_index++;
            return m_index < m_list.Count;
        }

        /// <summary>
        /// Back to the start state, so the next MoveNext lands on index 0.
        /// </summary>
        public void Reset()
        {
            m_index = -1;
        }

    } // rageSerializableListEnumerator<T>


    /// <summary>
    /// Serializable collection class for boolean
    /// </summary>
    [System.SerializableAttribute()]
    public class rageSerializableBooleanCollection : LORVIVIO.Base.Serialization.rageSerializableList<System.Boolean>
    {

        #region IClonable Members

        /// <summary>
        /// Clone function
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Built as the derived type so the clone keeps this runtime type rather than the base
            // list type.
            rageSerializableBooleanCollection clonedCollection = new rageSerializableBooleanCollection();
            // The contents come from CopyFrom in the base list; this method does no copying of its
            // own.
            clonedCollection.CopyFrom(this);
            return clonedCollection;
        }

        #endregion

    } // rageSerializableBooleanCollection


    /// <summary>
    /// Serializable collection class for decimals
    /// </summary>
    [System.SerializableAttribute()]
    public class rageSerializableDecimalCollection : LORVIVIO.Base.Serialization.rageSerializableList<System.Decimal>
    {

        #region IClonable Members

        /// <summary>
        /// Clone function
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Same pattern as the boolean collection: a new instance of this type, then filled
            // through CopyFrom.
            rageSerializableDecimalCollection clonedCollection = new rageSerializableDecimalCollection();
            clonedCollection.CopyFrom(this);
            return clonedCollection;
        }

        #endregion

    } // rageSerializableDecimalCollection


    /// <summary>
    /// Serializable collection class for floats
    /// </summary>
    [System.SerializableAttribute()]
    public class rageSerializableFloatCollection : LORVIVIO.Base.Serialization.rageSerializableList<System.Single>
    {

        #region IClonable Members

        /// <summary>
        /// Clone function
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // A new float collection, so callers casting the clone back to this type succeed.
            rageSerializableFloatCollection clonedCollection = new rageSerializableFloatCollection();
            clonedCollection.CopyFrom(this);
            return clonedCollection;
        }

        #endregion

    } // rageSerializableFloatCollection


    /// <summary>
    /// Serializable collection class for integers
    /// </summary>
    [System.SerializableAttribute()]
    public class rageSerializableIntegerCollection : LORVIVIO.Base.Serialization.rageSerializableList<System.Int32>
    {

        #region IClonable Members

        /// <summary>
        /// Clone function
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Same pattern again, producing an integer collection filled by CopyFrom.
            rageSerializableIntegerCollection clonedCollection = new rageSerializableIntegerCollection();
            clonedCollection.CopyFrom(this);
            return clonedCollection;
        }

        #endregion

    } // rageSerializableIntegerCollection


    /// <summary>
    /// Serializable collection class for strings
    /// </summary>
    [System.SerializableAttribute()]
    public class rageSerializableStringCollection : LORVIVIO.Base.Serialization.rageSerializableList<System.String>
    {

        #region IClonable Members

        /// <summary>
        /// Clone function
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // A new string collection; what CopyFrom does with each string is left to the base
            // list.
            rageSerializableStringCollection clonedCollection = new rageSerializableStringCollection();
            clonedCollection.CopyFrom(this);
            return clonedCollection;
        }

        #endregion

    } // rageSerializableStringCollection
}
