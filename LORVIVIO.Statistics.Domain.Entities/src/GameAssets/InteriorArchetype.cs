using GeoAPI.Geometries;
using LORVIVIO.Statistics.Domain.Entities.GameAssetStats;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    #region Namespace Imports
    #endregion // Namespace Imports

    /// <summary>
    /// Domain Entity InteriorArcheytpe.
    /// </summary>
    public class InteriorArchetype : Archetype
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public InteriorArchetype()
            : base()
        {
        }
        #endregion // Constructor(s)
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
