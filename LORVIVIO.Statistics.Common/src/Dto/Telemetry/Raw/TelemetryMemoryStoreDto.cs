/*
 * Carries one memory store reading from the telemetry JSON: the store's name and its used, free
 * and peak figures, each mapped from its own JSON key and kept as an unsigned integer.
 */
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// Telemetry memory store summary DTO object; used for web-service JSON <--> entity translation.
    /// </summary>
    [DataContract]
    public class TelemetryMemoryStoreDto : EntityDtoBase
    {
        #region Properties
        /// <summary>
        /// The name arrives as a number, not text, so it stays a uint here.
        /// </summary>
        [JsonValueProperty("name")]
        [DataMember]
        public uint Name { get; set; }

        [DataMember]
        [JsonValueProperty("used")]
        public uint Used { get; set; }

        [JsonValueProperty("free")]
        [DataMember]
        public uint Free { get; set; }

        [DataMember]
        [JsonValueProperty("peak")]
        public uint Peak { get; set; }
        #endregion // Properties
    } // TelemetryMemoryStoreDto
    
} // LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
