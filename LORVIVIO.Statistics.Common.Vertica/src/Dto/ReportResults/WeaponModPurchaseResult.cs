using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportResults
{
    /// <summary>
    /// Purchases of one weapon mod for one weapon, as the weapon mod purchase report returns them.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WeaponModPurchaseResult
    {
        #region Properties
        /// <summary>
        /// Hash of the weapon mod.
        /// </summary>
        [DataMember]
        public UInt32 WeaponModHash { get; set; }

        /// <summary>
        /// Hash of the weapon the mod was bought for.
        /// </summary>
        [DataMember]
        public UInt32 WeaponHash { get; set; }

        /// <summary>
        /// Number of times the mod was bought.
        /// </summary>
        [DataMember]
        public UInt64 TimesPurchased { get; set; }

        /// <summary>
        /// Number of gamers that bought the mod.
        /// </summary>
        [DataMember]
        public UInt64 UniqueGamers { get; set; }

        /// <summary>
        /// Total amount spent on the mod.
        /// </summary>
        [DataMember]
        public Int64 TotalSpent { get; set; }
        #endregion // Properties
    } // WeaponModPurchaseResult
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportResults namespace
