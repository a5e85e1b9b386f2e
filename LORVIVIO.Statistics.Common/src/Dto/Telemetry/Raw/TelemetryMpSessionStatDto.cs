using System;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// Telemetry MP session DTO object; used for JSON serialisation/
    /// deserialisation between Web-Service and entity objects.
    /// </summary>
    [DataContract]
    public class TelemetryMpSessionStatDto : TelemetryStatDto
    {
        #region Properties
        [DataMember]
        public UInt64 SessionId { get; set; }
        #endregion // Properties

        #region JSON Deserialisation Property
        /// <summary>
        /// JSON deserialisation property.
        /// </summary>
        [JsonValueProperty("id")]
        public String SessionIdHexIdentifier
        {
            // The session "id" arrives as hex text; for example, "1F" gives 31. Bad hex throws
            // FormatException, and more than 64 bits throws OverflowException.
            set { this.SessionId = Convert.ToUInt64(value, 16); }
        }
        #endregion // JSON Deserialisation Property
    } // TelemetryMpSessionStatDto


} // LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
