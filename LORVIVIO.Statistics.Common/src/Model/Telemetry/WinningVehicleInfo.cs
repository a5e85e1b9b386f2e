/*
 * Records how many times one named vehicle won, for the winner list of a race summary.
 */
using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Model.Telemetry
{
    [DataContract]
    [Serializable]
    public class WinningVehicleInfo
    {
        [DataMember]
        public String VehicleName
        {
            get;
            set;
        }

        [DataMember]
        public UInt64 TimesWon
        {
            get;
            set;
        }

        #region Constructor(s)

        /// <summary>
        /// Only code inside this assembly can call it; it leaves VehicleName null and TimesWon at
        /// zero.
        /// </summary>
        internal WinningVehicleInfo()
        {
        }

        /// <summary>
        /// Stores both values as given; no check is made on the name.
        /// </summary>
        public WinningVehicleInfo(String vehicleName, UInt64 timesWon)
        {
            this.VehicleName = vehicleName;
            this.TimesWon = timesWon;
        }

        #endregion
    }
} // LORVIVIO.Statistics.Common.Model.Telemetry
