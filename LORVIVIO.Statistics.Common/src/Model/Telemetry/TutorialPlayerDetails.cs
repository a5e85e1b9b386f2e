using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    /// <summary>
    /// How the tutorial jobs of one kind (races or missions) were played.
    /// </summary>
    [DataContract]
    [Serializable]
    public class TutorialPlayerDetails
    {
        #region Properties
        /// <summary>
        /// Total time spent playing.
        /// </summary>
        [DataMember]
        public UInt64 TimeSpentPlaying { get; set; }

        /// <summary>
        /// Number of times played.
        /// </summary>
        [DataMember]
        public UInt64 TimesPlayed { get; set; }

        /// <summary>
        /// Number of gamers over all plays.
        /// </summary>
        [DataMember]
        public UInt64 TotalGamers { get; set; }

        /// <summary>
        /// Number of distinct gamers.
        /// </summary>
        [DataMember]
        public UInt64 UniqueGamers { get; set; }

        /// <summary>
        /// Matches by number of participants.
        /// </summary>
        [DataMember]
        public Dictionary<UInt32, ParticipantInfo> ParticipantInfo { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="TutorialPlayerDetails"/> class.
        /// </summary>
        public TutorialPlayerDetails()
        {
            ParticipantInfo = new Dictionary<UInt32, ParticipantInfo>();
        }
        #endregion // Constructor(s)
    } // TutorialPlayerDetails
} // LORVIVIO.Statistics.Common.Model.Telemetry
