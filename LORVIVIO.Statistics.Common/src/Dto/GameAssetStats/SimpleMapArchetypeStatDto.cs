using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// DTO base class for the stats of a drawable or fragment archetype.
    /// </summary>
    [DataContract]
    public abstract class SimpleMapArchetypeStatDto : MapArchetypeStatDto
    {
        #region Properties
        /// <summary>
        /// The drawable LOD chain of the archetype.
        /// </summary>
        [DataMember]
        [StreamableStat("2E96EB8B-18A4-4322-B4E1-4C432BF27357")]
        public List<DrawableLodStatDto> DrawableLods { get; set; }

        /// <summary>
        /// The spawn points the archetype holds.
        /// </summary>
        [DataMember]
        [StreamableStat("905F9328-03B0-48A3-918B-D88A1C3E7DF4")]
        public List<SpawnPointStatDto> SpawnPoints { get; set; }
        #endregion
    } // SimpleMapArchetypeStatDto

    /// <summary>
    /// DTO object that represents a drawable archetype's stats.
    /// </summary>
    [DataContract]
    public class DrawableArchetypeStatDto : SimpleMapArchetypeStatDto
    {
    } // DrawableArchetypeStatDto

    /// <summary>
    /// DTO object that represents a fragment archetype's stats.
    /// </summary>
    [DataContract]
    public class FragmentArchetypeStatDto : SimpleMapArchetypeStatDto
    {
    } // FragmentArchetypeStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
