using LORVIVIO.Statistics.Common.Dto.GameAssets;

namespace LORVIVIO.Statistics.Domain.Entities.GameAssets
{
    /// <summary>
    /// 
    /// </summary>
    public class MapArea : GameAssetBase<MapAreaDto>
    {
        #region Constructor(s)
        /// <summary>
        /// 
        /// </summary>
        public MapArea()
            : base()
        {
        }
        #endregion // Constructor(s)
    }
}
