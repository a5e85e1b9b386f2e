using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
{
    /// <summary>
    /// A DTO object used to transport a hierarchy of map areas and sections.
    /// </summary>
    [DataContract]
    [XmlRoot("MapHierarchyBundle")]
    public class MapHierarchyBundleDto : DtoBase
    {
        #region Properties

        /// <summary>
        /// Gets the immediate child nodes of this hierarchy
        /// </summary>
        [DataMember]
        [XmlArrayItem(typeof(BasicMapAreaStatDto))]
        [XmlArrayItem(typeof(BasicMapSectionStatDto))]
        public List<BasicMapNodeStatBaseDto> ChildNodes { get; set; }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initialises a new instance of the <see cref="MapHierarchyBundleDto"/> class.
        /// </summary>
        public MapHierarchyBundleDto()
        {
            // Start with an empty list so a bundle with no children serialises as an empty
            // ChildNodes array and callers can add to it without a null check. The two
            // XmlArrayItem attributes let XmlSerializer write and read both node kinds in one
            // list.
            ChildNodes = new List<BasicMapNodeStatBaseDto>();
        }

        #endregion
    }
}
