using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A build of the game that stats are gathered for.
    /// </summary>
    public class Build : GameAssetBase<BuildDto>
    {
        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public Build()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        #endregion // Properties
    } // Build
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
