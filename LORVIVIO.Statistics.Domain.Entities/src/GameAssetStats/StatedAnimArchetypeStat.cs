/*
 * Archetype stat that groups other archetype stats as its components. ComponentArchetypeStats is
 * an ICollection of the base ArchetypeStat type, so it can hold any archetype stat subclass.
 * Unlike the IList properties elsewhere in this namespace, it offers no index-based access.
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
    public class StatedAnimArchetypeStat : ArchetypeStat
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public StatedAnimArchetypeStat()
            : base()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        [StreamableStat("046678CD-18C0-4715-AEC8-A6E36180E517")]
        public virtual ICollection<ArchetypeStat> ComponentArchetypeStats
        {
            get;
            set;
        }
        #endregion // Properties
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
