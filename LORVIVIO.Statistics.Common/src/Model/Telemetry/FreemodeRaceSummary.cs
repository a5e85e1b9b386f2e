/*
 * Statistics for one user-generated race. It extends the match base with per-vehicle lists of how
 * often each vehicle was chosen and how often it won.
 */
using System;
using System.Collections.Generic;
using LORVIVIO.ManagedRage;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    [DataContract]
    [Serializable]
    [LORVIVIO.Model.Common.Report.ReportTypeAttribute]
    public class FreemodeRaceSummary : FreemodeUGCMatchBase
    {
        #region Properties

        [DataMember]
        public List<VehicleSelectionInfo> SelectionInfo
        {
            get;
            set;
        }

        [DataMember]
        public List<WinningVehicleInfo> WinnerInfo
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Both lists start empty rather than null, so callers can append entries directly.
        /// </summary>
        public FreemodeRaceSummary()
        {
            this.SelectionInfo = new List<VehicleSelectionInfo>();
            this.WinnerInfo = new List<WinningVehicleInfo>();
        }
    }
} // LORVIVIO.Statistics.Common.Model.Telemetry
