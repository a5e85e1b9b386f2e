using System;
using System.Xml.Serialization;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Statistics.Common.Dto.GameAssets
{
    /// <summary>
    /// DTO base class for a archetype
    /// </summary>
    [Serializable, System.Runtime.Serialization.KnownType(typeof(FragmentArchetypeDto)), System.Runtime.Serialization.KnownType(typeof(DrawableArchetypeDto)), System.Runtime.Serialization.KnownType(typeof(InteriorArchetypeDto)), System.Runtime.Serialization.KnownType(typeof(StatedAnimArchetypeDto))]
    public abstract class ArchetypeDto : GameAssetDtoBase
    {
        #region Constructor(s)
        /// <summary>
        /// Only the archetype kinds below derive from this class.
        /// </summary>
        protected ArchetypeDto()
            : base()
        {
        }
        #endregion
    } // ArchetypeDto

    #region Fragment ArchetypeDto
    /// <summary>
    /// DTO class for a fragment archetype
    /// </summary>
    [Serializable]
    [XmlRoot("FragmentArchetype")]
    public class FragmentArchetypeDto : ArchetypeDto
    {
    } // FragmentArchetypeDto
    #endregion // Fragment ArchetypeDto

    #region Drawable ArchetypeDto
    /// <summary>
    /// DTO class for a drawable archetype
    /// </summary>
    [Serializable]
    [XmlRoot("DrawableArchetype")]
    public class DrawableArchetypeDto : ArchetypeDto
    {
    } // DrawableArchetypeDto
    #endregion // Drawable ArchetypeDto

    #region Interior ArchetypeDto
    /// <summary>
    /// DTO class for an interior archetype
    /// </summary>
    [Serializable]
    [XmlRoot("InteriorArchetype")]
    public class InteriorArchetypeDto : ArchetypeDto
    {
    } // InteriorArchetypeDto
    #endregion // Interior ArchetypeDto
    
    #region Stated Anim ArchetypeDto
    /// <summary>
    /// DTO class for a stated anim archetype
    /// </summary>
    [Serializable]
    [XmlRoot("StatedAnimArchetype")]
    public class StatedAnimArchetypeDto : ArchetypeDto
    {
    } // StatedAnimArchetypeDto
    #endregion // Stated Anim ArchetypeDto
} // LORVIVIO.Statistics.Common.Dto.GameAssets
