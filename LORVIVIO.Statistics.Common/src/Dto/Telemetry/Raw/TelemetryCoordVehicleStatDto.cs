using System;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// Telemetry co-ordinate-based telemetry stat; DTO object; used for JSON
    /// serialisation/deserialisation between the Web-Service and Entity 
    /// layers.
    /// </summary>
    [DataContract]
    public class TelemetryCoordVehicleStatDto : TelemetryCoordStatDto, IHasVehicleIdentifier
    {
        #region Properties
        /// <summary>
        /// Vehicle identifier that this telemetry stat refers to.
        /// </summary>
        [DataMember]
        public String VehicleIdentifier { get; set; }
        #endregion // Properties

        #region Deserialisation Kvp
        /// <summary>
        /// Used by the JSON deserialisers to convert the vehicle
        /// identifier to a VehicleIdentifier integer identifier
        /// as a string.
        /// </summary>
        [JsonValueProperty("name")]
        public String VehicleHexIdentifier
        {
            // Hex text becomes decimal text; for example, "FF" gives "255". Bad hex throws
            // FormatException, and more than 64 bits throws OverflowException.
            set
            {
                // Hex string to int to string.
                this.VehicleIdentifier = Convert.ToUInt64(value, 16).ToString();
            }
        }
        #endregion // Deserialisation Kvp
    }

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
