namespace LORVIVIO.Statistics.Common.Dto.SceneXml
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using LORVIVIO.Base.Math;
    using LORVIVIO.SceneXml.Material;

    /// <summary>
    /// Data contract for a material defined in sceneXml, with its sub-materials and textures.
    /// </summary>
    [DataContract(IsReference = true)]
    public class Material
    {
        #region Properties
        /// <summary>
        /// Gets or sets the material's guid.
        /// </summary>
        [DataMember(Name = "guid")]
        public Guid Guid { get; set; }

        /// <summary>
        /// Gets or sets the material type.
        /// </summary>
        [DataMember(Name = "type")]
        public MaterialTypes Type { get; set; }

        /// <summary>
        /// Gets or sets the material preset.
        /// </summary>
        [DataMember(Name = "preset")]
        public String Preset { get; set; }

        /// <summary>
        /// Gets or sets the sub-materials.
        /// </summary>
        [DataMember(Name = "subMaterials")]
        public List<Material> SubMaterials { get; set; }

        /// <summary>
        /// Gets or sets the textures.
        /// </summary>
        [DataMember(Name = "textures")]
        public List<Texture> Textures { get; set; }

        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor.
        /// </summary>
        public Material()
        {
            SubMaterials = new List<Material>();
            Textures = new List<Texture>();
        }
        #endregion // Constructor(s)
    } // class Material
} // LORVIVIO.Statistics.Common.Dto.SceneXml namespace
