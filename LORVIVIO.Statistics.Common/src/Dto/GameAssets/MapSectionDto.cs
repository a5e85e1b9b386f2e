using System;
using System.Xml.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using XmlSerialization = System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A DTO object that represents a MapSection.
    /// </summary>
    [XmlSerialization.XmlRoot("MapSection")]
    [Serializable]
    public class MapSectionDto : GameAssetDtoBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets the type for this map section.
        /// </summary>
        [XmlSerialization.XmlElement("Type")]
        public String Type { get; set; }

        /// <summary>
        /// Gets a value indicating whether the included type information should be included
        /// for this map section. This is used to control whether the Type XML element
        /// is emitted in the export and fb XML files.
        /// </summary>
        public bool TypeSpecified
        {
            // XmlSerializer reads this by name pattern, so a null or empty Type omits the Type
            // element from the output.
            get { return !String.IsNullOrEmpty(Type); }
        }
        #endregion
    }
}
