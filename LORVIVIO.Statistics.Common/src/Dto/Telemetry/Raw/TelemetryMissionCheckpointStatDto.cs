/*
 * Mission checkpoint stat: on top of the mission name, variant and current checkpoint parsed by
 * TelemetryMissionStatDto, it adds the previous checkpoint from key pchk and the time spent from
 * key ts.
 */
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;
using LORVIVIO.Model.Common.Mission;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// Telemetry mission checkpoint telemetry stat; deserialised from statsposter JSON.
    /// </summary>
    [DataContract]
    public class TelemetryMissionCheckpointStatDto : TelemetryMissionStatDto
    {
        #region Properties
        [DataMember]
        [JsonValueProperty("pchk")]
        public uint PreviousCheckpoint { get; set; }

        [DataMember]
        [JsonValueProperty("ts")]
        public uint TimeSpent { get; set; }
        #endregion // Properties
    }

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
