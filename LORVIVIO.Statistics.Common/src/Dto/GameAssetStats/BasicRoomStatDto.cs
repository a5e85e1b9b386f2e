using System;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// DTO object that names a room of an interior archetype.
    /// </summary>
    [DataContract]
    public class BasicRoomStatDto
    {
        #region Properties
        /// <summary>
        /// Name of the room.
        /// </summary>
        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// Id of the interior archetype stat the room belongs to.
        /// </summary>
        [DataMember]
        public long InteriorStatId { get; set; }
        #endregion
    } // BasicRoomStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
