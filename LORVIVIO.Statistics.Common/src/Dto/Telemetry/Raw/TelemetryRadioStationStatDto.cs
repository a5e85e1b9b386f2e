using System;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
   
    /// <summary>
    /// Telemetry radio station telemetry based stat; DTO object; used for
    /// JSON serialisation/deserialisation between the Web-Service and
    /// Entity objects.
    /// </summary>
    [DataContract]
    public class TelemetryRadioStationStatDto : TelemetryStatDto
    {
        #region Properties
        [DataMember]
        public String RadioStationIdentifier { get; set; }
        #endregion // Properties

        #region JSON Deserialisation Property
        /// <summary>
        /// JSON deserialisation property.
        /// </summary>
        [JsonValueProperty("id")]
        public Int64 JsonWeapon
        {
            set
            {
                // The numeric id is stored as decimal text; for example, 42 gives "42" and -5
                // gives "-5".
                this.RadioStationIdentifier = "" + value;
            }
        }
        #endregion // JSON Deserialisation Property
    } // TelemetryRadioStationStatDto

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
