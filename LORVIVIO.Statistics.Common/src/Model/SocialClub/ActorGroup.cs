using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.SocialClub
{
    /// <summary>
    /// A named group of social club users.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ActorGroup
    {
        #region Properties
        [DataMember]
        public Int64 Id { get; set; }

        [DataMember]
        public String Name { get; set; }
        #endregion // Properties
    } // ActorGroup
} // LORVIVIO.Statistics.Common.Model.SocialClub namespace
