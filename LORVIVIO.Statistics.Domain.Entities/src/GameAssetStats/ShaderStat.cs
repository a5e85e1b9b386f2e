/*
 * Links a Shader asset to the game asset stat it was found on and to the TextureStat records it
 * uses. Each TextureStat points back through its ShaderStat property, and nothing here keeps the
 * two sides in step. The constructor does nothing, so TextureStats starts null.
 */
using System.Collections.Generic;
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{
    /// <summary>
    /// 
    /// </summary>
    public class ShaderStat : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public ShaderStat()
        {
        }
        #endregion // Constructor(s)

        /// <summary>
        /// 
        /// </summary>
        public virtual Shader Shader
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual GameAssetStatBase GameAssetStatBase
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual IList<TextureStat> TextureStats
        {
            get;
            set;
        }
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
