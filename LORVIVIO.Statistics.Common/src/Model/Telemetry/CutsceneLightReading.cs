using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// Cutscene light reading data.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CutsceneLightReading
    {
        #region Properties
        /// <summary>
        /// Simple minimum.
        /// </summary>
        [DataMember]
        public float Min { get; set; }

        /// <summary>
        /// Simple maximum.
        /// </summary>
        [DataMember]
        public float Max { get; set; }

        /// <summary>
        /// Simple average.
        /// </summary>
        [DataMember]
        public float Average { get; set; }

        /// <summary>
        /// Simple standard deviation.
        /// </summary>
        [DataMember]
        public float StandardDeviation { get; set; }
        #endregion // Properties
    }

} // LORVIVIO.Statistics.Common.Model.Telemetry
