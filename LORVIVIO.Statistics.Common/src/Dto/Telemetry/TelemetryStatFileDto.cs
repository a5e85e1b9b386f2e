using System;
using System.Linq;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Dto.Telemetry;
using LORVIVIO.Platform;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry
{
    /// <summary>
    /// Telemetry stat file DTO object; used for JSON serialisation/deserialisation
    /// between the Web Service and our Entity objects.
    ///  
    /// We may not use the dates here, may need to check to see if they are populated
    /// anyway; or we change the meaning of the dates.
    /// </summary>
    [DataContract]
    public class TelemetryStatFileDto : EntityDtoBase
    {
        #region Properties
        /// <summary>
        /// The path to the JSON file on the filing system.
        /// </summary>
        [DataMember]
        public String FilePath { get; set; }

        /// <summary>
        /// Telemetry file start date; populated when converted from DTO to entity
        /// object.
        /// 
        /// The telemetry file DTO object doesn't hold this.
        /// </summary>
        [DataMember]
        public DateTime? Start { get; set; }

        /// <summary>
        /// Telemetry file end date; populated when converted from DTO to entity
        /// object.
        /// 
        /// The telemetry file DTO object doesn't hold this.
        /// </summary>
        [DataMember]
        public DateTime? End { get; set; }

        /// <summary>
        /// Amount of packets in this file.
        /// </summary>
        [DataMember]
        public uint? PacketCount { get; set; }

        /// <summary>
        /// Amount of submissions in this file.
        /// </summary>
        [DataMember]
        public uint? SubmissionCount { get; set; }

        /// <summary>
        /// Platform file was submitted from; if we can determine this.
        /// </summary>
        [DataMember]
        public LORVIVIO.Platform.Platform Platform { get; set; }
        #endregion // Properties
    } // TelemetryStatFileDto
    
} // LORVIVIO.Statistics.Common.Dto.Telemetry
