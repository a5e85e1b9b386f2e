using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// DTO object that represents a stated anim archetypes stats
    /// </summary>
    [DataContract]
    public class StatedAnimArchetypeStatDto : MapArchetypeStatDto
    {
        #region Properties

        /// <summary>
        /// List of basic archetype statistics that this stated anim archetype references
        /// </summary>
        [DataMember]
        [StreamableStat("046678CD-18C0-4715-AEC8-A6E36180E517")]
        public List<BasicArchetypeStatDto> ComponentArchetypeStats { get; set; }
        #endregion
    } // StatedAnimArchetypeStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
