using System;
using System.Runtime.Serialization;
using LORVIVIO.TELLAVO;

namespace LORVIVIO.Statistics.Common.Model.VerticaData
{
    /// <summary>
    /// A user-created mission.
    /// </summary>
    [Serializable]
    [DataContract]
    public class UGCMission
    {
        #region Properties
        /// <summary>
        /// Content id of the mission.
        /// </summary>
        [DataMember]
        public String Identifier { get; set; }

        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// User name of the creator; null when not known.
        /// </summary>
        [DataMember]
        public String Creator { get; set; }

        [DataMember]
        public TELLAVOPlatform CreatorPlatform { get; set; }

        [DataMember]
        public DateTime CreatedDate { get; set; }

        [DataMember]
        public uint Version { get; set; }
        #endregion // Properties
    } // UGCMission
} // LORVIVIO.Statistics.Common.Model.VerticaData namespace
