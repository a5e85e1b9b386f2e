using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.GameAssets
{
    /// <summary>
    /// An item a player unlocks on reaching a rank.
    /// </summary>
    [DataContract]
    public class Unlock
    {
        #region Properties
        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public uint Rank { get; set; }

        [DataMember]
        public UnlockType UnlockType { get; set; }
        #endregion // Properties
    } // Unlock
} // LORVIVIO.Statistics.Common.Model.GameAssets namespace
