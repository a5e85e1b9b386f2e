using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// A collection of <see cref="CarGenStatDto"/> objects exchanged as one object.
    /// </summary>
    [XmlRoot("CarGenStats"),
    DataContract(Name = "CarGenStats"),
    Serializable]
    public class CarGenStatDtos : IDtos<CarGenStatDto>
    {
        #region Properties
        /// <summary>
        /// The car generator stats in the collection.
        /// </summary>
        [DataMember]
        [XmlElement("CarGenStat")]
        public List<CarGenStatDto> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public CarGenStatDtos()
        {
            this.Items = new List<CarGenStatDto>();
        }
        #endregion // Constructor(s)
    } // CarGenStatDtos
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
