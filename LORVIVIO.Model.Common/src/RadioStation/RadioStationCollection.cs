/*
 * Makes the set of radio stations an asset named "Radio Stations" that exposes Add, Remove, Clear,
 * Contains, CopyTo, Count and enumeration by forwarding to its RadioStations property, in the same
 * shape as MissionCollection. RadioStations is the DataMember that gets serialized.
 */
using System;
namespace LORVIVIO.Model.Common.RadioStation
{
    /// <summary>
    /// KnownType(RadioStation) lets the serializer rebuild RadioStation instances stored under the
    /// IRadioStation element type.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    [System.Runtime.Serialization.KnownType(typeof(RadioStation))]
    public class RadioStationCollection : AssetBase, IRadioStationCollection
    {
        #region Properties
        /// <summary>
        /// Radio station collection
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public LORVIVIO.Base.Collections.ObservableCollection<IRadioStation> RadioStations
        {
            get;
            // Only this class can replace the collection, and the constructor creates a new one.
            private set;
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public int Count
        {
            get
            {
                // Count is read live from RadioStations, so it reflects every Add, Remove and
                // Clear made through this class.
                return this.RadioStations.Count;
            }
        }
        #endregion // Properties

        #region Constructor
        public RadioStationCollection()
            : base("Radio Stations")
        {
            this.RadioStations = new LORVIVIO.Base.Collections.ObservableCollection<IRadioStation>();
        }
        #endregion // Constructor(s)

        #region Collection implementation
        System.Collections.Generic.IEnumerator<IRadioStation> System.Collections.Generic.IEnumerable<IRadioStation>.GetEnumerator()
        {
            foreach (IRadioStation radioStation in this.RadioStations)
            {
                yield return radioStation;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Casts to the generic interface so both enumerators share the one yield-based loop.
            return ((System.Collections.Generic.IEnumerable<IRadioStation>)this).GetEnumerator();
        }

        public void Add(IRadioStation item)
        {
            this.RadioStations.Add(item);
        }

        public void Clear()
        {
            this.RadioStations.Clear();
        }

        public bool Contains(IRadioStation item)
        {
            return this.RadioStations.Contains(item);
        }

        public void CopyTo(IRadioStation[] output, int index)
        {
            this.RadioStations.CopyTo(output, index);
        }

        public bool Remove(IRadioStation item)
        {
            return this.RadioStations.Remove(item);
        }
        #endregion // Collection implementation
    } // RadioStationCollection
} // LORVIVIO.Model.Common.RadioStation namespace
