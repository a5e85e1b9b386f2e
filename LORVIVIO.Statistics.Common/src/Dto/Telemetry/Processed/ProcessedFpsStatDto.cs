using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Processed
{
    /// <summary>
    /// Data Transfer Object for aggregate process FPS stat data.  This is 
    /// well-known to Stats server and simply writes out Xml for
    /// insertion into database.
    /// </summary>
    [Serializable]
    [XmlRoot("FpsStat")]
    [DataContract(Name = "FpsStat")]
    public class ProcessedFpsStatDto : ProcessedStatDtoBase
    {
        #region Properties
        /// <summary>
        /// Value of the stat; or an aggregated value over some business logic.
        /// </summary>
        [DataMember]
        public double Value { get; set; }
        #endregion // Properties
    } // ProcessedFpsStatDto
}
