using System;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common.Mission;
using LORVIVIO.Statistics.Common.Attributes;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// Telemetry mission stat; dealing either with mission over, mission failure or
    /// mission checkpoints; DTO object.
    /// </summary>
    [DataContract]
    public class TelemetryMissionStatDto : TelemetryStatDto
    {
        #region Properties
        [DataMember]
        public String MissionIdentifier { get; set; }

        [DataMember]
        public uint? MissionVariant { get; set; }

        /// <summary>
        /// Current checkpoint reached, sent as "chk".
        /// </summary>
        [DataMember]
        [JsonValueProperty("chk")]
        public uint Checkpoint { get; set; }
        #endregion // Properties

        #region Derserialisation Kvp
        /// <summary>
        /// Used by JSON deserialisation code to build (possibly variant) mission 
        /// identifier.
        /// </summary>
        [JsonValueProperty("name")]
        public String MissionIdentifierJson
        {
            set
            {
                // "name" may carry a variant after a colon. For example, "abc:3" gives identifier
                // "abc" and variant 3, while plain "abc" gives "abc" and no variant.
                String[] split = value.Split(new char[]{':'});
                // Split always returns at least one element, so this branch always runs.
                if (split.Length > 0)
                    this.MissionIdentifier = split[0];

                uint variant = 0;
                // A missing or non-numeric variant leaves MissionVariant null. Null is how callers
                // tell a plain mission from a variant.
                if (split.Length > 1 && UInt32.TryParse(split[1], out variant))
                    this.MissionVariant = variant;
            }
        }
        #endregion // Derserialisation Kvp
    } // TelemetryMissionStatDto

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
