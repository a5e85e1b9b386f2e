using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams
{
    /// <summary>
    /// Parameters of the vehicle reports.
    /// </summary>
    [Serializable]
    [DataContract]
    public class VehicleTelemetryParams : TelemetryParams
    {
        #region Properties
        /// <summary>
        /// Category of each vehicle, by vehicle hash.
        /// </summary>
        [DataMember]
        public IDictionary<uint, VehicleCategory> Vehicles { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Starts with empty lists, so that a list left unset means no restriction.
        /// </summary>
        public VehicleTelemetryParams()
        {
            Vehicles = new Dictionary<uint, VehicleCategory>();
        }
        #endregion // Constructor(s)
    } // VehicleTelemetryParams
} // LORVIVIO.Statistics.Common.Vertica.Dto.ReportParams namespace
