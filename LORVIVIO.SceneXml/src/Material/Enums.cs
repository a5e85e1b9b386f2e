using LORVIVIO.Base.Attributes;

namespace LORVIVIO.SceneXml.Material
{
    #region Material Types
    /// <summary>
    /// Supported material types enumeration.
    /// </summary>
    public enum MaterialTypes
    {
        /// <summary>
        /// No material.
        /// </summary>
        None = 0,

        /// <summary>
        /// Blended/Multi material.
        /// </summary>
        MultiMaterial = 1,

        /// <summary>
        /// 3ds Max Standard material.
        /// </summary>
        Standard = 2,

        /// <summary>
        /// RsRage material.
        /// </summary>
        Rage = 3,
    }

    /// <summary>
    /// Standard material texture types
    /// </summary>
    public enum TextureTypes
    {
        /// <summary>
        /// No texture.
        /// </summary>
        None,

        /// <summary>
        /// Diffuse map
        /// </summary>
        DiffuseMap,

        /// <summary>
        /// Bump
        /// </summary>
        BumpMap,

        /// <summary>
        /// Specular
        /// </summary>
        SpecularMap,

        /// <summary>
        /// Gloss
        /// </summary>
        GlossMap,

        /// <summary>
        /// Specular level map
        /// </summary>
        SpecularLevelMap,

        /// <summary>
        /// Ambient
        /// </summary>
        AmbientMap,

        /// <summary>
        /// Self-illumination
        /// </summary>
        SelfIlluminationMap,

        /// <summary>
        /// Opacity
        /// </summary>
        OpacityMap,

        /// <summary>
        /// Filter color
        /// </summary>
        FilterColourMap,

        /// <summary>
        /// Reflection
        /// </summary>
        ReflectionMap,

        /// <summary>
        /// Refraction
        /// </summary>
        RefractionMap,

        /// <summary>
        /// Displacement
        /// </summary>
        DisplacementMap,

        /// <summary>
        /// These alpha members sit after DisplacementMap without explicit numbers, so their values
        /// depend on position.
        /// </summary>
        DiffuseAlpha,

        /// <summary>
        /// Alpha entry that follows the diffuse alpha.
        /// </summary>
        BumpAlpha,

        /// <summary>
        /// Last member; appending after it keeps the earlier values stable.
        /// </summary>
        SpecularAlpha,

        /// <summary>
        /// Diffuse map shared between shaders, and its alpha.
        /// </summary>
        SharedDiffuse,
        SharedDiffuseAlpha,

        /// <summary>
        /// UV-animated map, and its alpha.
        /// </summary>
        UVAnim,
        UVAnimAlpha,

        /// <summary>
        /// Diffuse map, under its shorter name.
        /// </summary>
        Diffuse = DiffuseMap,

        /// <summary>
        /// Alpha of the diffuse map, under its shorter name.
        /// </summary>
        Alpha = DiffuseAlpha,
    }
    #endregion // Material Types
} // LORVIVIO.SceneXml.Material
