namespace LORVIVIO.Statistics.Common.Dto.SceneXml
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using LORVIVIO.Base.Math;
    using LORVIVIO.SceneXml.Material;

    /// <summary>
    /// Data contract for a texture of a material defined in sceneXml.
    /// </summary>
    [DataContract(IsReference = true)]
    public class Texture
    {
        #region Properties
        /// <summary>
        /// Gets or sets the full, lowercased path of the texture.
        /// </summary>
        [DataMember(Name = "filename")]
        public String Filename { get; set; }

        /// <summary>
        /// Gets or sets the path of the alpha texture paired with this one.
        /// </summary>
        [DataMember(Name = "alphaFilename")]
        public String AlphaFilename { get; set; }

        /// <summary>
        /// Gets or sets the texture type.
        /// </summary>
        [DataMember(Name = "type")]
        public TextureTypes Type { get; set; }

        #endregion // Properties
    } // class Texture
} // LORVIVIO.Statistics.Common.Dto.SceneXml namespace
