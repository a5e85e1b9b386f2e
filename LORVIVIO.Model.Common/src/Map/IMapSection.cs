using System;
using System.Collections.Generic;
using LORVIVIO.Base.Collections;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Model.Common.Map
{
    /// <summary>
    /// A map section: an exported container of archetypes, entities and car generators, with its
    /// export and per-platform statistics.
    /// </summary>
    public interface IMapSection : IMapNode, IStreamableObject, IHasEntityChildren
    {
        SectionType Type { get; }
        IList<Vector2f> VectorMapPoints { get; }
        BoundingBox2f BoundingBox { get; }
        float Area { get; }
        IMapSection PropGroup { get; }
        bool IsPropGroup { get; set; }
        IList<IMapSection>[] Neighbours { get; }
        void SetNeighbours(IList<IMapSection>[] neighbours);
        bool ExportArchetypes { get; }
        bool ExportEntities { get; }
        ObservableCollection<IMapArchetype> Archetypes { get; }
        IEnumerable<IInteriorArchetype> InteriorArchetypes { get; }
        IEnumerable<IMapArchetype> NonInteriorArchetypes { get; }
        ObservableCollection<ICarGen> CarGens { get; }
        uint CollisionPolygonCount { get; }
        IList<CollisionInfo> CollisionPolygonCountBreakdown { get; }
        string LastExportUser { get; }
        DateTime LastExportTime { get; }
        string ExportZipFilepath { get; }
        string DCCSourceFilename { get; }
        IDictionary<string, object> ContainerAttributes { get; }
        IDictionary<LORVIVIO.Platform.Platform, IMapSectionPlatformStat> PlatformStats { get; }
        IDictionary<StatKey, IMapSectionStatistic> AggregatedStats { get; }
    } // IMapSection

    /// <summary>
    /// An object holding entities: a section, an interior or a room.
    /// </summary>
    public interface IHasEntityChildren : IAsset
    {
        ObservableCollection<IEntity> ChildEntities { get; }
    } // IHasEntityChildren

    /// <summary>
    /// A section's export sizes on one platform.
    /// </summary>
    public interface IMapSectionPlatformStat
    {
        LORVIVIO.Platform.Platform Platform { get; set; }
        IDictionary<LORVIVIO.Platform.FileType, IMemoryStat> FileTypeSizes { get; }
        long TotalPhysicalSize { get; }
        long TotalVirtualSize { get; }
    } // IMapSectionPlatformStat

    /// <summary>
    /// An aggregated statistic of a section (see StatKey).
    /// </summary>
    public interface IMapSectionStatistic
    {
        uint TotalCount { get; set; }
        uint UniqueCount { get; set; }
        uint DrawableCost { get; set; }
        uint TXDCost { get; set; }
        uint TXDCount { get; set; }
        uint ShaderCount { get; set; }
        uint TextureCount { get; set; }
        uint PolygonCount { get; set; }
        uint CollisionCount { get; set; }
        IDictionary<CollisionType, uint> CollisionTypePolygonCounts { get; set; }
        float LodDistance { get; set; }
        uint GetPolyCountForCollisionType(CollisionType type);
    } // IMapSectionStatistic
} // LORVIVIO.Model.Common.Map namespace
