using System;
using XmlSerialization = System.Xml.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Statistics.Common.Dto;
using LORVIVIO.Statistics.Common.Dto.GameAssets;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// A DTO object that represents a Character.
    /// </summary>
    [XmlSerialization.XmlRoot("Character")]
    [Serializable]
    [DataContract]
    public class CharacterDto : GameAssetDtoBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets the category for this character.
        /// </summary>
        [XmlSerialization.XmlElement("Category")]
        [DataMember]
        public String Category { get; set; }

        /// <summary>
        /// Gets a value indicating whether the included Category information should be included
        /// for the character. This is used to control whether the Category XML element
        /// is emitted in the export and fb XML files.
        /// </summary>
        public bool CategorySpecified
        {
            // XmlSerializer reads the Category+"Specified" member, so null or empty Category is
            // left out of the XML. The property has no setter, so a read always produces true or
            // false from Category itself.
            get { return !String.IsNullOrEmpty(Category); }
        }
        #endregion
    }
} 
