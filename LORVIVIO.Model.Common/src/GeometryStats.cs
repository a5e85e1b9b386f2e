using System;

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// The geometry heuristic the map export measured for an archetype.
    /// </summary>
    public interface IGeometryStats
    {
        String ArchetypeName { get; }
        float Heuristic { get; }
    } // IGeometryStats

    /// <summary>
    /// A level's geometry stats, by archetype name.
    /// </summary>
    public interface IGeometryStatsCollection
    {
        bool HasStatsForArchetype(String archetypeName);
        IGeometryStats GetStatsForArchetype(String archetypeName);
    } // IGeometryStatsCollection
} // LORVIVIO.Model.Common namespace

namespace LORVIVIO.Model.Common
{
    /// <summary>
    /// Creates a level's geometry stats collection from the stats file the map export writes.
    /// </summary>
    public interface IGeometryStatsFactory
    {
        IGeometryStatsCollection CreateFromFile(String pathname);
    } // IGeometryStatsFactory
} // LORVIVIO.Model.Common namespace
