using System;
using System.Runtime.Serialization;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Common.Model.UGC
{
    /// <summary>
    /// The basic information about a user-created mission.
    /// </summary>
    [Serializable]
    [DataContract]
    public class BasicMissionMetadata
    {
        #region Properties
        /// <summary>
        /// Public content id of the mission.
        /// </summary>
        [DataMember]
        public String PublicContentId { get; set; }

        /// <summary>
        /// Match type of the mission.
        /// </summary>
        [DataMember]
        public MatchType Type { get; set; }

        /// <summary>
        /// Sub type of the mission, as the number the game sends.
        /// </summary>
        [DataMember]
        public int SubType { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String Description { get; set; }

        /// <summary>
        /// User name of the mission's creator.
        /// </summary>
        [DataMember]
        public String CreatorName { get; set; }

        /// <summary>
        /// Platform of the mission's creator.
        /// </summary>
        [DataMember]
        public TELLAVOPlatform CreatorPlatform { get; set; }
        #endregion // Properties
    } // BasicMissionMetadata
} // LORVIVIO.Statistics.Common.Model.UGC namespace
