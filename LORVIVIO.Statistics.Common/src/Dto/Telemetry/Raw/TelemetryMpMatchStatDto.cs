using System;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// Telemetry MP match start/end DTO object; used for JSON serialisation/
    /// deserialisation between Web-Service and entity objects.
    /// </summary>
    [DataContract]
    public class TelemetryMpMatchStatDto : TelemetryMpSessionStatDto
    {
        #region Properties
        /// <summary>
        /// Match type is kept as the raw number sent in "mt".
        /// </summary>
        [DataMember]
        [JsonValueProperty("mt")]
        public uint MatchType { get; set; }

        [DataMember]
        [JsonValueProperty("mid")]
        public String UGCIdentifier { get; set; }

        /// <summary>
        /// Name and description have no JSON key, so client JSON never sets them.
        /// </summary>
        [DataMember]
        public String MatchName { get; set; }

        [DataMember]
        public String MatchDescription { get; set; }

        [DataMember]
        [JsonValueProperty("mc")]
        public String MatchCreator { get; set; }
        #endregion // Properties
    } // TelemetryMpMatchStatDto

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
