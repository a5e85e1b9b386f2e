using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
{

    /// <summary>
    /// A DTO object used to transport map section stat bundle data from the statistics server.
    /// </summary>
    [DataContract]
    [XmlRoot("MapSectionBundle")]
    [Serializable]
    public class BasicMapSectionStatDto : BasicMapNodeStatBaseDto
    {
        #region Properties

        /// <summary>
        /// Gets or sets the type of this map section.
        /// </summary>
        [DataMember]
        public String Type { get; set; }

        /// <summary>
        /// Gets or sets the list of vectors that represent the map points defined within
        /// the vector map.
        /// </summary>
        [DataMember]
        public List<Vector2f> VectorMapPoints { get; set; }

        #endregion
    }
}
