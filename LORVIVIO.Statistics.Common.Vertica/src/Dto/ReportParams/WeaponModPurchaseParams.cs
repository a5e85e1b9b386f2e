using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the weapon mod purchase report.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WeaponModPurchaseParams : TelemetryParams
    {
        #region Properties
        /// <summary>
        /// Game type the purchases must come from; null for both.
        /// </summary>
        [DataMember]
        public GameType? GameTypeRestriction { get; set; }

        /// <summary>
        /// Hashes of the weapon mods to report on.
        /// </summary>
        [DataMember]
        public List<uint> WeaponModHashes { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public WeaponModPurchaseParams()
        {
            WeaponModHashes = new List<uint>();
        }
        #endregion // Constructor(s)
    } // WeaponModPurchaseParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
