using System.Collections.Generic;
using System.Runtime.Serialization;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// DTO object that represents an interior archetype's stats.
    /// </summary>
    [DataContract]
    public class InteriorArchetypeStatDto : MapArchetypeStatDto
    {
        #region Properties
        /// <summary>
        /// The rooms of the interior.
        /// </summary>
        [DataMember]
        [StreamableStat("4B560BA4-07E2-43B3-A683-F576E27EC5F8")]
        public List<BasicRoomStatDto> RoomStats { get; set; }

        /// <summary>
        /// The portals joining the interior's rooms.
        /// </summary>
        [DataMember]
        [StreamableStat("07B32B8D-6F84-4A97-9C1A-F5111DC29A81")]
        public List<PortalStatDto> PortalStats { get; set; }

        /// <summary>
        /// The entities placed in the interior.
        /// </summary>
        [DataMember]
        [StreamableStat("5A5008F0-82CD-4A00-A7CB-EACB4061C9FC")]
        public List<BasicEntityStatDto> Entities { get; set; }
        #endregion
    } // InteriorArchetypeStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
