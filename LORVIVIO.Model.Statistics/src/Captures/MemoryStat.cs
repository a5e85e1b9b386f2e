using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Model.Statistics.Captures
{
    /// <summary>
    /// Minimum, maximum and average size of one memory figure over a capture, with its standard
    /// deviation.
    /// </summary>
    [DataContract]
    public class MemoryStat
    {
        #region Properties
        [DataMember]
        public uint Min { get; set; }

        [DataMember]
        public uint Max { get; set; }

        [DataMember]
        public uint Average { get; set; }

        [DataMember]
        public float StandardDeviation { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public MemoryStat()
        {
        }

        public MemoryStat(uint min, uint max, uint average, float std)
        {
            this.Min = min;
            this.Max = max;
            this.Average = average;
            this.StandardDeviation = std;
        }
        #endregion // Constructor(s)
    } // MemoryStat
} // LORVIVIO.Model.Statistics.Captures namespace
