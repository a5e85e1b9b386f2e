using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Attributes;
using LORVIVIO.Model.Common.Mission;

namespace LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
{
    /// <summary>
    /// Telemetry mission over (pass/fail) telemetry stat; deserialised from 
    /// statsposter JSON.
    /// </summary>
    [DataContract]
    public class TelemetryMissionOverStatDto : TelemetryMissionStatDto
    {
        #region Properties
        [DataMember]
        public MissionAttemptResult Result { get; set; }

        [DataMember]
        [JsonValueProperty("ts")]
        public uint TimeSpent { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public TelemetryMissionOverStatDto()
        {
            // Set to the default until "r" arrives. A packet without "r" keeps this value.
            this.Result = default(MissionAttemptResult);
        }
        #endregion // Constructor(s)

        /// <summary>
        /// Mission over result JSON surrogate; needed for deserialisation.
        /// </summary>
        [JsonValueProperty("r")]
        public uint ResultJsonSurrogate
        {
            set
            {
                // Only 0 and 1 are mapped. Any other value leaves Result unchanged.
                if (value == 0)
                    this.Result = MissionAttemptResult.Failed;
                else if (value == 1)
                    this.Result = MissionAttemptResult.Succeeded;
            }
        }
    }

} // LORVIVIO.Statistics.Common.Dto.Telemetry.Raw
