using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
{
    /// <summary>
    /// DTO base class for a GameAssetStatBundle: the shaders and textures that the asset uses.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class GameAssetStatBundleDtoBase : DtoBase
    {
        #region Properties
        /// <summary>
        /// Shaders the asset uses.
        /// </summary>
        [DataMember]
        [XmlArrayItem("Shader")]
        [XmlArray("Shaders")]
        public List<ShaderBundleDto> Shaders { get; set; }

        /// <summary>
        /// Textures the asset's shaders use.
        /// </summary>
        [DataMember]
        [XmlArrayItem("Texture")]
        [XmlArray("Textures")]
        public List<TextureBundleDto> Textures { get; set; }

        /// <summary>
        /// Stats of the shaders the asset uses.
        /// </summary>
        [DataMember]
        [XmlArrayItem("ShaderStat")]
        [XmlArray("ShaderStats")]
        public List<ShaderStatBundleDto> ShaderStats { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Only derived types call this constructor.
        /// </summary>
        protected GameAssetStatBundleDtoBase()
            : base()
        {
            this.Shaders = new List<ShaderBundleDto>();
            this.Textures = new List<TextureBundleDto>();
            this.ShaderStats = new List<ShaderStatBundleDto>();
        }
        #endregion // Constructor(s)

        #region Public Methods
        /// <summary>
        /// Links each shader stat to its shader and texture bundles, which travel in this bundle
        /// by hash only.
        /// </summary>
        public void ResolveReferences()
        {
            foreach (ShaderStatBundleDto shaderStat in this.ShaderStats)
            {
                shaderStat.ResolveReferences(this.Shaders, this.Textures);
            }
        }
        #endregion // Public Methods
    } // GameAssetStatBundleDtoBase
} // LORVIVIO.Statistics.Common.Dto.GameAssets.Bundles
