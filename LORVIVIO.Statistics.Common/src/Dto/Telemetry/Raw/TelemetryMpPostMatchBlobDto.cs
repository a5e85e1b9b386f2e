/*
 * Post-match multiplayer figures read from short JSON keys: experience, cash, kill streak, kills,
 * deaths, suicides, rank and a vehicle hash, each held as an unsigned integer.
 */
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// Telemetry MP post-match blob DTO object; used for JSON serialisation/
    /// deserialisation between Web-Service and entity objects.
    /// </summary>
    [DataContract]
    public class TelemetryMpPostMatchBlobDto : TelemetryStatDto
    {
        #region Properties
        [DataMember]
        [JsonValueProperty("xp")]
        public uint Experience { get; set; }

        [DataMember]
        [JsonValueProperty("c")]
        public uint Cash { get; set; }

        [DataMember]
        [JsonValueProperty("hks")]
        public uint KillStreak { get; set; }

        /// <summary>
        /// Kills, deaths and suicides are separate counters; nothing here derives one from another.
        /// </summary>
        [DataMember]
        [JsonValueProperty("k")]
        public uint Kills { get; set; }

        [DataMember]
        [JsonValueProperty("d")]
        public uint Deaths { get; set; }

        [DataMember]
        [JsonValueProperty("s")]
        public uint Suicides { get; set; }

        [DataMember]
        [JsonValueProperty("r")]
        public uint Rank { get; set; }

        /// <summary>
        /// Kept as the raw number from key vid; unlike TelemetryCoordVehicleStatDto, no conversion
        /// to a string identifier is done here.
        /// </summary>
        [DataMember]
        [JsonValueProperty("vid")]
        public uint VehicleHash { get; set; }
        #endregion // Properties
    } // TelemetryMpPostMatchBlobDto

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
