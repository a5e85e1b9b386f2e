using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// A map section.
    /// </summary>
    public class MapSection : GameAssetBase<MapSectionDto>
    {
        #region Constructor(s)
        /// <summary>
        /// Default constructor
        /// </summary>
        public MapSection()
        {
        }
        #endregion // Constructor(s)

        #region Properties
        #endregion // Properties
    } // MapSection
} // LORVIVIO.Statistics.Domain.Entities.GameAssets namespace
