using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
{
    /// <summary>
    /// Base bundle of the stats of an archetype that a client sends to the server.
    /// </summary>
    [DataContract]
    [KnownType(typeof(StatedAnimArchetypeStatBundle))]
    public abstract class ArchetypeStatBundle : DtoBase
    {
        #region Properties
        /// <summary>
        /// Polygon counts per collision type.
        /// </summary>
        [DataMember]
        public List<CollisionPolyStatDto> CollisionTypePolygonCounts { get; set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Only derived types call this constructor.
        /// </summary>
        protected ArchetypeStatBundle()
        {
            this.CollisionTypePolygonCounts = new List<CollisionPolyStatDto>();
        }
        #endregion // Constructor(s)
    } // ArchetypeStatBundle
} // LORVIVIO.Statistics.Common.Dto.GameAssetStats.Bundles
