/*
 * Extends the simple map archetype stat with two values of its own, a fragment count and a cloth
 * flag, each tagged with its own StreamableStat identifier. Collision settings, drawable LOD stats
 * and spawn points all come from SimpleMapArchetypeStat.
 */
namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    #region Namespace Imports
    #endregion // Namespace Imports

    /// <summary>
    /// 
    /// </summary>
    public class FragmentArchetypeStat : SimpleMapArchetypeStat
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public FragmentArchetypeStat()
            : base() 
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        [LORVIVIO.Model.Common.StreamableStat("2AD10412-AA32-49F2-AB60-7E6DC8E6475B")]
        public virtual uint FragmentCount
        {
            // Unsigned, so the count cannot be negative; a new instance starts at 0.
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        [LORVIVIO.Model.Common.StreamableStat("4B009D42-BDD3-49B7-8C46-4A766162FFE9")]
        public virtual bool IsCloth
        {
            get;
            set;
        }
        #endregion // Properties
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
