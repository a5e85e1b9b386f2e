using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Base.Collections
{
    /// <summary>
    /// A low and a high value of the same type (a slider's limits, a span of dates); both can be
    /// changed after construction.
    /// </summary>
    [DataContract]
    [Serializable]
    public class Range<T>
    {
        #region Properties
        /// <summary>
        /// Low end of the range.
        /// </summary>
        [DataMember]
        public T Min
        {
            get;
            set;
        }

        /// <summary>
        /// High end of the range.
        /// </summary>
        [DataMember]
        public T Max
        {
            get;
            set;
        }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// A range of default values.
        /// </summary>
        public Range()
        {
        }

        /// <summary>
        /// A range from min to max.
        /// </summary>
        public Range(T min, T max)
        {
            this.Min = min;
            this.Max = max;
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Base.Collections namespace
