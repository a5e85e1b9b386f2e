using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.GameAssets
{
    /// <summary>
    /// A cash pack sold for real money, with the amount of in-game cash it gives.
    /// </summary>
    [DataContract]
    public class CashPack : GameAsset
    {
        #region Properties
        [DataMember]
        public uint InGameAmount { get; set; }
        #endregion // Properties
    } // CashPack
} // LORVIVIO.Statistics.Common.Model.GameAssets namespace
