/*
 * Records how many times one named vehicle was used, for the selection list of a race summary.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    [DataContract]
    [Serializable]
    public class VehicleSelectionInfo
    {
        [DataMember]
        public String VehicleName
        {
            get;
            set;
        }

        [DataMember]
        public UInt64 TimesUsed
        {
            get;
            set;
        }

        #region Constructor(s)

        /// <summary>
        /// Only code in this assembly can call it; it leaves VehicleName null and TimesUsed at
        /// zero.
        /// </summary>
        internal VehicleSelectionInfo()
        {
        }

        /// <summary>
        /// Stores both values as given, without checks.
        /// </summary>
        public VehicleSelectionInfo(String vehicleName, UInt64 timesUsed)
        {
            this.VehicleName = vehicleName;
            this.TimesUsed = timesUsed;
        }

        #endregion
    }
} // LORVIVIO.Statistics.Common.Model.Telemetry
