using System;
using System.Runtime.Serialization;
using LORVIVIO.Base.Math;
using LORVIVIO.Model.Common;
using LORVIVIO.Model.Common.Map;
using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// DTO object that represents a spawn point stats
    /// </summary>
    [DataContract]
    public class SpawnPointStatDto : DtoBase
    {
        #region Properties

        /// <summary>
        /// Name of the spawn point.
        /// </summary>
        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public Vector3f Position { get; set; }

        /// <summary>
        /// The level or archetype the spawn point belongs to; the server stores it against the
        /// archetype's stat when ArchetypeIdentifier is given, else against the level's.
        /// </summary>
        [DataMember]
        public String LevelIdentifier { get; set; }

        [DataMember]
        public String ArchetypeIdentifier { get; set; }

        [DataMember]
        public String SourceFile { get; set; }

        [DataMember]
        public String SpawnType { get; set; }

        [DataMember]
        public String SpawnGroup { get; set; }

        [DataMember]
        public String ModelSet { get; set; }


        /// <summary>
        /// A null AvailabilityMode, StartTime or EndTime means the value was not set.
        /// </summary>
        [DataMember]
        public SpawnPointAvailableModes? AvailabilityMode { get; set; }

        [DataMember]
        public int? StartTime { get; set; }

        [DataMember]
        public int? EndTime { get; set; }
        #endregion
    } // SpawnPointStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
