/*
 * Makes the mission list itself an asset named "Missions" that implements ICollection<IMission> by
 * forwarding the collection calls to its Missions property. That property is the DataMember that
 * gets serialized, and the generic and non-generic enumerators both walk it.
 */
using System;
namespace LORVIVIO.Model.Common.Mission
{
    /// <summary>
    /// KnownType(Mission) lets the serializer rebuild Mission instances stored in a collection
    /// typed by the IMission interface.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    [System.Runtime.Serialization.KnownType(typeof(Mission))]
    public class MissionCollection : AssetBase, IMissionCollection
    {
        #region Properties
        /// <summary>
        /// Observable collection of missions
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public LORVIVIO.Base.Collections.ObservableCollection<IMission> Missions
        {
            get;
            // The private setter means only this class replaces the collection, and the
            // constructor creates a new one.
            private set;
        }

        public bool IsReadOnly
        {
            // Always false, matching Add, Remove and Clear, which all change Missions.
            get { return false; }
        }

        public int Count
        {
            get
            {
                return this.Missions.Count;
            }
        }
        #endregion // Properties

        #region Constructor(s)
        public MissionCollection()
            : base("Missions")
        {
            this.Missions = new LORVIVIO.Base.Collections.ObservableCollection<IMission>();
        }
        #endregion // Constructor(s)

        #region Collection implementation
        System.Collections.Generic.IEnumerator<IMission> System.Collections.Generic.IEnumerable<IMission>.GetEnumerator()
        {
            foreach (IMission mission in this.Missions)
            {
                yield return mission;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Casts to the generic interface to reuse the explicit generic enumerator instead of
            // repeating the loop.
            return ((System.Collections.Generic.IEnumerable<IMission>)this).GetEnumerator();
        }

        public void Add(IMission item)
        {
            this.Missions.Add(item);
        }

        public void Clear()
        {
            this.Missions.Clear();
        }

        public bool Contains(IMission item)
        {
            return this.Missions.Contains(item);
        }

        public void CopyTo(IMission[] output, int index)
        {
            this.Missions.CopyTo(output, index);
        }

        public bool Remove(IMission item)
        {
            return this.Missions.Remove(item);
        }
        #endregion // Collection implementation
    }
} // LORVIVIO.Model.Common.Mission namespace
