using System;
using XmlSerialization = System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
{
    /// <summary>
    /// A DTO object used to transport texture stat bundle data from the statistics server.
    /// </summary>
    public class TextureStatBundleDto : DtoBase
    {
        #region Members

        private Nullable<Int64> m_textureHash;

        #endregion
        
        /// <summary>
        /// Gets or sets the texture this stat bundle is used for.
        /// </summary>
        [XmlSerialization.XmlIgnore]
        public TextureBundleDto Texture { get; set; }

        /// <summary>
        /// Gets or sets the hash value for the texture.
        /// </summary>
        [XmlSerialization.XmlElement("TextureHash")]
        public Int64 TextureHash
        {
            get
            {
                if (!this.m_textureHash.HasValue)
                {
                    // Falls back to Texture's hash on first read and caches it. If neither a value
                    // nor a Texture has been set, reading throws.
                    this.m_textureHash = this.Texture.Hash;
                }
                return (this.m_textureHash.Value);
            }
            set { this.m_textureHash = value; }
        }
    }
}
