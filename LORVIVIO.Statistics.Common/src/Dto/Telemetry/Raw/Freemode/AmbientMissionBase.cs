/*
 * Defines the experience and cash fields that each ambient mission record adds on top of
 * TelemetryStatDto's timestamp and metric. Each field is a DataMember tagged with a short
 * JsonValueProperty key.
 */
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;
using LORVIVIO.Telemetry;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw.Freemode
{
    /// <summary>
    /// Base class for all ambient missions.
    /// </summary>
    [DataContract]
    public abstract class AmbientMissionBase : TelemetryStatDto
    {
        /// <summary>
        /// Unsigned, so a negative amount cannot be held here.
        /// </summary>
        [DataMember]
        [JsonValueProperty("xp")]
        public uint ExperienceEarned { get; set; }

        [DataMember]
        [JsonValueProperty("ce")]
        public uint CashEarned { get; set; }

        [DataMember]
        [JsonValueProperty("cs")]
        public uint CashSpent { get; set; }
    } // AmbientMissionBase
}
