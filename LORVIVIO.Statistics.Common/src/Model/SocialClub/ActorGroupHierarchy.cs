using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.SocialClub
{
    /// <summary>
    /// A group with the groups below it.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ActorGroupHierarchy
    {
        #region Properties
        [DataMember]
        public ActorGroup Group { get; set; }

        [DataMember]
        public List<ActorGroupHierarchy> SubGroups { get; set; }
        #endregion // Properties
    } // ActorGroupHierarchy
} // LORVIVIO.Statistics.Common.Model.SocialClub namespace
