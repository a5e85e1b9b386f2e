/*
 * Ties one Texture asset to the ShaderStat that uses it. This is the item type of
 * ShaderStat.TextureStats, but setting ShaderStat here does not add this object to that list.
 */
using LORVIVIO.Statistics.Domain.Entities.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssetStats
{

    /// <summary>
    /// 
    /// </summary>
    public class TextureStat : DomainEntityBase
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public TextureStat()
        {
        }
        #endregion // Constructor(s)

        /// <summary>
        /// 
        /// </summary>
        public virtual Texture Texture
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual ShaderStat ShaderStat
        {
            get;
            set;
        }
    }

} // LORVIVIO.Statistics.Domain.Entities.GameAssetStats namespace
