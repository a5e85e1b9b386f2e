using System;
using System.Collections.Generic;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Model.Common.Map
{
    /// <summary>
    /// An archetype: the definition that entities place.
    /// </summary>
    public interface IArchetype : IAsset, IStreamableObject
    {
        ICollection<IEntity> Entities { get; }
        float LodDistance { get; }
    } // IArchetype

    /// <summary>
    /// An archetype exported with a map section.
    /// </summary>
    public interface IMapArchetype : IArchetype
    {
        IMapSection ParentSection { get; }
        BoundingBox3f BoundingBox { get; }
        ITexture[] Textures { get; }
        int TextureCount { get; }
        IShader[] Shaders { get; }
        int ShaderCount { get; }
        uint ExportGeometrySize { get; }
        IDictionary<String, uint> TxdExportSizes { get; }
        uint PolygonCount { get; }
        uint CollisionPolygonCount { get; }
        IDictionary<CollisionType, uint> CollisionTypePolygonCounts { get; }
        bool HasAttachedLight { get; }
        bool HasExplosiveEffect { get; }
        IEnumerable<IEntity> ExteriorEntities { get; }
        IEnumerable<IEntity> InteriorEntities { get; }
        bool IsInDrawableLodHierarchy { get; }
        bool HasShadowProxies { get; }
        bool DontAddToIpl { get; }
        bool IsPermanentArchetype { get; }
        IDictionary<String, LORVIVIO.SceneXml.LODHierarchyDef> SceneLinks { get; }
    } // IMapArchetype

    /// <summary>
    /// A map archetype with collision and spawn points (drawables and fragments).
    /// </summary>
    public interface ISimpleMapArchetype : IMapArchetype
    {
        bool IsDynamic { get; }
        bool IsFixed { get; }
        string CollisionGroup { get; }
        bool HasDefaultCollisionGroup { get; }
        bool ForceBakeCollision { get; }
        bool NeverBakeCollision { get; }
        IDictionary<MapDrawableLODLevel, IMapDrawableLOD> DrawableLODs { get; }
        ICollection<ISpawnPoint> SpawnPoints { get; }
    } // ISimpleMapArchetype

    /// <summary>
    /// A drawable archetype.
    /// </summary>
    public interface IDrawableArchetype : ISimpleMapArchetype
    {
    } // IDrawableArchetype

    /// <summary>
    /// A fragment archetype.
    /// </summary>
    public interface IFragmentArchetype : ISimpleMapArchetype
    {
        uint FragmentCount { get; }
        bool IsCloth { get; }
    } // IFragmentArchetype

    /// <summary>
    /// An interior archetype, with its rooms and portals.
    /// </summary>
    public interface IInteriorArchetype : IMapArchetype, IHasEntityChildren
    {
        ObservableCollection<IRoom> Rooms { get; }
        ObservableCollection<IPortal> Portals { get; }
    } // IInteriorArchetype

    /// <summary>
    /// A stated animation archetype, made of component archetypes.
    /// </summary>
    public interface IStatedAnimArchetype : IMapArchetype
    {
        ICollection<IMapArchetype> ComponentArchetypes { get; }
    } // IStatedAnimArchetype

    /// <summary>
    /// A room of an interior.
    /// </summary>
    public interface IRoom : IAsset, IStreamableObject, IHasEntityChildren
    {
        IInteriorArchetype ParentArchetype { get; }
        BoundingBox3f BoundingBox { get; }
        IShader[] Shaders { get; }
        uint ExportGeometrySize { get; }
        IDictionary<String, uint> TxdExportSizes { get; }
        uint PolygonCount { get; }
        uint CollisionPolygonCount { get; }
        IDictionary<CollisionType, uint> CollisionTypePolygonCounts { get; }
    } // IRoom

    /// <summary>
    /// A portal of an interior.
    /// </summary>
    public interface IPortal : IAsset
    {
    } // IPortal
} // LORVIVIO.Model.Common.Map namespace
