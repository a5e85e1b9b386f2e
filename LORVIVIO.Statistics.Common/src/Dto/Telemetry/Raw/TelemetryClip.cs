using System;
using System.Runtime.Serialization;
using LORVIVIO.ManagedRage;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Model.Common.Report;
using LORVIVIO.Statistics.Common.Attributes;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// Dto representing TelemetryClip game stats. 
    /// Used for de-serialising raw json
    /// </summary>
    public class TelemetryClipDto : TelemetryStatDto
    {
        #region Properties
        /// <summary>
        /// Hash code of the clip name
        /// </summary>
        [JsonValueProperty("cn")]
        public uint ClipName { get; set; }

        /// <summary>
        /// Hash code of the clip dictionary name
        /// </summary>
        [JsonValueProperty("dn")]
        public virtual uint DictionaryName { get; set; }

        /// <summary>
        /// A count of times a clip has been played for this timestamp
        /// </summary>
        [JsonValueProperty("tp")]
        public virtual uint TimesPlayed { get; set; }
        #endregion // Properties
    } // TelemetryClipDto

    /// <summary>
    /// Dto representing TelemetryClip game stats that has gone through IStat key processing. 
    /// Used for consuming client say queries.
    /// </summary>
    [Serializable]
    [ReportTypeAttribute]
    [DataContract]
    public class TelemetryClipQueryDto
    {
        #region Properties
        /// <summary>
        /// Name of the clip
        /// </summary>
        [JsonValueProperty("cn")]
        [DataMember]
        public string ClipName { get; set; }

        /// <summary>
        /// Name of the dictionary that contains the clip
        /// </summary>
        [JsonValueProperty("dn")]
        [DataMember]
        public virtual string DictionaryName { get; set; }

        /// <summary>
        /// A count of times a clip has been played for this timestamp
        /// </summary>
        [DataMember]
        [JsonValueProperty("tp")]
        public virtual uint TimesPlayed { get; set; }

        /// <summary>
        /// Name of the build that submitted this stat
        /// </summary>
        [JsonValueProperty("build")]
        public string BuildName { get; set; }
        #endregion // Properties
    } // TelemetryClipQueryDto
}
