using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the per-user multiplayer hourly cash report: one character of one gamer.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MPUserHourlyParams
    {
        #region Properties
        /// <summary>
        /// Gamer handle of the player.
        /// </summary>
        [DataMember]
        public String GamerHandle { get; set; }

        /// <summary>
        /// Platform the player is on.
        /// </summary>
        [DataMember]
        public TELLAVOPlatform Platform { get; set; }

        /// <summary>
        /// Slot of the character.
        /// </summary>
        [DataMember]
        public uint CharacterSlot { get; set; }

        /// <summary>
        /// Id of the character.
        /// </summary>
        [DataMember]
        public uint CharacterId { get; set; }

        /// <summary>
        /// Build version the telemetry must come from; null for all builds.
        /// </summary>
        [DataMember]
        public uint? BuildVersion { get; set; }
        #endregion // Properties
    } // MPUserHourlyParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
