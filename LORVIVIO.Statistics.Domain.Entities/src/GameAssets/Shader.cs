using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A shader.
    /// </summary>
    public class Shader : GameAssetBase<ShaderDto>
    {
        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public Shader()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        #endregion // Properties
    } // Shader
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
