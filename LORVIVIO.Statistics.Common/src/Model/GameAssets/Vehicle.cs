using System;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Statistics.Common.Model.GameAssets
{
    /// <summary>
    /// A vehicle as the statistics server lists it to its clients.
    /// </summary>
    [DataContract]
    public class Vehicle
    {
        #region Properties
        [DataMember]
        public String Identifier { get; set; }

        /// <summary>
        /// Name the game uses for the vehicle.
        /// </summary>
        [DataMember]
        public String RuntimeName { get; set; }

        [DataMember]
        public String FriendlyName { get; set; }

        [DataMember]
        public String ModelName { get; set; }

        [DataMember]
        public VehicleCategory Category { get; set; }
        #endregion // Properties
    } // Vehicle
} // LORVIVIO.Statistics.Common.Model.GameAssets namespace
