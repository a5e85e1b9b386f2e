using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// DTO base class for the stats of an archetype that a map section holds.
    /// </summary>
    [DataContract]
    public abstract class MapArchetypeStatDto : ArchetypeStatDto
    {
    } // MapArchetypeStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
