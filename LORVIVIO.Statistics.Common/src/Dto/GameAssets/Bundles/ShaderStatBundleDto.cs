using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using XmlSerialization = System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
{

    /// <summary>
    /// A DTO object used to transport shader stat bundle data from the statistics server.
    /// </summary>
    [Serializable]
    [DataContract]
    [XmlSerialization.XmlRoot("ShaderStatBundle")]
    public class ShaderStatBundleDto : DtoBase
    {
        #region Members

        private Nullable<Int64> m_shaderHash;

        private List<Int64> m_textures;

        #endregion
        
        /// <summary>
        /// Gets or sets the shader this stat bundle is used for.
        /// </summary>
        [XmlSerialization.XmlIgnore]
        public ShaderBundleDto Shader { get; set; }

        /// <summary>
        /// Gets or sets the hash value for the shader source file.
        /// </summary>
        [XmlSerialization.XmlElement("ShaderHash")]
        [DataMember]
        public Int64 ShaderHash
        {
            // Lazily takes the hash from Shader the first time it is read, then keeps it. If
            // neither a value nor a Shader has been set, reading throws. Once cached, later
            // changes to Shader are not reflected.
            get
            {
                if (!this.m_shaderHash.HasValue)
                {
                    this.m_shaderHash = this.Shader.Hash;
                }
                return (this.m_shaderHash.Value);
            }
            set { this.m_shaderHash = value; }
        }

        /// <summary>
        /// Gets or sets the stats of all the textures that are used by this shader.
        /// </summary>
        [XmlSerialization.XmlIgnore]
        public List<TextureStatBundleDto> TextureStats { get; set; }

        [XmlSerialization.XmlArray("Textures")]
        [XmlSerialization.XmlArrayItem("Texture")]
        [DataMember]
        public List<Int64> Textures
        {
            // Built once from TextureStats on first read and cached after that. It stays null when
            // neither Textures nor TextureStats has been set.
            get
            {
                if (this.m_textures == null && TextureStats != null)
                {
                    this.m_textures = TextureStats.Select(t => t.TextureHash).ToList();
                }
                return this.m_textures;
            }
            set 
            { 
                this.m_textures = value; 
            }
        }

        public void ResolveReferences(List<ShaderBundleDto> shaderBundles, List<TextureBundleDto> textureBundles)
        {
            // ShaderHash must already be set, for example from XML, before this runs. Shader stays
            // null if no bundle has that hash.
            this.Shader = shaderBundles.FirstOrDefault(item => item.Hash == this.ShaderHash);
            Dictionary<Int64, TextureBundleDto> textureDictionary = new Dictionary<Int64, TextureBundleDto>();
            foreach (TextureBundleDto textureBundle in textureBundles)
            {
                // Duplicate texture hashes keep the first bundle seen, so Add never throws on a
                // repeated key.
                if (!textureDictionary.ContainsKey(textureBundle.Hash))
                {
                    textureDictionary.Add(textureBundle.Hash, textureBundle);
                }
            }
            this.TextureStats = new List<TextureStatBundleDto>();

            // Textures must not be null here. Every listed hash must exist in textureBundles,
            // otherwise the indexer throws KeyNotFoundException.
            foreach (Int64 textureHash in this.Textures)
            {
                TextureStatBundleDto textureStatBundle = new TextureStatBundleDto();
                textureStatBundle.Texture = textureDictionary[textureHash];
                this.TextureStats.Add(textureStatBundle);
            }
        }
    }
}
