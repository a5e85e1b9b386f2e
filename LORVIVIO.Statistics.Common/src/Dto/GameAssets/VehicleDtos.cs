using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A collection of <see cref="VehicleDto"/> objects exchanged as one object.
    /// </summary>
    [XmlRoot("Vehicles"),
    DataContract(Name = "Vehicles"),
    Serializable]
    public class VehicleDtos : IDtos<VehicleDto>
    {
        #region Properties
        /// <summary>
        /// The vehicles in the collection.
        /// </summary>
        [DataMember]
        [XmlElement("Vehicle")]
        public List<VehicleDto> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public VehicleDtos()
        {
            this.Items = new List<VehicleDto>();
        }
        #endregion // Constructor(s)
    } // VehicleDtos
} // LORVIVIO.Statistics.Common.Dto.GameAssets
