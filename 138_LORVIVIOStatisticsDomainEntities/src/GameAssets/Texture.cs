using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A texture.
    /// </summary>
    public class Texture : GameAssetBase<TextureDto>
    {
        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public Texture()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        #endregion // Properties
    } // Texture
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
