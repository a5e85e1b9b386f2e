using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
{
    /// <summary>
    /// Bundle of the stats of an interior archetype: its rooms and the portals between them.
    /// </summary>
    [DataContract]
    public class InteriorArchetypeStatBundle : ArchetypeStatBundle
    {
        #region Properties
        [DataMember]
        public List<RoomStatBundle> Rooms { get; set; }

        [DataMember]
        public List<OldPortalStatDto> Portals { get; set; }
        #endregion // Properties

        #region Constructor(s)
        public InteriorArchetypeStatBundle()
        {
            this.Rooms = new List<RoomStatBundle>();
            this.Portals = new List<OldPortalStatDto>();
        }
        #endregion // Constructor(s)
    } // InteriorArchetypeStatBundle
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
