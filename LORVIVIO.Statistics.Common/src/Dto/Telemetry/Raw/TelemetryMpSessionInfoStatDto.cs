/*
 * Multiplayer session info stat: the session id is parsed from hex by TelemetryMpSessionStatDto,
 * and this adds the game mode and the public and private slot counts from keys mode, pub and priv.
 */
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// Telemetry multiplayer session info; DTO object.
    /// </summary>
    [DataContract]
    public class TelemetryMpSessionInfoStatDto : TelemetryMpSessionStatDto
    {
        #region Properties
        [DataMember]
        [JsonValueProperty("mode")]
        public int GameMode { get; set; }

        [DataMember]
        [JsonValueProperty("pub")]
        public int PublicSlots { get; set; }

        [DataMember]
        [JsonValueProperty("priv")]
        public int PrivateSlots { get; set; }
        #endregion // Properties
    } // TelemetryMpSessionInfoStatDto

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
