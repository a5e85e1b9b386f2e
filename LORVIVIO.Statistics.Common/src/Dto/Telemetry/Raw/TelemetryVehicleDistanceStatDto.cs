using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// Telemetry vehicle distance aggregated stat; service layer DTO.
    /// Used for JSON serialisation/deserialisation to and from our client
    /// statsposter telemetry JSON API.
    /// </summary>
    [DataContract]
    public class TelemetryVehicleDistanceStatDto : TelemetryCoordVehicleStatDto
    {
        #region Properties
        /// <summary>
        /// Distance is a float, stored as sent in "dist". No unit is applied here.
        /// </summary>
        [DataMember]
        [JsonValueProperty("dist")]
        public float DistanceDriven { get; set; }

        #endregion // Properties
    }

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
