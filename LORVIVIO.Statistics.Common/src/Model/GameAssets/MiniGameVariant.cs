using System;
using System.Runtime.Serialization;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Statistics.Common.Model.GameAssets
{
    /// <summary>
    /// A variant of a mini-game: the match type it is played as and where it starts.
    /// </summary>
    [DataContract]
    public class MiniGameVariant : FriendlyGameAsset
    {
        #region Properties
        [DataMember]
        public MatchType MatchType { get; set; }

        [DataMember]
        public Vector3f Location { get; set; }
        #endregion // Properties
    } // MiniGameVariant
} // LORVIVIO.Statistics.Common.Model.GameAssets namespace
