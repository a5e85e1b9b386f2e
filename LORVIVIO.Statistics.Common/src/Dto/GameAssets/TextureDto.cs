using System;
using XmlSerialization = System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{

    /// <summary>
    /// A DTO object that represents a Texture.
    /// </summary>
    [XmlSerialization.XmlRoot("Texture")]
    [Serializable]
    public class TextureDto : GameAssetDtoBase
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name of the texture file this texture defines.
        /// </summary>
        [XmlSerialization.XmlElement("Filename")]
        public String Filename { get; set; }

        /// <summary>
        /// Value indicating whether the <see cref="Filename"/> information should be
        /// serialized.
        /// </summary>
        public bool FilenameSpecified
        {
            // Each ...Specified getter tells XmlSerializer to skip its element when the string is
            // null or empty.
            get { return !String.IsNullOrEmpty(Filename); }
        }

        /// <summary>
        /// Gets or sets the alpha filename for this texture.
        /// </summary>
        [XmlSerialization.XmlElement("AlphaFilename")]
        public String AlphaFilename { get; set; }

        /// <summary>
        /// Value indicating whether the <see cref="AlphaFilename"/> information should be
        /// serialized.
        /// </summary>
        public bool AlphaFilenameSpecified
        {
            get { return !String.IsNullOrEmpty(AlphaFilename); }
        }

        /// <summary>
        /// Gets or sets the texture type for this texture.
        /// </summary>
        [XmlSerialization.XmlElement("TextureType")]
        public String TextureType { get; set; }

        /// <summary>
        /// Value indicating whether the <see cref="TextureType"/> information should be
        /// serialized.
        /// </summary>
        public bool TextureTypeSpecified
        {
            get { return !String.IsNullOrEmpty(TextureType); }
        }
        #endregion
    }
}
