using XmlSerialization = System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
{
    /// <summary>
    /// A DTO object used to transport map area stat bundle data from the statistics server.
    /// </summary>
    [DataContract]
    [XmlSerialization.XmlRoot("MapAreaStatBundle")]
    public class BasicMapAreaStatDto : BasicMapNodeStatBaseDto
    {
        #region Properties

        /// <summary>
        /// Gets the immediate child nodes of this hierarchy
        /// </summary>
        [DataMember]
        [XmlSerialization.XmlArrayItem(typeof(BasicMapAreaStatDto))]
        [XmlSerialization.XmlArrayItem(typeof(BasicMapSectionStatDto))]
        public List<BasicMapNodeStatBaseDto> ChildNodes { get; set; }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="BasicMapAreaStatDto"/> class.
        /// </summary>
        public BasicMapAreaStatDto()
            : base()
        {
            // Areas nest: an area's ChildNodes may hold further areas as well as sections, so the
            // hierarchy can be any depth. The list starts empty so that leaf areas never hold null
            // when built with this constructor.
            this.ChildNodes = new List<BasicMapNodeStatBaseDto>();
        }

        #endregion
    }
}
