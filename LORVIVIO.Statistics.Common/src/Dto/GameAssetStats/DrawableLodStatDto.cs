using System.Runtime.Serialization;
using LORVIVIO.Model.Common.Map;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats
{
    /// <summary>
    /// DTO object that represents one level of an archetype's drawable LOD chain.
    /// </summary>
    [DataContract]
    public class DrawableLodStatDto
    {
        #region Properties
        /// <summary>
        /// Level of the chain this drawable stands at.
        /// </summary>
        [DataMember]
        public MapDrawableLODLevel LodLevel { get; set; }

        /// <summary>
        /// Distance the drawable is shown up to.
        /// </summary>
        [DataMember]
        public float LodDistance { get; set; }

        /// <summary>
        /// Count of polygons in the drawable.
        /// </summary>
        [DataMember]
        public uint PolygonCount { get; set; }
        #endregion
    } // DrawableLodStatDto
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats
