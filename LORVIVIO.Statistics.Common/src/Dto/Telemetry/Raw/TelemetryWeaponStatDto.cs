using System;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// Telemetry weapon telemetry stat; that isn't co-ordinate based;
    /// DTO object; used for JSON serialisation and deserialisation to and
    /// from the web-service.
    /// </summary>
    [DataContract]
    public class TelemetryWeaponStatDto : TelemetryStatDto, IHasWeaponIdentifier
    {
        #region Properties
        [DataMember]
        public String WeaponIdentifier { get; set; }
        #endregion // Properties

        #region JSON Deserialisation Property
        /// <summary>
        /// JSON deserialisation property.
        /// </summary>
        [JsonValueProperty("name")]
        public Int64 JsonWeapon
        {
            set 
            { 
                // The numeric weapon id is stored as decimal text; for example, 1234 gives "1234".
                this.WeaponIdentifier = "" + value; 
            }
        }
        #endregion // JSON Deserialisation Property
    } // TelemetryWeaponStatDto

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
