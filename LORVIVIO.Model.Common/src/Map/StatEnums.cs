namespace LORVIVIO.Model.Common.Map
{
    /// <summary>
    /// The group of map objects an aggregated statistic counts.
    /// </summary>
    public enum StatGroup
    {
        Archetype,
        Archetypes,
        ContainerArchetypes,
        ContainerOnlyArchetypes,
        Entity,
        EntityDrawable,
        EntityNonDrawable,
        Interior,
        Interiors,
    } // StatGroup

    /// <summary>
    /// The level of detail an aggregated statistic counts.
    /// </summary>
    public enum StatLodLevel
    {
        HighLod,
        MediumLod,
        LowLod,
        Entire,
        Total,
    } // StatLodLevel

    /// <summary>
    /// The kind of entities an aggregated statistic counts.
    /// </summary>
    public enum StatEntityType
    {
        Static,
        Dynamic,
        Entire,
        Total,
    } // StatEntityType

    /// <summary>
    /// The shape of a collision primitive.
    /// </summary>
    public enum CollisionPrimitiveType
    {
        Triangle,
        Quad,
        Box,
        Sphere,
        Capsule,
        Cylinder,
    } // CollisionPrimitiveType

    /// <summary>
    /// The kind of a map section.
    /// </summary>
    public enum SectionType
    {
        Exported,
        Interior,
    } // SectionType
} // LORVIVIO.Model.Common.Map namespace

namespace LORVIVIO.Model.Common.Map
{
    /// <summary>
    /// An entity's place in its LOD hierarchy.
    /// </summary>
    public enum LodLevel
    {
        HD,
        LOD,
        SLOD1,
        SLOD2,
        SLOD3,
        SLOD4,
        OrphanHD,
        Orphan,
        Unknown,
    } // LodLevel

    /// <summary>
    /// The game modes a spawn point is used in.
    /// </summary>
    public enum SpawnPointAvailableModes
    {
        Unknown,
        Singleplayer_Only,
        Multiplayer_Only,
        Multiplayer_And_Singleplayer,
    } // SpawnPointAvailableModes
} // LORVIVIO.Model.Common.Map namespace

namespace LORVIVIO.Model.Common.Map
{
    /// <summary>
    /// A level of an archetype's drawable LOD chain, numbered from HD up without gaps.
    /// </summary>
    public enum MapDrawableLODLevel
    {
        HD,
        Medium,
        Low,
        VeryLow,
    } // MapDrawableLODLevel

    /// <summary>
    /// One drawable of an archetype's drawable LOD chain.
    /// </summary>
    public interface IMapDrawableLOD
    {
        MapDrawableLODLevel LodLevel { get; }
    } // IMapDrawableLOD
} // LORVIVIO.Model.Common.Map namespace
