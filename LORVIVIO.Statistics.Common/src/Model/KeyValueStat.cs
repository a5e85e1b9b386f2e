using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model
{
    /// <summary>
    /// A value stat keyed by another value (e.g. a count per bet size).
    /// </summary>
    [Serializable]
    [DataContract]
    public class KeyValueStat<TKey, TValue>
    {
        #region Properties
        /// <summary>
        /// The key the stat is for.
        /// </summary>
        [DataMember]
        public TKey Key { get; set; }

        /// <summary>
        /// The stat's value.
        /// </summary>
        [DataMember]
        public TValue Value { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Row mappers and serializers create the object with this constructor.
        /// </summary>
        public KeyValueStat()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public KeyValueStat(TKey key, TValue value)
        {
            this.Key = key;
            this.Value = value;
        }
        #endregion // Constructor(s)
    } // KeyValueStat<TKey, TValue>
} // LORVIVIO.Statistics.Common.Model namespace
