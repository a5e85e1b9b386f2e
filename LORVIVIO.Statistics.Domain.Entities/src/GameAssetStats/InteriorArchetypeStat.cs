/*
 * Archetype stat for an interior, holding the lists of RoomStat, PortalStat and EntityStat records
 * that make it up. Each of those child types has an InteriorStat property pointing back here, but
 * assigning a list does not set those back references, so the code that builds the graph must fill
 * both sides. The lists start null, since the constructor only calls the base.
 */
using System.Collections.Generic;
using LORVIVIO.Model.Common;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    #region Namespace Imports
    #endregion // Namespace Imports

    /// <summary>
    /// 
    /// </summary>
    public class InteriorArchetypeStat : ArchetypeStat
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public InteriorArchetypeStat()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("4B560BA4-07E2-43B3-A683-F576E27EC5F8")]
        public virtual IList<RoomStat> RoomStats
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("07B32B8D-6F84-4A97-9C1A-F5111DC29A81")]
        public virtual IList<PortalStat> PortalStats
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("5A5008F0-82CD-4A00-A7CB-EACB4061C9FC")]
        public virtual IList<EntityStat> EntityStats
        {
            get;
            set;
        }
        #endregion // Properties
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
