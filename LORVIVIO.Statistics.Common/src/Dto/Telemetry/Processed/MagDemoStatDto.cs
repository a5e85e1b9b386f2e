using System;
using System.Xml.Serialization;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Processed
{
    /// <summary>
    /// Processed Mag Demo Stat; representing a given block of coverage for a set
    /// section of the map at a point in time - this is best effort attempted and it
    /// is up to the consumer to either infer continuity or plumb the gaps in the data.
    /// </summary>
    [Serializable]
    [XmlRoot("MagDemoStat")]
    public class MagDemoStatDto : DtoBase
    {
        #region Properties
        /// <summary>
        /// UTC Timestamp for this Demo Stat.
        /// </summary>
        [XmlElement("Timestamp")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Location for the Processed Stat (BlockSize is used to determine size of block).
        /// </summary>
        [XmlElement("Location")]
        public Vector3f Location { get; set; }

        /// <summary>
        /// Calculated magnitude of all demo axes.
        /// </summary>
        [XmlElement("Value")]
        public double Value { get; set; }
        #endregion // Properties
    }
}
