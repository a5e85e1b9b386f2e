using System;
using System.Collections.Generic;
using LORVIVIO.Base.Math;

namespace LORVIVIO.Model.Common.Map
{
    /// <summary>
    /// A placed instance of an archetype.
    /// </summary>
    public interface IEntity : IAsset, IStreamableObject
    {
        IHasEntityChildren Parent { get; }
        IArchetype ReferencedArchetype { get; }
        IMapSection ContainingSection { get; }
        Vector3f Position { get; }
        Quaternionf Rotation { get; }
        Matrix34f Transform { get; }
        BoundingBox3f BoundingBox { get; }
        int PriorityLevel { get; }
        bool IsLowPriority { get; }
        bool IsReference { get; }
        bool IsInteriorReference { get; }
        LodLevel LodLevel { get; }
        float LodDistance { get; }
        float? LodDistanceOverride { get; }
        float? LodDistanceForChildren { get; }
        IEntity LodParent { get; set; }
        ICollection<IEntity> LodChildren { get; }
        bool ForceBakeCollision { get; }
        ICollection<ISpawnPoint> SpawnPoints { get; }
        Guid AttributeGuid { get; }
        bool HasScaling { get; }
        bool HasSLOD2Link { get; set; }
        int RageLightInstanceCount { get; set; }
        BoundingBox3f GetStreamingExtents();
    } // IEntity

    /// <summary>
    /// A car generator placed in a section.
    /// </summary>
    public interface ICarGen : IAsset
    {
        IMapSection ParentSection { get; }
        Vector3f Position { get; set; }
        Quaternionf Rotation { get; }
        Matrix34f Transform { get; }
        bool IsPolice { get; set; }
        bool IsFire { get; set; }
        bool IsAmbulance { get; set; }
        bool IsSpecificModel { get; }
        String ModelName { get; set; }
        bool IsHighPriority { get; set; }
    } // ICarGen

    /// <summary>
    /// A spawn point.
    /// </summary>
    public interface ISpawnPoint : IAsset
    {
        Vector3f Position { get; }
        Quaternionf Rotation { get; }
        Matrix34f Transform { get; }
        string SourceFile { get; }
        string SpawnType { get; }
        string SpawnGroup { get; }
        string ModelSet { get; }
        SpawnPointAvailableModes? AvailabilityMode { get; }
        int? StartTime { get; }
        int? EndTime { get; }
        ISimpleMapArchetype Archetype { get; }
    } // ISpawnPoint

    /// <summary>
    /// A cluster of spawn points from one file.
    /// </summary>
    public interface ISpawnPointCluster
    {
        IList<ISpawnPoint> SpawnPoints { get; }
        string SourceFile { get; }
    } // ISpawnPointCluster

    /// <summary>
    /// A scenario chaining graph from one file.
    /// </summary>
    public interface IChainingGraph
    {
        String SourceFile { get; }
        List<IChainingGraphNode> ChainedNodes { get; }
        List<IChainingGraphEdge> ChainedEdges { get; }
        List<LinkedList<IChainingGraphNode>> ChainedPaths { get; }
    } // IChainingGraph

    /// <summary>
    /// A node of a chaining graph.
    /// </summary>
    public interface IChainingGraphNode
    {
        Vector3f Position { get; }
        String AttachedEntity { get; }
        String ScenarioType { get; }
        bool HasIncomingEdges { get; }
        bool HasOutgoingEdges { get; }
    } // IChainingGraphNode

    /// <summary>
    /// An edge of a chaining graph.
    /// </summary>
    public interface IChainingGraphEdge
    {
        int NodeIndexFrom { get; }
        int NodeIndexTo { get; }
        String NavMode { get; }
        String NavSpeed { get; }
    } // IChainingGraphEdge
} // LORVIVIO.Model.Common.Map namespace
