using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.GameAssets
{
    /// <summary>
    /// A player rank: its level, the experience it takes and its name (which may be null).
    /// </summary>
    [DataContract]
    public class Rank
    {
        #region Properties
        [DataMember]
        public uint Level { get; set; }

        [DataMember]
        public uint Experience { get; set; }

        [DataMember]
        public String Name { get; set; }
        #endregion // Properties
    } // Rank
} // LORVIVIO.Statistics.Common.Model.GameAssets namespace
