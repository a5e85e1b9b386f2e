using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.SocialClub
{
    /// <summary>
    /// A social club actor: a user or a group that stats are recorded against.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Actor
    {
        #region Properties
        [DataMember]
        public Int64 Id { get; set; }

        [DataMember]
        public String Name { get; set; }
        #endregion // Properties
    } // Actor
} // LORVIVIO.Statistics.Common.Model.SocialClub namespace
