using System.Collections.Generic;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    /// <summary>
    /// Base class for the stats of a game asset in a build.
    /// </summary>
    public abstract class GameAssetStatBase : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// Protected default constructor
        /// </summary>
        protected GameAssetStatBase()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The build the stat was gathered for.
        /// </summary>
        public virtual Build Build
        {
            get;
            set;
        }

        /// <summary>
        /// Stats of the shaders the asset uses; the inverse of ShaderStat.GameAssetStatBase.
        /// </summary>
        public virtual IList<ShaderStat> ShaderStats
        {
            get;
            set;
        }
        #endregion // Properties
    } // GameAssetStatBase
} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
