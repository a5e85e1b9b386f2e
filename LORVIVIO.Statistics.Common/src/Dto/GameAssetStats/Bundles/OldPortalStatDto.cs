using System;
using System.Runtime.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
{
    /// <summary>
    /// DTO object that represents a portal stat
    /// </summary>
    [DataContract]
    public class OldPortalStatDto : DtoBase
    {
        #region Properties

        /// <summary>
        /// Name for this portal
        /// </summary>
        [DataMember]
        public String Name { get; set; }

        /// <summary>
        /// Unique identifier for the interior this portal belongs to
        /// </summary>
        [DataMember]
        public String InteriorIdentifier { get; set; }

        /// <summary>
        /// Unique identifier for the first room that this portal connects
        /// </summary>
        [DataMember]
        public String RoomAIdentifier { get; set; }

        /// <summary>
        /// Unique identifier for the second room that this portal connects
        /// </summary>
        [DataMember]
        public String RoomBIdentifier { get; set; }
        #endregion
    } // OldPortalStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
