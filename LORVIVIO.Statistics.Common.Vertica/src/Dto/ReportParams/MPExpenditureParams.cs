using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the multiplayer expenditure report.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MPExpenditureParams : TelemetryParams
    {
        #region Properties
        /// <summary>
        /// Hashes of the vehicles of each category.
        /// </summary>
        [DataMember]
        public IDictionary<VehicleCategory, IList<uint>> VehicleLookup { get; set; }

        /// <summary>
        /// Hashes of the shops, which tell shop purchases from website ones.
        /// </summary>
        [DataMember]
        public List<uint> ShopHashes { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public MPExpenditureParams()
        {
            VehicleLookup = new Dictionary<VehicleCategory, IList<uint>>();
            ShopHashes = new List<uint>();
        }
        #endregion // Constructor(s)
    } // MPExpenditureParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
