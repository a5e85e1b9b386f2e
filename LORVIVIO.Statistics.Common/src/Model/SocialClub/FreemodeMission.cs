using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.SocialClub
{
    /// <summary>
    /// A freemode mission of one match type.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FreemodeMission
    {
        #region Properties
        [DataMember]
        public String Identifier { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String MatchType { get; set; }
        #endregion // Properties
    } // FreemodeMission
} // LORVIVIO.Statistics.Common.Model.SocialClub namespace
