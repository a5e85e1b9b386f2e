using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A collection of <see cref="MissionDto"/> objects exchanged as one object.
    /// </summary>
    [XmlRoot("Missions"),
    DataContract(Name = "Missions"),
    Serializable]
    public class MissionDtos : IDtos<MissionDto>
    {
        #region Properties
        /// <summary>
        /// The missions in the collection.
        /// </summary>
        [DataMember]
        [XmlElement("Mission")]
        public List<MissionDto> Items { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public MissionDtos()
        {
            this.Items = new List<MissionDto>();
        }
        #endregion // Constructor(s)
    } // MissionDtos
} // LORVIVIO.Statistics.Common.Dto.GameAssets
