using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A collection of <see cref="RadioStationDto"/> objects exchanged as one object.
    /// </summary>
    [XmlRoot("RadioStations"),
    DataContract(Name = "RadioStations"),
    Serializable]
    public class RadioStationDtos : IDtos<RadioStationDto>
    {
        #region Properties
        /// <summary>
        /// The radio stations in the collection.
        /// </summary>
        [DataMember]
        [XmlElement("RadioStation")]
        public List<RadioStationDto> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public RadioStationDtos()
        {
            this.Items = new List<RadioStationDto>();
        }
        #endregion // Constructor(s)
    } // RadioStationDtos
} // LORVIVIO.Statistics.Common.Dto.GameAssets
