/*
 * Records one portal inside an interior: its name, the InteriorArchetypeStat it belongs to, and
 * the two RoomStat records it refers to as RoomStatA and RoomStatB. A and B are just two separate
 * properties, and nothing here orders them or requires them to differ. None of the properties
 * carry a StreamableStat tag.
 */
namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    #region Namespace Imports
    #endregion // Namespace Imports

    /// <summary>
    /// 
    /// </summary>
    public class PortalStat : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public PortalStat()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Back reference to our archetype stat.
        /// </summary>
        public virtual InteriorArchetypeStat InteriorStat
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual string Name
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual RoomStat RoomStatA
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual RoomStat RoomStatB
        {
            get;
            set;
        }
        #endregion // Properties
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
